/* Stand-in for NfcUtility.dll, which gives the NFC tag passwords: each key comes from the
 * environment variable NFCUTILITY_<entry point>, else from the default below, and is
 * returned as a BSTR, as NfcUtilityImport marshals it. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

static char *bstr(const char *name, const char *fallback)
{
    char variable[64] = "NFCUTILITY_";
    const char *key = getenv(strcat(variable, name));
    size_t length = strlen(key && *key ? key : (key = fallback));
    char *memory = malloc(sizeof(uint32_t) + (length + 1) * 2);
    uint16_t *text = (uint16_t *)(memory + sizeof(uint32_t));
    *(uint32_t *)memory = (uint32_t)(length * 2);
    for (size_t i = 0; i <= length; i++) text[i] = (unsigned char)key[i];
    return (char *)text;
}

char *CORRECT_KEY_4_BYTE(void) { return bstr("CORRECT_KEY_4_BYTE", "5A3C96E1"); }
