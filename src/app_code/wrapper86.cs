namespace TORLATIX.app_code
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// developed for Visual Studio
    /// </summary>
    class Wrapper86
    {
        /// <summary>
        /// introduce The path of dynamic link library
        /// </summary>
        public const string dllPath = @"lib\x86\OpticalBox_API.dll";
        /// <summary>
        /// presentation of the prefix in Visual Studio
        /// </summary>
        public const string prefix = "";

        /// <summary>
        /// class instance
        /// </summary>
        private byte classInstance;
        #region API function
        /// <summary>
        /// /// Connect tcp/ip to optical box.
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="ip">TCP/IP Address,like 192.168.1.115</param>
        /// <returns>the optical box result num,1~254 dedicated,if 255 Connect all</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIConnect")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool apiConnect(byte instance, string ip);

        /// <summary>
        /// /// Disconnect optical box
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIDisconnect")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool apiDisconnect(byte instance);

        /// <summary>
        /// Read Board ID
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <returns>Board ID</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIReadBoardID")]
        public static extern int apiReadBoardID(byte instance);

        /// <summary>
        /// Read Board SN
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <returns>the Board SN</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIReadBoardSN")]
        public static extern int apiReadBoardSN(byte instance);

        /// <summary>
        /// Read Serial Number
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="SN"></param>
        /// <param name="SNVersion"></param>
        /// <returns>Read result</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIReadSerialNumber")]
        public static extern int apiReadSerialNumber(byte instance, ref ulong SN, ref int SNVersion);

        /// <summary>
        /// Write Board SN(2020-12-17)
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="boardSN">Board SN Value</param>
        /// <returns>error message</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIWriteBoardSN")]
        public static extern int apiWriteBoardSN(byte instance, int boardSN);

        /// <summary>
        /// Read Firmware Revision
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <returns>the Firmware Revision</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIReadFirmwareRevision")]
        public static extern double apiReadFirmwareRevision(byte instance);

        /// <summary>
        /// access the Optical Box Register.
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="Read_Write">0 read,1 write</param>
        /// <param name="Index">the optical box register group.if =0. Access Board Register;other Access IN Register.=1,Optoelectronic switch U15. =2 Optoelectronic switch U15. =3 Optoelectronic switch U26. =4 Optoelectronic switch U014. =5 Optoelectronic switch U01.</param>
        /// <param name="Reg">the optical box Register.if =10 Optoelectronic switch U15.=11 Optoelectronic switch U15.=12 Optoelectronic switch U26.=16 Optoelectronic switch U04.=17 Optoelectronic switch U01.</param>
        /// <param name="Data">Write for the value need be written in</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIAccessBoardRegister")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool apiAccessBoardRegister(byte instance, byte Read_Write, ushort Index, ushort Reg, ref ushort Data);

        /// <summary>
        /// Read Temperature
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">0 board temperature,1 VOA Solenoid temperature,2 WSS Light switch temperature,3 Optical switch temperature.</param>
        /// <returns>The value reading temperature back</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APITempRead")]
        public static extern double apiReadTemperature(byte instance, int index);

        /// <summary>
        /// Write EEPROM
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">0 VOA,1 WSS LIGHT_SWITCH,2 Optoelectronic switch U15.=5 Optoelectronic switch U15.=6 Optoelectronic switch U26.=10 Optoelectronic switch U004.=11 Optoelectronic switch U01.</param>
        /// <param name="Address">Need to write the address.VOA:1024.LIGHT_SWITCH:64.U15:0.U15:1.U26:2.U04:32.U01:33.</param>
        /// <param name="Data">Write the value of the specified address</param>
        /// <returns>returns the value reading EEPROM at Address</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIWriteEEPROMAddress")]
        public static extern double apiWriteEEPROMAddress(byte instance, ushort index, int Address, double Data);

        /// <summary>
        /// Read EEPROM
        /// </summary>
        /// <param name="instance">instance the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">optical switch register 0 VOA,1 WSS LIGHT_SWITCH,2 Optoelectronic switch U15.=5 Optoelectronic switch U15.=6 Optoelectronic switch U26.=10 Optoelectronic switch U004.=11 Optoelectronic switch U01.</param>
        /// <param name="Address">Need to read the address.VOA:1024.LIGHT_SWITCH:64.U15:0.U15:1.U26:2.U04:32.U01:33.</param>
        /// <param name="Data">Write in the value reading</param>
        /// <returns>the value EEPROM at Address</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIMonitor")]
        public static extern double apiMonitorEEPROM(byte instance, ushort index, int Address, ref double Data);

        /// <summary>
        /// Optical switch register
        /// </summary>
        /// <param name="instance">optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">optical switch register 10 Optoelectronic switch U15,11 Optoelectronic switch U15,12 Optoelectronic switch U26</param>
        /// <param name="StatusData">Status Data value=0,1,2,3</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APISwicthSelect_2x2")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APISwicthSelect_2x2(byte instance, ushort index, ushort StatusData);

        /// <summary>
        /// Optical switch register 
        /// </summary>
        /// <param name="instance">optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">optical switch register 10 Optoelectronic switch U04,11 Optoelectronic switch U01</param>
        /// <param name="StatusData">Status Data value from 0x0~0x003f</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APISwicthSelect_MEMS_1x4")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APISwicthSelect_MEMS_1x4(byte instance, ushort index, ushort StatusData);

        /// <summary>
        /// Optical switch register (2020-09-04)
        /// </summary>
        /// <param name="instance">optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">optical switch register 10 Optoelectronic switch U04,11 Optoelectronic switch U01</param>
        /// <param name="StatusData">Status Data value from 0x0~0x003f</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APISwicthSelect_LBMM_1x4")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APISwicthSelect_LBMM_1x4(byte instance, ushort index, ushort StatusData);

        /// <summary>
        /// Optical switch register
        /// </summary>
        /// <param name="instance">optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">optical switch register 10 Optoelectronic switch U15,11 Optoelectronic switch U15,12 Optoelectronic switch U26</param>
        /// <param name="StatusData">Status Data from 0x0000~0xfbff  bit0:SW1 COM-1</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIReadSwicthSelect_2x2")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APIReadSwicthSelect_2x2(byte instance, ushort index, ref ushort StatusData);

        /// <summary>
        /// Optical switch register(2020-09-04)
        /// </summary>
        /// <param name="instance">optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">optical switch register 10 Optoelectronic switch U04,11 Optoelectronic switch U04</param>
        /// <param name="StatusData">Status Data  from 0x0~0x003f;bit0:COM-1-SW0  bit1:COM-1-SW1   bit2:COM-1-SW2  bit3:COM-1-SW3  bit4:COM-1-SW4  bit5:COM-1-SW5</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIReadSwicthSelect_MEMS_1x4")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APIReadSwicthSelect_MEMS_1x4(byte instance, ushort index, ref ushort StatusData);

        /// <summary>
        /// Optical switch register(2020-09-04)
        /// </summary>
        /// <param name="instance">optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">optical switch register 10 Optoelectronic switch U04,11 Optoelectronic switch U04</param>
        /// <param name="StatusData">Status Data value from 0x0~0x003f</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIReadSwicthSelect_LBMM_1x4")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APIReadSwicthSelect_LBMM_1x4(byte instance, ushort index, ref ushort StatusData);

        /// <summary>
        /// Read Optical Power
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">0 Board input,1 Board output,2 VOA input,3 VOA output,4 WSS input,5  WSS output,6 Optical switch input,7  Optical switch output.</param>
        /// <param name="power">The value Reading power. 10000 : -100.00~100.00dBm</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIReadOpticalPower")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APIReadOpticalPower(byte instance, ushort index, ref ushort power);

        /// <summary>
        /// Set Attenuation
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">0 VOA-Attenuation,1 WSS-LaserChannel,2 WSS Bandwidth,3 WSS Bandwidth Center Frequency,4 WSS-Start Frequency,5  WSS–End Frequency</param>
        /// <param name="attenuation">Value range is 0 ~ 4095.mean 0.00~40.95dB.10 will mean 0.1dB of attenuation</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APISetVOAAttenuation")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APISetVOAAttenuation(byte instance, ushort index, ushort attenuation);

        /// <summary>
        /// Read Attenuation
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">0 VOA-attenuation</param>
        /// <param name="attenuation">Attenuation's reading back.mean 0.00~40.95dB.10 will mean 0.1dB</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIReadVOAAttenuation")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APIReadVOAAttenuation(byte instance, ushort index, ref ushort attenuation);

        /// <summary>
        /// Read EEPROM Type
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="Type">the Type reading in EEPROM .</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIReadTypeFromEEPROM")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APIReadTypeFromEEPROM(byte instance, ref ushort Type);

        /// <summary>
        /// Write EEPROM Type
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="Type">Temperature type value to be written optical switch system identifies the.0-PTAP1912NC11R2.1-PTAP1912NC9R2</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIWriteTypeToEEPROM")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APIWriteTypeToEEPROM(byte instance, ushort Type);

        /// <summary>
        /// Write VOA Calibration
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">VOA ,must be 0,expansion for other function</param>
        /// <param name="VOACalib">Two groups of power deviations of the input and output of the VOA.eg:VOACalib[0]=-0.2,VOACalib[1]=0.3,Mean adjacent intermediate point offset by 0.2 and 0.3 dBm.only support 21 dim</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIWriteVOACalibration")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APIWriteVOACalibration(byte instance, ushort index, double[] VOACalib);

        /// <summary>
        /// Read VOA Calibration
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">VOA ,must be 0,expansion for other function</param>
        /// <param name="VOACalib">Two groups of power deviations of the input and output of the VOA.eg:VOACalib[0]=-0.2,VOACalib[1]=0.3,Mean adjacent intermediate point offset by 0.2 and 0.3 dBm.only support 21 dim</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIReadVOACalibration")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APIReadVOACalibration(byte instance, ushort index, double[] VOACalib);

        /// <summary>
        /// Write TAP Calibration
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all.if =0. read or write VOA Calibration;=1,read or write temperature board Calibration; =2,read or write switch board system Calibration; =3,read or write switch board 1#(U015) Calibration; =4,read or write switch board 2#(U026) Calibration; =5,read or write switch board 3#(U004) Calibration;=6,read or write switch board. 4#(U001) Calibration</param>
        /// <param name="index">expansion for other function</param>
        /// <param name="TAPCalib">the TAP Calibration value</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIWriteTAPCalibration")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APIWriteTAPCalibration(byte instance, ushort index, double TAPCalib);

        /// <summary>
        /// Read TAP Calibration
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all.if =0. read or write VOA Calibration;=1,read or write temperature board Calibration; =2,read or write switch board system Calibration; =3,read or write switch board 1#(U015) Calibration; =4,read or write switch board 2#(U026) Calibration; =5,read or write switch board 3#(U004) Calibration;=6,read or write switch board. 4#(U001) Calibration</param>
        /// <param name="index">expansion for other function</param>
        /// <param name="TAPCalib">the TAP Calibration value</param>
        /// <returns>true succeed ,false failure</returns>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIReadTAPCalibration")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APIReadTAPCalibration(byte instance, ushort index, ref double TAPCalib);

        /// <summary>
        /// Screen and LED Control
        /// </summary>
        /// <param name="instance">the optical box connect num,1~254 dedicated,if 255 Connect all</param>
        /// <param name="index">if =0,control screen. if =1,control LED leaving eye</param>
        /// <param name="enable">=true,Light screen backlight or LED leaving eye.false,turn off　the screen　backlight　or　LED leaving eye</param>
        [DllImportAttribute(@"lib\x86\OpticalBox_API.dll", EntryPoint = prefix + "APIScreenControl")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool APIScreenControl(byte instance, ushort index, bool enable);
        #endregion

        /// <summary>
        /// initialize class
        /// </summary>
        /// <param name="instance">instance</param>
        public Wrapper86(ushort instance)
        {
            // The constructor takes a ushort but keeps only a byte, because every native call in
            // this class takes the box number as a byte. Outside a checked context the cast keeps
            // just the low 8 bits and throws nothing: 300 becomes 44, 256 becomes 0, and 255 stays
            // 255, the value the native calls treat as every connected box. Callers should check
            // that the value is within 1 to 255 before building the wrapper, since an out-of-range
            // number quietly turns into a different box or into 0. If the project is built with
            // checked arithmetic, the same cast throws OverflowException for anything above 255.
            // The extern methods are static and take the box number as their own argument, so the
            // value kept here does not reach them on its own. This class binds the x86 library, so
            // it only loads in a 32-bit process; Wrapper64 has the same entry points for a 64-bit
            // process, and the two should be changed together.
            this.classInstance = (byte)instance;
        }
    }
}
