/*
 * Declares the managed interface to the native I8120W_PM_VCPP.dll: numeric return codes, an enum
 * of measured quantities, and P/Invoke entry points. Every extern returns a UInt32 status that
 * callers compare against the RetCode_ and error fields declared here. Most calls take a byte slot
 * number first, and the meter-level calls also take a byte meter ID. Some operations split across
 * two calls: one takes only identifiers and returns a status, and a companion call hands back the
 * values through ref parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace I8120PM_DotNET
{
    /// <summary>
    /// All members are static, so callers use them through the class name and the class holds no
    /// state between calls.
    /// </summary>
    public class I8120PM
    {
        /// <summary>
        /// These are static fields rather than constants, so they are read at run time. The
        /// 10000-range codes cover slot, buffer, download and reply conditions.
        /// </summary>
        public static uint RetCode_NoError             = 0;
        public static uint RetCode_SlotNumberError     = 10003;
        public static uint RetCode_InitError           = 10007;
        public static uint RetCode_SoftBufferIsEmpty   = 10021;
        public static uint RetCode_SoftBufferIsFull    = 10022;
        public static uint RetCode_TimeOut             = 10023;
        public static uint RetCode_SetCyclicMsgFailure = 10024;
        public static uint RetCode_DpramOverRange      = 10025;
        public static uint RetCode_NoDpramCmd          = 10026;
        public static uint RetCode_ModeError           = 10027;
        public static uint RetCode_NoFileInside        = 10030;
        public static uint RetCode_DownloadFailure     = 10031;
        public static uint RetCode_EEPROMDamage        = 10032;
        public static uint RetCode_NotEnoughSpace      = 10033;
        public static uint RetCode_StillDownloading    = 10034;
        public static uint RetCode_BoardModeError      = 10035;
        public static uint RetCode_SetDateTimeFailure  = 10036;
        public static uint RetCode_SlotNotConfig       = 10040;
        public static uint RetCode_SlotNotInit         = 10041;
        public static uint RetCode_ReplyError          = 10042;
        public static uint RetCode_WaitForReply        = 10043;

        /// <summary>
        /// This group uses the 1000 range, so a caller can tell these meter-level codes apart from
        /// the slot-level 10000-range ones by their value.
        /// </summary>
        public static uint RetCode_BaudRateError       = 1051;
        public static uint RetCode_PMIDNotExist        = 1000;
        public static uint RetCode_DataNameError       = 1001;

        /// <summary>
        /// Each feature has its own block of ten: ratio 1010s, meter firmware 1020s, meter ID
        /// 1030s. The last digit separates a missing command from a missing response.
        /// </summary>
        public static uint RatioError_NoGetCMD         = 1010;
        public static uint RatioError_NoSetCMD         = 1011;
        public static uint RatioError_NoResp           = 1012;
       
        public static uint FirmError_NoGetCMD          = 1020;
        public static uint FirmError_NoResp            = 1021;
        
        public static uint PMError_NoSetCMD            = 1030;
        public static uint PMError_NoResp              = 1031;

        /// <summary>
        /// The enum is ushort-backed and takes implicit values from 0, so the native side receives
        /// the plain index. Four groups of nine quantities are marked a to d, giving values 0 to
        /// 35.
        /// </summary>
        public enum PM_DataName : ushort
        {
            /// <summary>
            /// The value is group × 9 + position within the group. For example, DataName_kW_c is 2
            /// × 9 + 2 = 20.
            /// </summary>
            DataName_V_a,
            DataName_I_a,
            DataName_kW_a,
            DataName_kvar_a,
            DataName_kVA_a,
            /// <summary>
            /// This member is spelled Dataname with a lower-case n, as are the other three PF
            /// members, so references must match that spelling.
            /// </summary>
            Dataname_PF_a,
            DataName_kWh_a,
            DataName_kvarh_a,
            DataName_kVAh_a,
            DataName_V_b,
            DataName_I_b,
            DataName_kW_b,
            DataName_kvar_b,
            DataName_kVA_b,
            Dataname_PF_b,
            DataName_kWh_b,
            DataName_kvarh_b,
            DataName_kVAh_b,
            DataName_V_c,
            DataName_I_c,
            DataName_kW_c,
            DataName_kvar_c,
            DataName_kVA_c,
            Dataname_PF_c,
            DataName_kWh_c,
            DataName_kvarh_c,
            DataName_kVAh_c,
            DataName_V_d,
            DataName_I_d,
            DataName_kW_d,
            DataName_kvar_d,
            DataName_kVA_d,
            Dataname_PF_d,
            DataName_kWh_d,
            DataName_kvarh_d,
            DataName_kVAh_d
        };

        /// <summary>
        /// DllImport gives no EntryPoint, so each native export is found by the method's own name.
        /// TotalModules receives a count, and the caller allocates SlotNoList, which is marshalled
        /// both in and out.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_TotalModule(ref byte TotalModules, [Out, In] Byte[] SlotNoList);

        /// <summary>
        /// The slot byte passed here is the same cSlot that the later calls take.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_ActiveModule(Byte cSlot);
       
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_CloseModule(Byte cSlot);

        /// <summary>
        /// This call takes no arguments, so its UInt32 return value is its only output.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_GetDLLVersion();

        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_GetFirmwareVersion(Byte cSlot);

        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_ResetFirmware(Byte cSlot);

        /// <summary>
        /// PMIDCount comes back through ref. PMIDArray must be allocated by the caller because the
        /// native code writes into it.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_GetPMIDs(Byte cSlot,
                                                     ref byte PMIDCount,
                                                     [Out, In] Byte[] PMIDArray);

        /// <summary>
        /// Here the count is passed by value, unlike in GetPMIDs, and the array carries the IDs to
        /// send.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32  I8120PM_SetPMIDs(Byte cSlot,
                                                      Byte PMIDCount,
                                                      [Out, In] Byte[] PMIDArray);

        /// <summary>
        /// The baud rate travels as a single byte in both directions.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_GetBaudRate(Byte cSlot,
                                                        ref byte BaudRate);
    
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_SetBaudRate(Byte cSlot,
                                                        Byte BaudRate);

        /// <summary>
        /// The time is a UInt32 by value here, and GetAutoRespTime returns it through a ref uint.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_SetAutoRespTime(Byte cSlot,
                                                            UInt32 AutoRespTime);
 
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_GetAutoRespTime(Byte cSlot,
                                                            ref uint AutoRespTime);
  
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32   I8120PM_StartAutoResp(Byte cSlot);
 
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_StopAutoResp(Byte cSlot);

        /// <summary>
        /// CANStatus is one byte filled by the native side, and the call's own return value reports
        /// only success or failure.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_GetCANStatus(Byte cSlot,
                                                         ref byte CANStatus);
    
        /// <summary>
        /// The status is per meter, so both the slot and the PMID select the target.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_GetPowerMeterStatus(Byte cSlot,
                                                                Byte PMID,
                                                                ref byte Status);
  
        /// <summary>
        /// The DataName enum is marshalled as its ushort value, and one float comes back through
        /// fData.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_ReadData(Byte cSlot,
                                                            Byte PMID,
                                                            PM_DataName DataName,
                                                            ref float fData);
      
        /// <summary>
        /// DataLen is ref, so the native side can both read and rewrite it. The caller allocates
        /// DataArray, and this variant returns raw bytes.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_ReadAllData_BYTE(Byte cSlot,
                                                             Byte PMID,
                                                             ref UInt16 DataLen,
                                                             [Out, In] Byte[] DataArray);
       
        /// <summary>
        /// Same shape as the BYTE variant, but the buffer is float[], so DataLen counts whatever
        /// unit the native side uses for this array.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_ReadAllData_FLOAT(Byte cSlot,
                                                              Byte PMID,
                                                              ref UInt16 DataLen,
                                                              [Out, In] float[] DataArray);
      
        /// <summary>
        /// This call returns only a status. The three ratio values come back through
        /// GetRatioValue's ref parameters.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32  I8120PM_GetRatioCMD(Byte cSlot,
                                                         Byte PMID);
       
        /// <summary>
        /// MeterRatio, PTRatio and CTRatio are each a UInt16 written through ref.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_GetRatioValue(Byte cSlot,
                                                          Byte PMID,
                                                          ref UInt16 MeterRatio,
                                                          ref UInt16 PTRatio,
                                                          ref UInt16 CTRatio);
       
        /// <summary>
        /// The three ratios go out by value, and the outcome comes from SetRatioResp through its
        /// UInt64 RespValue.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_SetRatioCMD(Byte cSlot,
                                                        Byte PMID,
                                                        UInt16 MeterRatio,
                                                        UInt16 PTRatio,
                                                        UInt16 CTRatio);
      
        /// <summary>
        /// RespValue is a 64-bit ref output, and the UInt32 return is a separate status.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_SetRatioResp(Byte cSlot,
                                                         Byte PMID,
                                                         ref UInt64 RespValue);
       
        /// <summary>
        /// Like GetRatioCMD, this returns only a status, and the version number comes from
        /// GetPMFirmVerValue.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_GetPMFirmVerCMD(Byte cSlot,
                                                            Byte PMID);
      
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_GetPMFirmVerValue(Byte cSlot,
                                                              Byte PMID,
                                                              ref UInt16 PMFirmVer);
      
        /// <summary>
        /// The meter is addressed by OldPMID, and NewPMID is the ID to assign.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_SetNewPMIDCMD(Byte cSlot,
                                                          Byte OldPMID,
                                                          Byte NewPMID);
       
        /// <summary>
        /// The response is requested with NewPMID rather than the old one, so callers must pass the
        /// ID they just assigned.
        /// </summary>
        [DllImport("I8120W_PM_VCPP.dll")]
        public static extern UInt32 I8120PM_SetNewPMIDResp(Byte cSlot,
                                                           Byte NewPMID,
                                                           ref UInt64 RespValue);
    }
}
