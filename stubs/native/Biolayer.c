/* Stand-in for the fingerprint sensor's native library (Biolayer.dll): GetDeviceInfo reports one
   sensor, with its description and the stand-in driver's version 1.0.0.1, when the environment
   variable BIOLAYER_SENSOR is 1, none otherwise. Strings are UTF-16. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    int32_t deviceCount;
    uint16_t driverVersion[260], serialNumber[260], manufacturerName[260], deviceDescription[260];
    int32_t isLedIndicatorPresent, isFlashMemoryUnitPresent;
} sBIO_DEVICE_UNIT_INORMATION;

uint32_t GetDeviceInfo(sBIO_DEVICE_UNIT_INORMATION *info)
{
    const char *sensor = getenv("BIOLAYER_SENSOR"), *text = "Fingerprint sensor stand-in", *version = "1.0.0.1";
    memset(info, 0, sizeof *info);
    info->deviceCount = sensor && strcmp(sensor, "1") == 0;
    for (int i = 0; info->deviceCount && text[i]; i++)
        info->deviceDescription[i] = text[i];
    for (int i = 0; info->deviceCount && version[i]; i++)
        info->driverVersion[i] = version[i];
    return 0;
}
