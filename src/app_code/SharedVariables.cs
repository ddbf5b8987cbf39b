/*
 * Holds the state the device panel reads and writes: connection flag, power unit and offset, the
 * ML4034Status snapshot, and the Wrapper through which the panel's device calls pass. Each Wrapper
 * method checks Environment.Is64BitProcess on every call and forwards to Wrapper64 or Wrapper86,
 * with its instance byte as the first argument. ML4034Status sizes its per-channel arrays from the
 * part type code, so the type must be known before the struct is built; a default struct has null
 * arrays.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TORLATIX;

namespace TORLATIX.app_code
{
    public class SharedVariables
    {
        public string IP;
        public int BoardID;
        /// <summary>
        /// ML4034Status is a struct held in a field, so changes must be written through
        /// sharedvariables.ML4034_Status. A local copy would not carry scalar changes such as
        /// Switch4x1Status back, though it shares the same arrays.
        /// </summary>
        public ML4034Status ML4034_Status;
        /// <summary>
        /// Instance 0; this byte goes first on every forwarded call.
        /// </summary>
        public Wrapper wrapper = new Wrapper(0);
        /// <summary>
        /// The panel's full refresh, polling start and attenuation sends run only while this is
        /// true.
        /// </summary>
        public bool ConnectionStatus = false;
        /// <summary>
        /// Picks the mW/uW or dBm display in RefreshDisplay; PowerOffset is added in the chosen
        /// unit, in dB when dBm is selected.
        /// </summary>
        public PowerUnit PowUnit = PowerUnit.uW;
        public double PowerOffset = 0;

        /// <summary>
        /// Names the type codes 0 to 5 in the order the ML4034Status constructor switches on, so
        /// CWDM4 is 2.
        /// </summary>
        public enum ML4034Type
        {
            LR,
            SR,
            CWDM4,
            LR4,
            SR4,
            PSM4
        }
        /// <summary>
        /// Snapshot of one board: per-channel arrays sized by type, three temperatures, and a
        /// single 1x4 switch position for the whole board.
        /// </summary>
        public struct ML4034Status
        {
            public UInt16 Type;
            public string PartType;
            public double[] Temperature;
            public double[] Power;
            /// <summary>
            /// Raw VOA bits last accepted by the device, paired with Attenuation in dB at the same
            /// index.
            /// </summary>
            public Int16[] AttenuationBits;
            public double[] Attenuation;
            public int[] Switch2x2Status;
            public int Switch4x1Status;
            public double[] TAPCalibFactor;
            /// <summary>
            /// Four coefficients per channel, cube term first and constant last, as ReadAttenuation
            /// and GetXFromY use them.
            /// </summary>
            public double[][] VOACalibPoly;
            /// <summary>
            /// Maps the type code to a part name and a channel count: 0 and 1 give one channel, 2
            /// to 5 give four, and anything else gives an empty name and one channel. The int is
            /// cast to UInt16 first, so -1 becomes 65535 and takes the default case.
            /// </summary>
            public ML4034Status(int type)
            {
                int channels = 0;

                PartType = "";

                Type = (UInt16)type;
                switch (Type)
                {
                    case 0:
                        PartType = "LR";
                        channels = 1;
                        break;
                    case 1:
                        PartType = "SR";
                        channels = 1;
                        break;
                    case 2:
                        PartType = "CWDM4";
                        channels = 4;
                        break;
                    case 3:
                        PartType = "LR4";
                        channels = 4;
                        break;
                    case 4:
                        PartType = "SR4";
                        channels = 4;
                        break;
                    case 5:
                        PartType = "PSM4";
                        channels = 4;
                        break;
                    default:
                        PartType = "";
                        channels = 1;
                        break;
                }

                // Temperature always has three entries, whatever the type.
                Temperature = new double[3];
                Power = new double[channels];
                AttenuationBits = new Int16[channels];
                Attenuation = new double[channels];
                Switch2x2Status = new int[channels];
                Switch4x1Status = 0;
                TAPCalibFactor = new double[channels];
                // Only the outer array per channel is made here; the loop below gives each channel
                // four coefficients.
                VOACalibPoly = new double[channels][];

                for (int k = 0; k < channels; k++)
                {
                    VOACalibPoly[k] = new double[4];
                }
            }
        }

        public enum PowerUnit
        {
            uW,
            dBm
        }
    }

    /// <summary>
    /// Forwards each call to Wrapper64 or Wrapper86 according to Environment.Is64BitProcess,
    /// passing classInstance first and the caller's arguments unchanged, and returns their result
    /// as is.
    /// </summary>
    public class Wrapper
    {
        /// <summary>
        /// Set once by the constructor. The UInt16 is cast to byte, so values above 255 wrap, and
        /// 256 becomes 0.
        /// </summary>
        byte classInstance = 0;

        public Wrapper(UInt16 instance)
        {
            classInstance = (byte)instance;
        }
        public Boolean Connect(string ip)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.apiConnect(classInstance, ip); } else { return Wrapper86.apiConnect(classInstance, ip); }
        }
        public Boolean Disconnect()
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.apiDisconnect(classInstance); } else { return Wrapper86.apiDisconnect(classInstance); }
        }
        public int ReadBoardID()
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.apiReadBoardID(classInstance); } else { return Wrapper86.apiReadBoardID(classInstance); }
        }
        public int ReadBoardSN()
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.apiReadBoardSN(classInstance); } else { return Wrapper86.apiReadBoardSN(classInstance); }
        }
        public int ReadSerialNumber(ref UInt64 SN, ref int SNVersion)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.apiReadSerialNumber(classInstance, ref SN, ref SNVersion); } else { return Wrapper86.apiReadSerialNumber(classInstance, ref SN, ref SNVersion); }
        }
        public int WriteBoardSN(int boardSN)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.apiWriteBoardSN(classInstance, boardSN); } else { return Wrapper86.apiWriteBoardSN(classInstance, boardSN); }
        }
        public double ReadFirmwareRevision()
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.apiReadFirmwareRevision(classInstance); } else { return Wrapper86.apiReadFirmwareRevision(classInstance); }
        }
        /// <summary>
        /// Data is passed by ref, so the callee can write into the caller's variable.
        /// </summary>
        public bool AccessBoardRegister(byte Read_Write, UInt16 Index, UInt16 Reg, ref UInt16 Data)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.apiAccessBoardRegister(classInstance, Read_Write, Index, Reg, ref Data); } else { return Wrapper86.apiAccessBoardRegister(classInstance, Read_Write, Index, Reg, ref Data); }
        }
        /// <summary>
        /// The panel asks for indexes 0 to 2 and keeps the largest for display.
        /// </summary>
        public double ReadTemperature(int index)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.apiReadTemperature(classInstance, index); } else { return Wrapper86.apiReadTemperature(classInstance, index); }
        }
        /// <summary>
        /// The panel sends status 0 or 1 for index 0, and 0 matches its Switch_2x2_1 picture.
        /// </summary>
        public Boolean SwicthSelect_2x2(UInt16 index, UInt16 status)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APISwicthSelect_2x2(classInstance, index, status); } else { return Wrapper86.APISwicthSelect_2x2(classInstance, index, status); }
        }
        /// <summary>
        /// The panel sends positions 0 to 3 and draws one of four images for them.
        /// </summary>
        public Boolean SwicthSelect_MEMS_1x4(UInt16 index, UInt16 status)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APISwicthSelect_MEMS_1x4(classInstance, index, status); } else { return Wrapper86.APISwicthSelect_MEMS_1x4(classInstance, index, status); }
        }
        public Boolean SwicthSelect_LBMM_1x4(UInt16 index, UInt16 status)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APISwicthSelect_LBMM_1x4(classInstance, index, status); } else { return Wrapper86.APISwicthSelect_LBMM_1x4(classInstance, index, status); }
        }
        /// <summary>
        /// Status comes back through the ref argument. The panel zeroes its variable before the
        /// call, so a call that writes nothing leaves 0.
        /// </summary>
        public Boolean ReadSwicthSelect_2x2(UInt16 index, ref UInt16 status)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APIReadSwicthSelect_2x2(classInstance, index, ref status); } else { return Wrapper86.APIReadSwicthSelect_2x2(classInstance, index, ref status); }
        }
        public Boolean ReadSwicthSelect_MEMS_1x4(UInt16 index, ref UInt16 status)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APIReadSwicthSelect_MEMS_1x4(classInstance, index, ref status); } else { return Wrapper86.APIReadSwicthSelect_MEMS_1x4(classInstance, index, ref status); }
        }
        public Boolean ReadSwicthSelect_LBMM_1x4(UInt16 index, ref UInt16 status)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APIReadSwicthSelect_LBMM_1x4(classInstance, index, ref status); } else { return Wrapper86.APIReadSwicthSelect_LBMM_1x4(classInstance, index, ref status); }
        }
        /// <summary>
        /// Power is a raw count; the panel multiplies it by TAPCalibFactor before storing it.
        /// </summary>
        public Boolean ReadOpticalPower(UInt16 index, ref UInt16 Power)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APIReadOpticalPower(classInstance, index, ref Power); } else { return Wrapper86.APIReadOpticalPower(classInstance, index, ref Power); }
        }
        /// <summary>
        /// Attenuation here is a bit count, not dB; SetAttenuation converts dB to bits with
        /// GetXFromY first.
        /// </summary>
        public Boolean SetVOAAttenuation(UInt16 index, UInt16 Attenuation)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APISetVOAAttenuation(classInstance, index, Attenuation); } else { return Wrapper86.APISetVOAAttenuation(classInstance, index, Attenuation); }
        }
        /// <summary>
        /// Also returns bits, which ReadAttenuation turns into dB with the cubic calibration.
        /// </summary>
        public Boolean ReadVOAAttenuation(UInt16 index, ref UInt16 Attenuation)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APIReadVOAAttenuation(classInstance, index, ref Attenuation); } else { return Wrapper86.APIReadVOAAttenuation(classInstance, index, ref Attenuation); }
        }
        /// <summary>
        /// The type codes match those the ML4034Status constructor switches on.
        /// </summary>
        public Boolean ReadType(ref UInt16 type)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APIReadTypeFromEEPROM(classInstance, ref type); } else { return Wrapper86.APIReadTypeFromEEPROM(classInstance, ref type); }
        }
        public Boolean WriteType(UInt16 type)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APIWriteTypeToEEPROM(classInstance, type); } else { return Wrapper86.APIWriteTypeToEEPROM(classInstance, type); }
        }
        /// <summary>
        /// VOACalib is passed as the array object itself, and the panel then reads its coefficients
        /// from that same array, VOACalibPoly[index].
        /// </summary>
        public Boolean ReadVOACalibration(UInt16 index, double[] VOACalib)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APIReadVOACalibration(classInstance, index, VOACalib); } else { return Wrapper86.APIReadVOACalibration(classInstance, index, VOACalib); }
        }
        public Boolean WriteVOACalibration(UInt16 index, double[] VOACalib)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APIWriteVOACalibration(classInstance, index, VOACalib); } else { return Wrapper86.APIWriteVOACalibration(classInstance, index, VOACalib); }
        }
        /// <summary>
        /// The factor arrives through the ref argument directly into the caller's storage, such as
        /// TAPCalibFactor[0].
        /// </summary>
        public Boolean ReadTAPCalibration(UInt16 index, ref double TAPCalib)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APIReadTAPCalibration(classInstance, index, ref TAPCalib); } else { return Wrapper86.APIReadTAPCalibration(classInstance, index, ref TAPCalib); }
        }
        public Boolean WriteTAPCalibration(UInt16 index, double TAPCalib)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APIWriteTAPCalibration(classInstance, index, TAPCalib); } else { return Wrapper86.APIWriteTAPCalibration(classInstance, index, TAPCalib); }
        }
        /// <summary>
        /// Always passes 0 as the second argument; the panel sends true to lock and false to
        /// unlock.
        /// </summary>
        public Boolean ScreenControl(Boolean enable)
        {
            if (System.Environment.Is64BitProcess == true) { return Wrapper64.APIScreenControl(classInstance, 0, enable); } else { return Wrapper86.APIScreenControl(classInstance, 0, enable); }
        }
    }
}
