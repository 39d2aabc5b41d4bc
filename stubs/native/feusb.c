/* Stand-in for FEIG's feusb.dll (USB layer of the FEIG readers): one reader plugged in,
 * with only the functions FEUSB_DLL.cs calls. */
#include <stdio.h>
#include <string.h>

#define DEVICE_NAME "ID CPR30-USB"
#define DEVICE_ID "03A1F2C7"
#define DEVICE_ID_NUMBER 0x03A1F2C7
#define DEVICE_HANDLE 1

static char timeout[32] = "3000";

int FEUSB_GetDLLVersion(char *data) { strcpy(data, "stand-in"); return 0; }
int FEUSB_GetDrvVersion(char *data) { strcpy(data, "stand-in"); return 0; }
int FEUSB_ClearScanList(void) { return 0; }
int FEUSB_ScanAndOpen(int scanOption, char *data) { strcpy(data, DEVICE_ID); return 0; }
int FEUSB_OpenDevice(int deviceHandle) { return deviceHandle == DEVICE_HANDLE ? 0 : -1; }
int FEUSB_CloseDevice(int deviceHandle) { return 0; }
int FEUSB_GetScanListSize(void) { return 1; }
int FEUSB_GetDeviceHnd(int deviceId) { return deviceId == DEVICE_ID_NUMBER ? DEVICE_HANDLE : -1; }

int FEUSB_GetScanListPara(int index, const char *parameter, char *data)
{
    if (index != 0) return -1;
    if (strcmp(parameter, "DeviceName") == 0) strcpy(data, DEVICE_NAME);
    else if (strcmp(parameter, "Device-ID") == 0) strcpy(data, DEVICE_ID);
    else if (strcmp(parameter, "DeviceHnd") == 0) sprintf(data, "%d", DEVICE_HANDLE);
    else return -1;
    return 0;
}

int FEUSB_GetDevicePara(int deviceHandle, const char *parameter, char *data)
{
    if (strcmp(parameter, "TIMEOUT") != 0) return -1;
    strcpy(data, timeout);
    return 0;
}

int FEUSB_SetDevicePara(int deviceHandle, const char *parameter, const char *value)
{
    if (strcmp(parameter, "TIMEOUT") != 0) return -1;
    snprintf(timeout, sizeof timeout, "%s", value);
    return 0;
}

int FEUSB_GetLastError(int deviceHandle, int *error, char *data) { *error = 0; data[0] = '\0'; return 0; }
int FEUSB_GetErrorText(int error, char *data) { sprintf(data, "error %d", error); return 0; }
