/* Stand-in for I8120W_PM_VCPP.dll, the maker's driver, played together with the hardware it drives:
   a PAC with slots 0 to 7, one I-8120W CAN board in slot 1, and on its CAN bus two PM-213x-CAN
   meters with PMID 1 and 2. Written for running the library off the PAC; not the maker's code. */
#include <stdint.h>
#include <string.h>

enum
{
    RetCode_NoError = 0, RetCode_SlotNumberError = 10003, RetCode_InitError = 10007, RetCode_SlotNotInit = 10041,
    RetCode_BaudRateError = 1051, RetCode_PMIDNotExist = 1000
};

static struct meter { uint8_t id; } meters[2] = {{1}, {2}};
static uint8_t opened, baud = 3, count, ids[256];
static uint32_t resptime = 1000;

static uint32_t slot(uint8_t s)
{
    return s > 7 ? RetCode_SlotNumberError : s == 1 && opened ? RetCode_NoError : RetCode_SlotNotInit;
}

static int position(uint8_t id)
{
    for (int i = 0; i < count; i++) if (ids[i] == id) return i;
    return -1;
}

static uint32_t listed(uint8_t s, uint8_t id)
{
    uint32_t r = slot(s);
    return r ? r : position(id) < 0 ? RetCode_PMIDNotExist : RetCode_NoError;
}

static struct meter *meter(uint8_t id)
{
    for (int i = 0; i < 2; i++) if (meters[i].id == id) return &meters[i];
    return 0;
}

uint32_t I8120PM_TotalModule(uint8_t *total, uint8_t *slots)
{
    *total = 1;
    slots[0] = 1;
    return RetCode_NoError;
}

uint32_t I8120PM_ActiveModule(uint8_t s)
{
    if (s > 7) return RetCode_SlotNumberError;
    if (s != 1) return RetCode_InitError;
    opened = 1;
    return RetCode_NoError;
}

uint32_t I8120PM_CloseModule(uint8_t s)
{
    uint32_t r = slot(s);
    if (!r) opened = 0;
    return r;
}

uint32_t I8120PM_GetDLLVersion(void) { return 0x0100; }

uint32_t I8120PM_GetFirmwareVersion(uint8_t s)
{
    uint32_t r = slot(s);
    return r ? r : 0x0102;
}

uint32_t I8120PM_GetPMIDs(uint8_t s, uint8_t *n, uint8_t *list)
{
    uint32_t r = slot(s);
    if (!r) memcpy(list, ids, *n = count);
    return r;
}

uint32_t I8120PM_SetPMIDs(uint8_t s, uint8_t n, uint8_t *list)
{
    uint32_t r = slot(s);
    if (!r) memcpy(ids, list, count = n);
    return r;
}

uint32_t I8120PM_GetBaudRate(uint8_t s, uint8_t *b)
{
    uint32_t r = slot(s);
    if (!r) *b = baud;
    return r;
}

uint32_t I8120PM_SetBaudRate(uint8_t s, uint8_t b)
{
    uint32_t r = slot(s);
    if (r) return r;
    if (b > 7) return RetCode_BaudRateError;
    baud = b;
    return RetCode_NoError;
}

uint32_t I8120PM_SetAutoRespTime(uint8_t s, uint32_t ms)
{
    uint32_t r = slot(s);
    if (!r) resptime = ms;
    return r;
}

uint32_t I8120PM_GetAutoRespTime(uint8_t s, uint32_t *ms)
{
    uint32_t r = slot(s);
    if (!r) *ms = resptime;
    return r;
}

uint32_t I8120PM_GetCANStatus(uint8_t s, uint8_t *status)
{
    uint32_t r = slot(s);
    if (!r) *status = 0;
    return r;
}

uint32_t I8120PM_GetPowerMeterStatus(uint8_t s, uint8_t id, uint8_t *status)
{
    uint32_t r = listed(s, id);
    if (!r) *status = meter(id) != 0;
    return r;
}
