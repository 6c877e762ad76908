/* Stand-in for I8120W_PM_VCPP.dll, the maker's driver, played together with the hardware it drives:
   a PAC with slots 0 to 7, one I-8120W CAN board in slot 1, and on its CAN bus two PM-213x-CAN
   meters with PMID 1 and 2. Written for running the library off the PAC; not the maker's code. */
#include <stdint.h>
#include <string.h>

enum
{
    RetCode_NoError = 0, RetCode_SlotNumberError = 10003, RetCode_InitError = 10007, RetCode_SlotNotInit = 10041,
    RetCode_SoftBufferIsEmpty = 10021, RetCode_BaudRateError = 1051, RetCode_PMIDNotExist = 1000,
    RetCode_DataNameError = 1001, RatioError_NoGetCMD = 1010, RatioError_NoSetCMD = 1011, RatioError_NoResp = 1012,
    FirmError_NoGetCMD = 1020, FirmError_NoResp = 1021, PMError_NoSetCMD = 1030, PMError_NoResp = 1031
};
enum { GetRatio = 1, SetRatio = 2, GetFirmVer = 4, SetNewPMID = 8 };

static struct meter { uint8_t id; uint16_t meterRatio, ptRatio, ctRatio, firmVer; } meters[2] = {{1, 1, 1, 1, 0x0110}, {2, 1, 1, 1, 0x0110}};
static uint8_t opened, autoResp, baud = 3, count, ids[256], sent[256], buffered[256];
static uint32_t respTime = 1000;
static float buffer[256][36];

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
    if (!r) opened = autoResp = 0;
    return r;
}

uint32_t I8120PM_GetDLLVersion(void) { return 0x0100; }

uint32_t I8120PM_GetFirmwareVersion(uint8_t s)
{
    uint32_t r = slot(s);
    return r ? r : 0x0102;
}

uint32_t I8120PM_ResetFirmware(uint8_t s)
{
    uint32_t r = slot(s);
    if (r) return r;
    autoResp = 0;
    memset(sent, 0, sizeof sent);
    memset(buffered, 0, sizeof buffered);
    return RetCode_NoError;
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
    if (!r) respTime = ms;
    return r;
}

uint32_t I8120PM_GetAutoRespTime(uint8_t s, uint32_t *ms)
{
    uint32_t r = slot(s);
    if (!r) *ms = respTime;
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

uint32_t I8120PM_StartAutoResp(uint8_t s)
{
    uint32_t r = slot(s);
    if (!r) autoResp = 1;
    return r;
}

uint32_t I8120PM_StopAutoResp(uint8_t s)
{
    uint32_t r = slot(s);
    if (!r) autoResp = 0;
    return r;
}

static uint32_t bufferedData(uint8_t id)
{
    for (int i = 0; autoResp && i < count; i++)
    {
        struct meter *m = meter(ids[i]);
        for (int c = 0; m && c < 4; c++)
        {
            double v = 220.0 * m->ptRatio, a = (5.0 + c) * m->ctRatio, kva = v * a / 1000;
            float values[9] = {v, a, kva * 0.8, kva * 0.6, kva, 0.8, kva * 0.8, kva * 0.6, kva};
            memcpy(buffer[m->id] + 9 * c, values, sizeof values);
        }
        if (m) buffered[m->id] = 1;
    }
    return buffered[id] ? RetCode_NoError : RetCode_SoftBufferIsEmpty;
}

uint32_t I8120PM_ReadData(uint8_t s, uint8_t id, uint16_t name, float *value)
{
    uint32_t r = listed(s, id);
    if (!r && name > 35) r = RetCode_DataNameError;
    if (!r && !(r = bufferedData(id))) *value = buffer[id][name];
    return r;
}

uint32_t I8120PM_ReadAllData_BYTE(uint8_t s, uint8_t id, uint16_t *len, uint8_t *data)
{
    uint32_t r = listed(s, id);
    if (!r && !(r = bufferedData(id))) memcpy(data, buffer[id], *len = sizeof buffer[id]);
    return r;
}

uint32_t I8120PM_ReadAllData_FLOAT(uint8_t s, uint8_t id, uint16_t *len, float *data)
{
    uint32_t r = listed(s, id);
    if (!r && !(r = bufferedData(id))) memcpy(data, buffer[id], (*len = 36) * sizeof(float));
    return r;
}

static uint32_t send(uint8_t s, uint8_t id, uint8_t command)
{
    uint32_t r = listed(s, id);
    if (!r) sent[id] |= command;
    return r;
}

static uint32_t reply(uint8_t s, uint8_t id, uint8_t command, uint32_t noCommand, uint32_t noResponse, struct meter **m)
{
    uint32_t r = listed(s, id);
    if (r) return r;
    if (!(sent[id] & command)) return noCommand;
    sent[id] &= ~command;
    return (*m = meter(id)) ? RetCode_NoError : noResponse;
}

uint32_t I8120PM_GetRatioCMD(uint8_t s, uint8_t id) { return send(s, id, GetRatio); }

uint32_t I8120PM_GetRatioValue(uint8_t s, uint8_t id, uint16_t *meterRatio, uint16_t *ptRatio, uint16_t *ctRatio)
{
    struct meter *m;
    uint32_t r = reply(s, id, GetRatio, RatioError_NoGetCMD, RatioError_NoResp, &m);
    if (r) return r;
    *meterRatio = m->meterRatio;
    *ptRatio = m->ptRatio;
    *ctRatio = m->ctRatio;
    return RetCode_NoError;
}

uint32_t I8120PM_SetRatioCMD(uint8_t s, uint8_t id, uint16_t meterRatio, uint16_t ptRatio, uint16_t ctRatio)
{
    struct meter *m = meter(id);
    uint32_t r = send(s, id, SetRatio);
    if (!r && m)
    {
        m->meterRatio = meterRatio;
        m->ptRatio = ptRatio;
        m->ctRatio = ctRatio;
    }
    return r;
}

uint32_t I8120PM_SetRatioResp(uint8_t s, uint8_t id, uint64_t *resp)
{
    struct meter *m;
    uint32_t r = reply(s, id, SetRatio, RatioError_NoSetCMD, RatioError_NoResp, &m);
    if (!r) *resp = (uint64_t)m->meterRatio << 32 | (uint32_t)m->ptRatio << 16 | m->ctRatio;
    return r;
}

uint32_t I8120PM_GetPMFirmVerCMD(uint8_t s, uint8_t id) { return send(s, id, GetFirmVer); }

uint32_t I8120PM_GetPMFirmVerValue(uint8_t s, uint8_t id, uint16_t *firmVer)
{
    struct meter *m;
    uint32_t r = reply(s, id, GetFirmVer, FirmError_NoGetCMD, FirmError_NoResp, &m);
    if (!r) *firmVer = m->firmVer;
    return r;
}

uint32_t I8120PM_SetNewPMIDCMD(uint8_t s, uint8_t oldId, uint8_t newId)
{
    struct meter *m = meter(oldId);
    uint32_t r = listed(s, oldId);
    if (r) return r;
    ids[position(oldId)] = newId;
    if (m) m->id = newId;
    sent[newId] |= SetNewPMID;
    return RetCode_NoError;
}

uint32_t I8120PM_SetNewPMIDResp(uint8_t s, uint8_t id, uint64_t *resp)
{
    struct meter *m;
    uint32_t r = reply(s, id, SetNewPMID, PMError_NoSetCMD, PMError_NoResp, &m);
    if (!r) *resp = id;
    return r;
}
