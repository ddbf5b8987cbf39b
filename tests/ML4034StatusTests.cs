/*
 * Checks how ML4034Status reads a type code, for codes 0 to 5 and for the unknown code 9. Each
 * code must give its part name and three temperatures. Every per-channel array must have one entry
 * for each channel, and each VOA polynomial must have four coefficients.
 */
using TORLATIX.app_code;
using Xunit;

namespace OpticalBox.Tests
{
    public class ML4034StatusTests
    {
        [Fact]
        public void TypeCodeSetsPartTypeChannelsAndPanelType()
        {
            // The three arrays are matched by index k. Code 9 expects an empty name and one
            // channel.
            string[] partTypes = { "LR", "SR", "CWDM4", "LR4", "SR4", "PSM4", "" };
            int[] channels = { 1, 1, 4, 4, 4, 4, 1 };
            int[] codes = { 0, 1, 2, 3, 4, 5, 9 };
            for (int k = 0; k < codes.Length; k++)
            {
                SharedVariables.ML4034Status status = new SharedVariables.ML4034Status(codes[k]);

                Assert.Equal((ushort)codes[k], status.Type);
                Assert.Equal(partTypes[k], status.PartType);
                Assert.Equal(3, status.Temperature.Length);
                Assert.Equal(channels[k], status.Power.Length);
                Assert.Equal(channels[k], status.AttenuationBits.Length);
                Assert.Equal(channels[k], status.Attenuation.Length);
                Assert.Equal(channels[k], status.Switch2x2Status.Length);
                Assert.Equal(channels[k], status.TAPCalibFactor.Length);
                Assert.Equal(channels[k], status.VOACalibPoly.Length);
                Assert.All(status.VOACalibPoly, poly => Assert.Equal(4, poly.Length));
                // The main window picks the panel by casting the type code to ML4034Type.
                if (partTypes[k] != "")
                {
                    // Code 9 is skipped here because it is not a named ML4034Type member, and
                    // ToString would give "9" for it.
                    Assert.Equal(partTypes[k], ((SharedVariables.ML4034Type)codes[k]).ToString());
                }
            }
        }
    }
}
