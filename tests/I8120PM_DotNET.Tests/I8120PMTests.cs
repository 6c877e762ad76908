/*
 * xUnit tests drive the I8120PM calls against a board in slot 1 and assert the exact codes and
 * values each call gives. The constructor runs before every Fact: it activates slot 1, resets the
 * firmware and registers meter IDs 1, 2 and 3, so each test starts from that state. Several tests
 * put changed ratios, IDs or times back at the end. Ok turns any non-success code into a failed
 * assertion.
 */
using System;
using Xunit;
using static I8120PM_DotNET.I8120PM;
using static I8120PM_DotNET.I8120PM.PM_DataName;

namespace I8120PM_DotNET.Tests
{
    public class I8120PMTests
    {
        /// <summary>
        /// Shared targets for the ref arguments, so that several tests and PMIDs can reuse them.
        /// </summary>
        float value;
        ushort meterRatio, ptRatio, ctRatio;
        byte count;
        byte[] ids = new byte[8];

        public I8120PMTests()
        {
            Ok(I8120PM_ActiveModule(1));
            Ok(I8120PM_ResetFirmware(1));
            Ok(I8120PM_SetPMIDs(1, 3, new byte[] { 1, 2, 3 }));
        }

        static void Ok(uint code) => Assert.Equal(RetCode_NoError, code);

        /// <summary>
        /// GetPMIDs fills the eight-byte ids array and sets count, and the slice keeps only the
        /// registered IDs. For example, a count of 3 returns ids[0..3].
        /// </summary>
        byte[] PMIDs()
        {
            Ok(I8120PM_GetPMIDs(1, ref count, ids));
            return ids[..count];
        }

        [Fact]
        public void FindsAndOpensTheBoard()
        {
            var slots = new byte[8];
            Ok(I8120PM_TotalModule(ref count, slots));
            Assert.Equal(new byte[] { 1 }, slots[..count]);
            // Slot 8 is rejected as an invalid number, while slot 2 is a valid number with no
            // board to initialise.
            Assert.Equal(RetCode_SlotNumberError, I8120PM_ActiveModule(8));
            Assert.Equal(RetCode_InitError, I8120PM_ActiveModule(2));
            Ok(I8120PM_CloseModule(1));
            // Once the slot is closed, calls on it report RetCode_SlotNotInit.
            Assert.Equal(RetCode_SlotNotInit, I8120PM_GetPMIDs(1, ref count, ids));
        }

        [Fact]
        public void ReportsVersions()
        {
            Assert.NotEqual(0u, I8120PM_GetDLLVersion());
            Assert.NotEqual(0u, I8120PM_GetFirmwareVersion(1));
            // The same uint carries either the version or an error code, so this rules out the
            // not-initialised code.
            Assert.NotEqual(RetCode_SlotNotInit, I8120PM_GetFirmwareVersion(1));
            I8120PM_CloseModule(1);
            Assert.Equal(RetCode_SlotNotInit, I8120PM_GetFirmwareVersion(1));
        }

        [Fact]
        public void KeepsTheBoardSettings()
        {
            byte baud = 0;
            uint time = 0, oldTime = 0;
            Ok(I8120PM_SetPMIDs(1, 2, new byte[] { 2, 7 }));
            Assert.Equal(new byte[] { 2, 7 }, PMIDs());

            Ok(I8120PM_SetBaudRate(1, 5));
            // Code 5 is accepted and code 8 is rejected with RetCode_BaudRateError.
            Assert.Equal(RetCode_BaudRateError, I8120PM_SetBaudRate(1, 8));
            Ok(I8120PM_GetBaudRate(1, ref baud));
            Assert.Equal(5, baud);
            I8120PM_SetBaudRate(1, 3);

            // Saves the current time so it can be restored after the 250 check.
            I8120PM_GetAutoRespTime(1, ref oldTime);
            Ok(I8120PM_SetAutoRespTime(1, 250));
            Ok(I8120PM_GetAutoRespTime(1, ref time));
            Assert.Equal(250u, time);
            I8120PM_SetAutoRespTime(1, oldTime);
        }

        [Fact]
        public void ReportsStatus()
        {
            byte status = 9;
            Ok(I8120PM_GetCANStatus(1, ref status));
            // Meter 1 reports status 1 and meter 3 reports 0. ID 4 was never registered, so it
            // gets RetCode_PMIDNotExist.
            Assert.Equal(0, status);
            Ok(I8120PM_GetPowerMeterStatus(1, 1, ref status));
            Assert.Equal(1, status);
            Ok(I8120PM_GetPowerMeterStatus(1, 3, ref status));
            Assert.Equal(0, status);
            Assert.Equal(RetCode_PMIDNotExist, I8120PM_GetPowerMeterStatus(1, 4, ref status));
        }

