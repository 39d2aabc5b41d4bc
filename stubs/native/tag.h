/* Stand-in for an ISO 15693 NFC tag held on a reader: its UID, IC reference, write password
 * and memory, loaded from a tag image file (see sample-tag.txt for the format). */
#ifndef TAG_H
#define TAG_H

#define TAG_MAX_BYTES 1024

struct tag {
    unsigned char uid[8];          /* MSB first, as the UID is written */
    unsigned char ic;              /* IC reference */
    unsigned char password[4];     /* write password */
    unsigned char memory[TAG_MAX_BYTES];
    int blocks;                    /* number of 4-byte blocks */
};

/* The tag on the reader: the image named by the environment variable env_name, else
 * DEFAULT_TAG_IMAGE. It is loaded once and again only when the setting names another file,
 * so writes stay in memory. Returns NULL when there is no readable image (no tag). */
struct tag *tag_get(const char *env_name);

/* ISO/IEC 13239 CRC of an ISO 15693 frame */
unsigned short tag_crc(const unsigned char *data, int length);

#endif
