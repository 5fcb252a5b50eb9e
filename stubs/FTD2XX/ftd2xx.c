/*
 * Stand-in for the FTDI D2XX driver library (FTD2XX.DLL), which is not here.
 * It exports the two device-list calls that 348's Ftdi wrapper makes when HiproEnumerator lists
 * the HiPro programmers. The devices present are read from the environment variable
 * FTD2XX_DEVICES: entries "serial-number=description" separated by ';'.
 */
#include <stdlib.h>
#include <string.h>

#define FT_OK 0
#define FT_DEVICE_NOT_FOUND 2
#define FT_DEVICE_232R 5

/* Finds entry `index` of FTD2XX_DEVICES; returns its start and sets its length, or NULL. */
static const char *find_entry(unsigned int index, size_t *length)
{
    const char *list = getenv("FTD2XX_DEVICES");
    unsigned int current = 0;
    while (list != NULL && *list != '\0')
    {
        const char *end = strchr(list, ';');
        size_t size = end != NULL ? (size_t)(end - list) : strlen(list);
        if (size > 0)
        {
            if (current == index)
            {
                *length = size;
                return list;
            }
            current++;
        }
        list = end != NULL ? end + 1 : list + size;
    }
    return NULL;
}

static void copy_field(char *target, size_t capacity, const char *source, size_t size)
{
    if (size >= capacity)
        size = capacity - 1;
    memcpy(target, source, size);
    target[size] = '\0';
}

int FT_CreateDeviceInfoList(unsigned int *numberOfDevices)
{
    size_t length;
    unsigned int count = 0;
    while (find_entry(count, &length) != NULL)
        count++;
    *numberOfDevices = count;
    return FT_OK;
}

int FT_GetDeviceInfoDetail(unsigned int index, unsigned int *flags, int *type, unsigned int *id,
                           unsigned int *locationId, char *serialNumber, char *description, void **handle)
{
    size_t length;
    const char *entry = find_entry(index, &length);
    if (entry == NULL)
        return FT_DEVICE_NOT_FOUND;

    const char *separator = memchr(entry, '=', length);
    size_t serialLength = separator != NULL ? (size_t)(separator - entry) : length;
    copy_field(serialNumber, 16, entry, serialLength);
    if (separator != NULL)
        copy_field(description, 64, separator + 1, length - serialLength - 1);
    else
        description[0] = '\0';

    *flags = 0;
    *type = FT_DEVICE_232R;
    *id = 0x04036001;
    *locationId = index + 1;
    *handle = NULL;
    return FT_OK;
}
