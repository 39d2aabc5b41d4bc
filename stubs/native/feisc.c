/* Stand-in for FEIG's feisc.dll (reader protocol of the FEIG readers): the reader holds one
 * ISO 15693 tag (tag.c, setting FEIG_TAG_IMAGE) and answers the transparent and ISO commands
 * FEUSB_DLL.cs sends from and to its memory. */
#include <stdio.h>
#include <string.h>
#include "tag.h"

#define READER_HANDLE 1
#define ERROR_UNKNOWN_HANDLE -4032
#define STATUS_NO_TRANSPONDER 0x01
#define STATUS_ISO_ERROR 0x95
#define ISO_ERROR_UNKNOWN 0x0F

static int last_status;
static int open_handle;

static struct tag *tag_addressed(const unsigned char *uid, int reversed)
{
    struct tag *tag = tag_get("FEIG_TAG_IMAGE");
    if (!tag) return NULL;
    for (int i = 0; i < 8; i++)
        if (uid[i] != tag->uid[reversed ? 7 - i : i]) return NULL;
    return tag;
}

static int status(int value) { last_status = value; return value; }

int FEISC_NewReader(int portHandle) { return open_handle = READER_HANDLE; }
int FEISC_DeleteReader(int readerHandle) { open_handle = 0; return 0; }
int FEISC_0x69_RFReset(int readerHandle, unsigned char busAddress) { return 0; }
int FEISC_0x63_CPUReset(int readerHandle, unsigned char busAddress) { return 0; }
int FEISC_0x64_SystemReset(int readerHandle, unsigned char busAddress, unsigned char mode) { return 0; }
int FEISC_0x80_ReadConfBlock(int readerHandle, unsigned char busAddress, unsigned char block, unsigned char *data, int format) { memset(data, 0, 16); return 0; }
int FEISC_GetLastError(int readerHandle, int *error, char *data) { *error = last_status; data[0] = '\0'; return 0; }
int FEISC_GetErrorText(int error, char *data) { sprintf(data, "status 0x%02X", error); return 0; }
int FEISC_GetStatusText(unsigned char value, char *data) { sprintf(data, "status 0x%02X", value); return 0; }

/* Transparent ISO 15693 frames: 00 00 <flags> <command> <parameters> */
int FEISC_0xBF_ISOTranspCmd(int readerHandle, unsigned char busAddress, int mode, int responseLength,
                            const unsigned char *request, int requestLength, unsigned char *response,
                            int *readLength, int format)
{
    struct tag *tag = tag_get("FEIG_TAG_IMAGE");
    unsigned short crc;
    *readLength = 0;
    if (readerHandle != open_handle || !open_handle) return status(ERROR_UNKNOWN_HANDLE);
    if (!tag) return status(STATUS_NO_TRANSPONDER);
    switch (request[3]) {
    case 0x01: /* inventory: flags, DSFID, UID LSB first, CRC */
        response[0] = 0x00;
        response[1] = 0x00;
        for (int i = 0; i < 8; i++) response[2 + i] = tag->uid[7 - i];
        crc = tag_crc(response, 10);
        response[10] = crc & 0xFF;
        response[11] = crc >> 8;
        *readLength = 12;
        return status(0);
    case 0x2B: /* extended system info: flags, info flags, UID, DSFID, AFI, blocks - 1, block size - 1, IC */
        response[0] = 0x00;
        response[1] = 0x0F;
        for (int i = 0; i < 8; i++) response[2 + i] = tag->uid[7 - i];
        response[10] = 0x00;
        response[11] = 0x00;
        response[12] = (tag->blocks - 1) & 0xFF;
        response[13] = (tag->blocks - 1) >> 8;
        response[14] = 3;
        response[15] = tag->ic;
        *readLength = 16;
        return status(0);
    case 0xB3: /* present password: manufacturer, UID LSB first, password number, password */
        if (requestLength == 18 && tag_addressed(request + 5, 1) && memcmp(request + 14, tag->password, 4) == 0) {
            response[0] = 0x00;
            *readLength = 1;
            return status(0);
        }
        response[0] = ISO_ERROR_UNKNOWN;
        *readLength = 1;
        return status(STATUS_ISO_ERROR);
    default:
        return status(STATUS_ISO_ERROR);
    }
}

/* Addressed ISO commands: <command> <flags> <UID> <address> ... */
int FEISC_0xB0_ISOCmd(int readerHandle, unsigned char busAddress, const unsigned char *request, int requestLength,
                      unsigned char *response, int *responseLength, int format)
{
    struct tag *tag = tag_addressed(request + 2, 0);
    int extended = request[1] & 0x20;
    int block = extended ? request[11] << 8 | request[12] : request[10];
    const unsigned char *data = request + (extended ? 15 : 13);
    *responseLength = 0;
    if (readerHandle != open_handle || !open_handle) return status(ERROR_UNKNOWN_HANDLE);
    if (!tag) return status(STATUS_NO_TRANSPONDER);
    if (block >= tag->blocks) return status(STATUS_ISO_ERROR);
    switch (request[0]) {
    case 0x23: /* read one block: blocks, block size, security status, data LSB first */
        response[0] = 1;
        response[1] = 4;
        response[2] = 0;
        for (int i = 0; i < 4; i++) response[3 + i] = tag->memory[block * 4 + 3 - i];
        *responseLength = 7;
        return status(0);
    case 0x24: /* write one block: blocks, block size, data LSB first */
        for (int i = 0; i < 4; i++) tag->memory[block * 4 + i] = data[3 - i];
        return status(0);
    default:
        return status(STATUS_ISO_ERROR);
    }
}
