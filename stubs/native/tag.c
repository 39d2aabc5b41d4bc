/* Stand-in for an ISO 15693 NFC tag: loads the tag image file (see tag.h). */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "tag.h"

static struct tag current;
static char current_path[4096];
static int loaded;

static int hex_value(int c)
{
    if (c >= '0' && c <= '9') return c - '0';
    c = tolower(c);
    return (c >= 'a' && c <= 'f') ? c - 'a' + 10 : -1;
}

/* parses the hex digits of text into out, returns the number of bytes */
static int parse_hex(const char *text, unsigned char *out, int max)
{
    int count = 0, high = -1;
    for (; *text && count < max; text++) {
        int v = hex_value((unsigned char)*text);
        if (v < 0) continue;
        if (high < 0) high = v;
        else { out[count++] = (unsigned char)(high << 4 | v); high = -1; }
    }
    return count;
}

static int load(const char *path, struct tag *t)
{
    char line[1024];
    int size = 0;
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    memset(t, 0, sizeof *t);
    while (fgets(line, sizeof line, f)) {
        char *text = line, *colon;
        char *comment = strchr(line, '#');
        if (comment) *comment = '\0';
        while (isspace((unsigned char)*text)) text++;
        if (strncmp(text, "uid", 3) == 0) parse_hex(text + 3, t->uid, 8);
        else if (strncmp(text, "ic", 2) == 0) parse_hex(text + 2, &t->ic, 1);
        else if (strncmp(text, "password", 8) == 0) parse_hex(text + 8, t->password, 4);
        else {
            colon = strchr(text, ':');   /* "0080: ..." lines: the address is a comment */
            size += parse_hex(colon ? colon + 1 : text, t->memory + size, TAG_MAX_BYTES - size);
        }
    }
    fclose(f);
    t->blocks = (size + 3) / 4;
    return t->blocks > 0;
}

struct tag *tag_get(const char *env_name)
{
    const char *path = getenv(env_name);
    if (!path || !*path) path = DEFAULT_TAG_IMAGE;
    if (!loaded || strcmp(path, current_path) != 0) {
        strncpy(current_path, path, sizeof current_path - 1);
        loaded = load(path, &current);
    }
    return loaded ? &current : NULL;
}

unsigned short tag_crc(const unsigned char *data, int length)
{
    unsigned short crc = 0xFFFF;
    for (int i = 0; i < length; i++) {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++) crc = (crc & 1) ? (crc >> 1) ^ 0x8408 : crc >> 1;
    }
    return (unsigned short)~crc;
}
