/* Stand-in for ST's CR95HF.dll (the CR95HF USB reader): the reader holds one ISO 15693 tag
 * (tag.c, setting CR95HF_TAG_IMAGE) and answers the hex-ASCII SendReceive frames CR95HF_DLL.cs
 * sends, from and to its memory. */
#include <stdio.h>
#include <string.h>
#include "tag.h"

static int hex_byte(const char *text)
{
    unsigned int value;
    return sscanf(text, "%2x", &value) == 1 ? (int)value : -1;
}

/* writes the answer "80" <length> <data> <CRC> 00 as hex-ASCII */
static int answer(char *output, unsigned char *data, int length)
{
    unsigned short crc = tag_crc(data, length);
    data[length++] = crc & 0xFF;
    data[length++] = crc >> 8;
    data[length++] = 0x00;
    output += sprintf(output, "80%02X", length);
    for (int i = 0; i < length; i++) output += sprintf(output, "%02X", data[i]);
    return 0;
}

int CR95HFDll_GetDLLrev(char *output) { strcpy(output, "stand-in"); return 0; }
int CR95HFDLL_USBhandlecheck(void) { return 0; }
int CR95HFDLL_USBconnect(void) { return 0; }
int CR95HFDll_essai(char *output) { strcpy(output, "0000"); return 0; }
int CR95HFDll_Select(const char *input, char *output) { strcpy(output, "0000"); return 0; }

/* <flags> <command> <parameters>: inventory, get system info, read block, write block, present password */
int CR95HFDll_SendReceive(const char *input, char *output)
{
    struct tag *tag = tag_get("CR95HF_TAG_IMAGE");
    unsigned char data[32];
    int command = hex_byte(input + 2), block, length = 0;
    if (!tag) return -1;
    switch (command) {
    case 0x01:
        data[length++] = 0x00;
        data[length++] = 0x00;
        for (int i = 0; i < 8; i++) data[length++] = tag->uid[7 - i];
        return answer(output, data, length);
    case 0x2B:
        data[length++] = 0x00;
        data[length++] = 0x0F;
        for (int i = 0; i < 8; i++) data[length++] = tag->uid[7 - i];
        data[length++] = 0x00;
        data[length++] = 0x00;
        data[length++] = (unsigned char)(tag->blocks - 1);
        data[length++] = 3;
        data[length++] = tag->ic;
        return answer(output, data, length);
    case 0x20:
    case 0x21:
        block = hex_byte(input + 4);
        if (block < 0 || block >= tag->blocks) return -1;
        data[length++] = 0x00;
        for (int i = 0; i < 4; i++) {
            if (command == 0x21) tag->memory[block * 4 + i] = (unsigned char)hex_byte(input + 6 + 2 * i);
            else data[length++] = tag->memory[block * 4 + i];
        }
        return answer(output, data, length);
    case 0xB3:
        for (int i = 0; i < 4; i++)
            if (hex_byte(input + 8 + 2 * i) != tag->password[i]) {
                data[length++] = 0x01;
                data[length++] = 0x0F;
                return answer(output, data, length);
            }
        data[length++] = 0x00;
        return answer(output, data, length);
    default:
        return -1;
    }
}
