using Xunit;
using static I8120PM_DotNET.I8120PM;

namespace I8120PM_DotNET.Tests
{
    public class I8120PMTests
    {
        public I8120PMTests()
        {
            Assert.Equal(RetCode_NoError, I8120PM_ActiveModule(1));
            Assert.Equal(RetCode_NoError, I8120PM_SetPMIDs(1, 3, new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void FindsAndOpensTheBoard()
        {
            byte total = 0, baud = 0;
            var slots = new byte[8];
            Assert.Equal(RetCode_NoError, I8120PM_TotalModule(ref total, slots));
            Assert.Equal(1, total);
            Assert.Equal(1, slots[0]);
            Assert.Equal(RetCode_SlotNumberError, I8120PM_ActiveModule(8));
            Assert.Equal(RetCode_InitError, I8120PM_ActiveModule(2));
            Assert.Equal(RetCode_NoError, I8120PM_CloseModule(1));
            Assert.Equal(RetCode_SlotNotInit, I8120PM_GetBaudRate(1, ref baud));
        }

        [Fact]
        public void ReportsVersions()
        {
            Assert.NotEqual(0u, I8120PM_GetDLLVersion());
            uint firmware = I8120PM_GetFirmwareVersion(1);
            Assert.NotEqual(0u, firmware);
            Assert.NotEqual(RetCode_SlotNotInit, firmware);
            I8120PM_CloseModule(1);
            Assert.Equal(RetCode_SlotNotInit, I8120PM_GetFirmwareVersion(1));
        }

        [Fact]
        public void KeepsTheBoardSettings()
        {
            byte count = 0, baud = 0;
            var ids = new byte[8];
            uint time = 0, oldTime = 0;
            Assert.Equal(RetCode_NoError, I8120PM_SetPMIDs(1, 2, new byte[] { 2, 7 }));
            Assert.Equal(RetCode_NoError, I8120PM_GetPMIDs(1, ref count, ids));
            Assert.Equal(new byte[] { 2, 7 }, ids[..count]);

            Assert.Equal(RetCode_NoError, I8120PM_SetBaudRate(1, 5));
            Assert.Equal(RetCode_BaudRateError, I8120PM_SetBaudRate(1, 8));
            Assert.Equal(RetCode_NoError, I8120PM_GetBaudRate(1, ref baud));
            Assert.Equal(5, baud);
            I8120PM_SetBaudRate(1, 3);

            I8120PM_GetAutoRespTime(1, ref oldTime);
            Assert.Equal(RetCode_NoError, I8120PM_SetAutoRespTime(1, 250));
            Assert.Equal(RetCode_NoError, I8120PM_GetAutoRespTime(1, ref time));
            Assert.Equal(250u, time);
            I8120PM_SetAutoRespTime(1, oldTime);
        }

        [Fact]
        public void ReportsStatus()
        {
            byte status = 9;
            Assert.Equal(RetCode_NoError, I8120PM_GetCANStatus(1, ref status));
            Assert.Equal(0, status);
            Assert.Equal(RetCode_NoError, I8120PM_GetPowerMeterStatus(1, 1, ref status));
            Assert.Equal(1, status);
            Assert.Equal(RetCode_NoError, I8120PM_GetPowerMeterStatus(1, 3, ref status));
            Assert.Equal(0, status);
            Assert.Equal(RetCode_PMIDNotExist, I8120PM_GetPowerMeterStatus(1, 4, ref status));
        }
    }
}
