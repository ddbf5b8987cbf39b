/*
 * Drives Wrapper against the box library that the test build loads. The constructor connects
 * before every test, since xUnit makes a new instance for each one. Each test changes a setting,
 * reads it back through the matching call, and checks that out-of-range channels or values are
 * refused. It also checks that reads fail while the wrapper is disconnected.
 */
using System;
using TORLATIX.app_code;
using Xunit;

namespace OpticalBox.Tests
{
    /// <summary>
    /// Wrapper's calls through the stand-in box. One class, so the tests share the box in turn.
    /// </summary>
    public class WrapperTests
    {
        /// <summary>
        /// The wrapper is taken from a new SharedVariables, the same way the main window gets it.
        /// </summary>
        Wrapper wrapper = new SharedVariables().wrapper;

        public WrapperTests()
        {
            Assert.True(wrapper.Connect("127.0.0.1"));
        }

        [Fact]
        public void ConnectRefusesAnythingButAnIPv4Address()
        {
            // The second Disconnect fails because the wrapper is already disconnected. The next
            // three Connect calls are refused for an empty string, a host name and an octet above
            // 255.
            Assert.True(wrapper.Disconnect());
            Assert.False(wrapper.Disconnect());
            Assert.False(wrapper.Connect(""));
            Assert.False(wrapper.Connect("box.local"));
            Assert.False(wrapper.Connect("10.0.0.256"));
            ushort type = 0;
            // While disconnected, ReadBoardID returns -1 and the bool calls return false.
            Assert.Equal(-1, wrapper.ReadBoardID());
            Assert.False(wrapper.ReadType(ref type));
            Assert.False(wrapper.ScreenControl(true));

            Assert.True(wrapper.Connect("127.0.0.1"));
            Assert.Equal(1, wrapper.ReadBoardID());
            Assert.True(wrapper.ScreenControl(true));
        }

        [Fact]
        public void TypeBoardSNAndRegistersAreWrittenAndReadBack()
        {
            ushort type = 0;
            Assert.True(wrapper.WriteType(4));
            Assert.True(wrapper.ReadType(ref type));
            Assert.Equal(4, type);

            // WriteBoardSN and ReadSerialNumber report success as 0, unlike the bool calls. The
            // serial number reads back the board SN that was just written.
            Assert.Equal(0, wrapper.WriteBoardSN(123456));
            Assert.Equal(123456, wrapper.ReadBoardSN());
            ulong sn = 0;
            int snVersion = 0;
            Assert.Equal(0, wrapper.ReadSerialNumber(ref sn, ref snVersion));
            Assert.Equal(123456UL, sn);
            Assert.True(wrapper.ReadFirmwareRevision() > 0);

            ushort data = 0xBEEF;
            // With 1 as the first argument the register is written, and with 0 it is read into
            // data. Second argument 6 is refused.
            Assert.True(wrapper.AccessBoardRegister(1, 2, 17, ref data));
            data = 0;
            Assert.True(wrapper.AccessBoardRegister(0, 2, 17, ref data));
            Assert.Equal(0xBEEF, data);
            Assert.False(wrapper.AccessBoardRegister(0, 6, 17, ref data));
        }

        [Fact]
        public void ChannelSettingsAreReadBackAndAttenuationLowersPower()
        {
            ushort value = 0, before = 0, after = 0;
            // Attenuation 0 gives the reference power. Setting 300 must bring the power to between
            // 0.49 and 0.51 of that reference.
            Assert.True(wrapper.SetVOAAttenuation(2, 0));
            Assert.True(wrapper.ReadOpticalPower(2, ref before));
            Assert.True(wrapper.SetVOAAttenuation(2, 300));
            Assert.True(wrapper.ReadVOAAttenuation(2, ref value));
            Assert.Equal(300, value);
            Assert.True(wrapper.ReadOpticalPower(2, ref after));
            Assert.InRange(after / (double)before, 0.49, 0.51);
            // 4096 is refused as an attenuation. Channel 4 is refused by every per-channel call
            // here, while channels 0 to 3 are used.
            Assert.False(wrapper.SetVOAAttenuation(2, 4096));
            Assert.False(wrapper.SetVOAAttenuation(4, 0));

            Assert.True(wrapper.SwicthSelect_2x2(3, 1));
            Assert.True(wrapper.ReadSwicthSelect_2x2(3, ref value));
            Assert.Equal(1, value);
            Assert.True(wrapper.SwicthSelect_MEMS_1x4(0, 2));
            Assert.True(wrapper.ReadSwicthSelect_MEMS_1x4(0, ref value));
            Assert.Equal(2, value);
            Assert.True(wrapper.SwicthSelect_LBMM_1x4(1, 3));
            Assert.True(wrapper.ReadSwicthSelect_LBMM_1x4(1, ref value));
            Assert.Equal(3, value);
            Assert.False(wrapper.ReadSwicthSelect_2x2(4, ref value));

            // A bad channel gives NaN for temperature rather than a false result.
            Assert.InRange(wrapper.ReadTemperature(2), -40, 125);
            Assert.True(double.IsNaN(wrapper.ReadTemperature(4)));
        }

        [Fact]
        public void CalibrationIsWrittenAndReadBack()
        {
            // The read fills an array the caller allocates with four slots. The coefficients must
            // come back exactly equal.
            double[] poly = { 1e-9, -2e-6, 0.012, 0.05 };
            double[] read = new double[4];
            Assert.True(wrapper.WriteVOACalibration(1, poly));
            Assert.True(wrapper.ReadVOACalibration(1, read));
            Assert.Equal(poly, read);

            double tap = 0;
            Assert.True(wrapper.WriteTAPCalibration(3, 2.5e-4));
            Assert.True(wrapper.ReadTAPCalibration(3, ref tap));
            Assert.Equal(2.5e-4, tap);
            Assert.False(wrapper.ReadTAPCalibration(4, ref tap));
        }
    }
}
