/*
 * Finds the first I-8120W board, opens it and registers meter ID 1. It then starts auto-response
 * and prints each value it can read from V_a through kVAh_a. Finally it stops auto-response and
 * closes the board, passing every return code through Failed.
 */
using System;
using static I8120PM_DotNET.I8120PM;

byte total = 0;
var slots = new byte[8];
float value = 0;
// Because of short-circuiting, total is checked only when the call succeeds, and a count of zero
// also exits with 1.
if (Failed("TotalModule", I8120PM_TotalModule(ref total, slots)) || total == 0)
{
    Console.WriteLine("No I-8120W board found");
    return 1;
}
byte slot = slots[0];
if (Failed("ActiveModule", I8120PM_ActiveModule(slot)))
{
    return 1;
}
if (!Failed("SetPMIDs", I8120PM_SetPMIDs(slot, 1, new byte[] { 1 })) && !Failed("StartAutoResp", I8120PM_StartAutoResp(slot)))
{
    for (var name = PM_DataName.DataName_V_a; name <= PM_DataName.DataName_kVAh_a; name++)
    {
        if (!Failed("ReadData", I8120PM_ReadData(slot, 1, name, ref value)))
        {
            Console.WriteLine($"{name}: {value}");
        }
    }
    Failed("StopAutoResp", I8120PM_StopAutoResp(slot));
}
Failed("CloseModule", I8120PM_CloseModule(slot));
return 0;

// Prints the failing call and its code. Returns true for any code other than RetCode_NoError, so
// callers can combine it with ||, && or !.
static bool Failed(string call, uint code)
{
    if (code != RetCode_NoError)
    {
        Console.WriteLine($"I8120PM_{call} returned {code}");
    }
    return code != RetCode_NoError;
}