        [Fact]
        public void ReadsTheMeters()
        {
            ushort length = 0;
            var values = new float[36];
            var bytes = new byte[144];
            var expected = new byte[144];
            // Until StartAutoResp runs, the buffer holds no data.
            Assert.Equal(RetCode_SoftBufferIsEmpty, I8120PM_ReadData(1, 1, DataName_V_a, ref value));
            Ok(I8120PM_StartAutoResp(1));
            Ok(I8120PM_ReadData(1, 1, DataName_V_a, ref value));
            Assert.Equal(220f, value);
            Ok(I8120PM_ReadData(1, 2, DataName_kW_b, ref value));
            Assert.Equal(1.056f, value);

            Ok(I8120PM_ReadAllData_FLOAT(1, 2, ref length, values));
            Assert.Equal(36, length);
            // The cast treats indexes 0 through 35 as data names, so each float in the bulk read
            // must equal the single read for that name.
            for (int i = 0; i < values.Length; i++)
            {
                I8120PM_ReadData(1, 2, (PM_DataName)i, ref value);
                Assert.Equal(value, values[i]);
            }
            Ok(I8120PM_ReadAllData_BYTE(1, 2, ref length, bytes));
            // 144 bytes is 36 floats of 4 bytes. BlockCopy lays the floats out as raw bytes for
            // comparison.
            Assert.Equal(144, length);
            Buffer.BlockCopy(values, 0, expected, 0, expected.Length);
            Assert.Equal(expected, bytes);
            // 36 is one past the last valid index.
            Assert.Equal(RetCode_DataNameError, I8120PM_ReadData(1, 2, (PM_DataName)36, ref value));
        }

        [Fact]
        public void ResetEmptiesTheBufferAndDropsCommands()
        {
            I8120PM_StartAutoResp(1);
            Ok(I8120PM_ReadData(1, 1, DataName_V_a, ref value));
            // Queues a ratio request so the check below can show that the reset drops it.
            I8120PM_GetRatioCMD(1, 1);
            Ok(I8120PM_ResetFirmware(1));
            Assert.Equal(RetCode_SoftBufferIsEmpty, I8120PM_ReadData(1, 1, DataName_V_a, ref value));
            Assert.Equal(RatioError_NoGetCMD, I8120PM_GetRatioValue(1, 1, ref meterRatio, ref ptRatio, ref ctRatio));
            Assert.Equal(new byte[] { 1, 2, 3 }, PMIDs());
        }

        [Fact]
        public void SetsAndReadsRatios()
        {
            ulong response = 0;
            Assert.Equal(RatioError_NoGetCMD, I8120PM_GetRatioValue(1, 1, ref meterRatio, ref ptRatio, ref ctRatio));
            Ok(I8120PM_SetRatioCMD(1, 1, 3, 2, 10));
            Ok(I8120PM_SetRatioResp(1, 1, ref response));
            // The response packs meter, PT and CT ratios into bits 32+, 16–31 and 0–15. For 3, 2
            // and 10 this is 12884901888 + 131072 + 10 = 12885032970.
            Assert.Equal(3ul << 32 | 2 << 16 | 10, response);
            Ok(I8120PM_GetRatioCMD(1, 1));
            Ok(I8120PM_GetRatioValue(1, 1, ref meterRatio, ref ptRatio, ref ctRatio));
            Assert.Equal(new ushort[] { 3, 2, 10 }, new[] { meterRatio, ptRatio, ctRatio });
            I8120PM_StartAutoResp(1);
            I8120PM_ReadData(1, 1, DataName_V_a, ref value);
            // With a PT ratio of 2, V_a reads 440 instead of the 220 seen at default ratios. I_a
            // is then expected to read 50 with a CT ratio of 10.
            Assert.Equal(440f, value);
            I8120PM_ReadData(1, 1, DataName_I_a, ref value);
            Assert.Equal(50f, value);
            I8120PM_SetRatioCMD(1, 1, 1, 1, 1);
        }

        [Fact]
        public void ReadsTheMeterFirmwareVersion()
        {
            ushort version = 0;
            Ok(I8120PM_GetPMFirmVerCMD(1, 1));
            Ok(I8120PM_GetPMFirmVerValue(1, 1, ref version));
            Assert.NotEqual(0, version);
            // Each GetPMFirmVerCMD allows one value read, so a second read gets
            // FirmError_NoGetCMD.
            Assert.Equal(FirmError_NoGetCMD, I8120PM_GetPMFirmVerValue(1, 1, ref version));
            I8120PM_GetPMFirmVerCMD(1, 3);
            Assert.Equal(FirmError_NoResp, I8120PM_GetPMFirmVerValue(1, 3, ref version));
        }

        [Fact]
        public void GivesAMeterANewId()
        {
            ulong response = 0;
            byte status = 0;
            Ok(I8120PM_SetNewPMIDCMD(1, 2, 5));
            Ok(I8120PM_SetNewPMIDResp(1, 5, ref response));
            // The ID list keeps its order, with 5 replacing 2 in place.
            Assert.Equal(5ul, response);
            Assert.Equal(new byte[] { 1, 5, 3 }, PMIDs());
            I8120PM_GetPowerMeterStatus(1, 5, ref status);
            Assert.Equal(1, status);
            I8120PM_SetNewPMIDCMD(1, 5, 2);
        }
    }
}
