/*
 * WPF control for a single-channel optical unit: it shows optical power and temperature, sets
 * attenuation between 0 and 30 dB, and toggles a 2x2 switch. All hardware access goes through
 * sharedvariables.wrapper, and readings are cached in sharedvariables.ML4034_Status. When the
 * control becomes visible while connected, RefreshAllFromFW loads calibration and current state,
 * then a one-second timer polls power and temperature and redraws. Attenuation edits are filtered
 * and clamped, converted to a device code by inverting the calibration cubic, and sent. The
 * constructor makes its own SharedVariables, and SetSharedVariables swaps in the caller's
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using TORLATIX.app_code;

namespace TORLATIX.UserControls
{
    /// <summary>
    /// Interaction logic for MLO4034-LR.xaml
    /// </summary>
    public partial class MLO4034_LR : UserControl
    {
        /// <summary>
        /// State shared with the rest of the program: connection flag, display settings, wrapper
        /// and the cached device status.
        /// </summary>
        SharedVariables sharedvariables;

        /// <summary>
        /// Attenuation in dB that the VOA buttons step and the text box edits. The handlers clamp
        /// it to 0..30.
        /// </summary>
        float attenuation = 0;
        /// <summary>
        /// True means the 2x2 status is 0 and the button shows the Switch_2x2_1 resource. False
        /// means status 1 and Switch_2x2_2.
        /// </summary>
        bool _2x2Switch = false;
        int _4x1Switch = 0;

        /// <summary>
        /// Stays stopped until UserControl_IsVisibleChanged starts it, and is stopped again when
        /// the control is hidden.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

        public MLO4034_LR()
        {
            InitializeComponent();
            sharedvariables = new SharedVariables();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }

        public void SetSharedVariables(SharedVariables shared_variables)
        {
            // Every later read and write goes to this instance, so it must be set before the
            // control is shown while connected.
            sharedvariables = shared_variables;
        }

        public void Monitor()
        {
            // Both reads update the cache in place. A failed power read leaves the previous cached
            // value in place.
            ReadPower(0, ref sharedvariables.ML4034_Status.Power[0]);
            ReadTemperatures();
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Polls before redrawing so the display shows the values just read.
            Monitor();
            RefreshDisplay();
        }

        public void ReadTemperatures()
        {
            // Reads three sensors, 0 to 2. RefreshDisplay shows only the highest of them.
            for (int i = 0; i < 3; i++)
            {
                sharedvariables.ML4034_Status.Temperature[i] = sharedvariables.wrapper.ReadTemperature(i);
            }
        }

        /// <summary>
        /// Converts the raw VOA code to dB using the cubic whose coefficients run from highest
        /// order [0] to constant [3]. For example, with coefficients {0, 0, 0.01, 0}, code 1500
        /// gives 15 dB. On a failed read it returns false and leaves attenuation unchanged.
        /// </summary>
        public bool ReadAttenuation(int ind, ref double attenuation)
        {
            ushort attenuation_bit = 0;
            if (sharedvariables.wrapper.ReadVOAAttenuation((ushort)ind, ref attenuation_bit))
            {
                attenuation = Math.Pow(attenuation_bit, 3) * sharedvariables.ML4034_Status.VOACalibPoly[ind][0] +
                                      Math.Pow(attenuation_bit, 2) * sharedvariables.ML4034_Status.VOACalibPoly[ind][1] +
                                      attenuation_bit * sharedvariables.ML4034_Status.VOACalibPoly[ind][2] +
                                      sharedvariables.ML4034_Status.VOACalibPoly[ind][3];
                return true;
            }
            else
                return false;
        }

        public void RefreshDisplay()
        {
            double pow = 0;

            // Power is cached in mW. The uW unit setting keeps it linear, while the other unit
            // converts it to dBm; for example, 0.25 mW gives 10·log10(0.25) ≈ -6.02 dBm.
            // PowerOffset is added in whichever unit is chosen.
            if (sharedvariables.PowUnit == SharedVariables.PowerUnit.uW)
            {
                pow = sharedvariables.ML4034_Status.Power[0] + sharedvariables.PowerOffset;
            }
            else
            {
                pow = 10 * Math.Log10(sharedvariables.ML4034_Status.Power[0]) + sharedvariables.PowerOffset;
            }

            // Values within ±0.001 of zero skip the unit logic. They are shown in exponent form,
            // and the unit label keeps its previous text.
            if (pow > 0.001 || pow < -0.001)
            {
                if (sharedvariables.PowUnit == SharedVariables.PowerUnit.uW)
                {
                    // Linear values below 1 mW are shown in uW with no decimals, so 0.25 becomes
                    // "250". Larger values stay in mW with two decimals.
                    if (pow < 1 && pow > -1)
                    {
                        lb_PowerUnit.Content = "uW";
                        tb_Power.Text = (pow * 1000).ToString("0");
                    }
                    else
                    {
                        lb_PowerUnit.Content = "mW";
                        tb_Power.Text = pow.ToString("0.00");
                    }
                }
                else
                {
                    lb_PowerUnit.Content = "dBm";
                    tb_Power.Text = pow.ToString("0.00");
                }

            }
            else
            {
                // For example, 0.0005 is shown as "5.00e-4".
                tb_Power.Text = pow.ToString("0.00e-0");
            }

            // Shows the hottest of the three sensors with one decimal, so 25.34 becomes "25.3 °C".
            lb_Temperature.Content = sharedvariables.ML4034_Status.Temperature.Max().ToString("00.0") + " °C";
        }

        public void RefreshAllFromFW()
        {
            if (sharedvariables.ConnectionStatus)
            {
                ushort val = 0;
                // Calibration is read first because ReadPower uses TAPCalibFactor and
                // ReadAttenuation uses VOACalibPoly.
                sharedvariables.wrapper.ReadTAPCalibration(0, ref sharedvariables.ML4034_Status.TAPCalibFactor[0]);
                sharedvariables.wrapper.ReadVOACalibration(0, sharedvariables.ML4034_Status.VOACalibPoly[0]);

                ReadTemperatures();
                ReadPower(0, ref sharedvariables.ML4034_Status.Power[0]);
                ReadAttenuation(0, ref sharedvariables.ML4034_Status.Attenuation[0]);
                // val is reused for both switch reads, and each value is copied out before the
                // next read. It is reset before each read, so a failed read stores 0.
                sharedvariables.wrapper.ReadSwicthSelect_2x2(0, ref val);
                sharedvariables.ML4034_Status.Switch2x2Status[0] = val;
                val = 0;
                sharedvariables.wrapper.ReadSwicthSelect_MEMS_1x4(0, ref val);
                // The 4x1 status is only cached here. No control on this panel is updated from it.
                sharedvariables.ML4034_Status.Switch4x1Status = val;
                RefreshDisplay();

                tb_Attenuation.Text = sharedvariables.ML4034_Status.Attenuation[0].ToString("0.00");
                // 2X2 switch
                if (sharedvariables.ML4034_Status.Switch2x2Status[0] == 0)
                {
                    _2x2Switch = true;
                    bt_2x2Switch.Content = FindResource("Switch_2x2_1");
                }
                else
                {
                    _2x2Switch = false;
                    bt_2x2Switch.Content = FindResource("Switch_2x2_2");
                }
            }
        }

        #region VOA

        private void bt_VOABigUp_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                // Whole-dB step, clamped at 30. Only the field and the text change here, and the
                // text handler does the sending.
                attenuation++;
                if (attenuation > 30)
                {
                    attenuation = 30;
                }
                tb_Attenuation.Text = attenuation.ToString();
            }
        }

        private void bt_VOABigDown_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                // Whole-dB step down, clamped at 0.
                attenuation--;
                if (attenuation < 0)
                {
                    attenuation = 0;
                }
                tb_Attenuation.Text = attenuation.ToString();
            }
        }

        private void bt_VOASmallUp_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                // 0.1 dB fine step, with the same clamp as the whole-dB step.
                attenuation += 0.1f;
                if (attenuation > 30)
                {
                    attenuation = 30;
                }
                tb_Attenuation.Text = attenuation.ToString();
            }
        }

        private void bt_VOASmallDown_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation -= 0.1f;
                if (attenuation < 0)
                {
                    attenuation = 0;
                }
                tb_Attenuation.Text = attenuation.ToString();
            }
        }

        private void tb_Attenuation_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Assumes the bad character was typed last and removes it, so "12a" becomes "12"
                // and "1.2." becomes "1.2". Setting Text raises this handler again for the trimmed
                // text.
                if (Regex.IsMatch(tb_Attenuation.Text, "[^0-9.]") || tb_Attenuation.Text.IndexOf('.') != tb_Attenuation.Text.LastIndexOf('.'))
                {
                    tb_Attenuation.Text = tb_Attenuation.Text.Remove(tb_Attenuation.Text.Length - 1);
                }
                // Out-of-range values are clamped, and the box is rewritten; for example, "45"
                // becomes 30 and the text becomes "30". If the text does not parse, TryParse sets
                // the field to 0.
                if (float.TryParse(tb_Attenuation.Text, out attenuation))
                {
                    if (attenuation > 30)
                    {
                        attenuation = 30;
                        tb_Attenuation.Text = attenuation.ToString();
                    }
                    else if (attenuation < 0)
                    {
                        attenuation = 0;
                        tb_Attenuation.Text = attenuation.ToString();
                    }
                }
                // Rounds the field to two places. When connected, the parse below then replaces it
                // with the value in the text.
                attenuation = (float)Math.Round(attenuation, 2);
                if (sharedvariables.ConnectionStatus)
                {
                    // Parses the text again, so the value sent to the hardware is the one shown in
                    // the box. Text that does not parse, such as an empty box, sends nothing.
                    if (float.TryParse(tb_Attenuation.Text, out attenuation))
                        SetAttenuation(0, attenuation);
                }
            }
            catch { }
        }
        #endregion

        #region 2x2Switch
        private void bt_2x2Switch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is flipped and mapped to a status before sending, so the wrapper
                // receives the new position.
                _2x2Switch = !_2x2Switch;
                sharedvariables.ML4034_Status.Switch2x2Status[0] = (_2x2Switch == true) ? 0 : 1;
                if (sharedvariables.wrapper.SwicthSelect_2x2(0, (ushort)sharedvariables.ML4034_Status.Switch2x2Status[0]))
                {
                    if (_2x2Switch)
                    {
                        bt_2x2Switch.Content = FindResource("Switch_2x2_1");
                    }
                    else
                    {
                        bt_2x2Switch.Content = FindResource("Switch_2x2_2");
                    }
                }
                else
                {
                    // When the device rejects the change, the flag and the cached status are
                    // restored. The button image is left as it was.
                    _2x2Switch = !_2x2Switch;
                    sharedvariables.ML4034_Status.Switch2x2Status[0] = (_2x2Switch == true) ? 0 : 1;
                }
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Turns dB into a device code with GetXFromY, then casts it to ushort for the wrapper.
        /// Only after the device accepts it are the dB value and the code cached; a failure leaves
        /// the cache unchanged.
        /// </summary>
        public bool SetAttenuation(int ind, float att)
        {
            int att_val = GetXFromY(sharedvariables.ML4034_Status.VOACalibPoly[ind][0], sharedvariables.ML4034_Status.VOACalibPoly[ind][1],
                                    sharedvariables.ML4034_Status.VOACalibPoly[ind][2], sharedvariables.ML4034_Status.VOACalibPoly[ind][3], att);
            if (sharedvariables.wrapper.SetVOAAttenuation((ushort)ind, (ushort)att_val))
            {
                sharedvariables.ML4034_Status.Attenuation[ind] = att;
                sharedvariables.ML4034_Status.AttenuationBits[ind] = (short)att_val;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Scales the raw reading by TAPCalibFactor and caches it in Power[ind]. For example, 1200
        /// × 0.0005 = 0.6 mW, which is displayed as 600 uW.
        /// </summary>
        public bool ReadPower(int ind, ref double Pow)
        {
            ushort power_val = 0;
            if (sharedvariables.wrapper.ReadOpticalPower((ushort)ind, ref power_val))
            {
                sharedvariables.ML4034_Status.Power[ind] = power_val * sharedvariables.ML4034_Status.TAPCalibFactor[ind];
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Binary search for the 12-bit VOA code whose calibration cubic gives attenuation y. The
        /// step starts at 2048 and halves each pass (2048, 1024, …, 1), so the codes stay in
        /// 0..4095. This assumes the cubic rises with the code. After 12 passes the step is 0 and
        /// x no longer changes, so the 20-pass limit ends the loop when 0.01 dB is never
        /// reached.
        /// </summary>
        public int GetXFromY(double a, double b, double c, double d, double y)
        {
            int x = 0;
            int iteration = 0;
            // Starts at 4096 because the step is halved before its first use.
            int stepSize = 4096;
            double yCheck = 0;

            // Worked case with a = b = d = 0, c = 0.01 and y = 15: the codes tried are 2048
            // (20.48), 1024, 1536, 1280, 1408, 1472, 1504, 1488, 1496 and then 1500, which gives
            // exactly 15.00 and stops the loop, so 1500 is returned.
            do
            {
                stepSize /= 2;
                // yCheck is the attenuation of the previous guess. It is 0 on the first pass, so
                // any y >= 0 starts at code 2048.
                if (yCheck > y)
                {
                    x -= stepSize;
                }
                else
                {
                    x += stepSize;
                }
                yCheck = a * Math.Pow(x, 3) + b * Math.Pow(x, 2) + c * x + d;
                iteration++;
            } while (Math.Abs(yCheck - y) >= 0.01 && iteration < 20) ;
            // Returns the last code tried, whether the loop stopped on the 0.01 dB tolerance or on
            // the pass limit.
            return x;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible == true)
            {
                // When the control is shown while disconnected, it loads nothing and the timer
                // stays stopped until the next visibility change.
                if (sharedvariables.ConnectionStatus)
                {
                    RefreshAllFromFW();
                    dispatcherTimer.Start();
                }
            }
            else
            {
                // Hiding the control stops polling, so the hardware is not read while the panel is
                // off screen.
                dispatcherTimer.Stop();
            }
        }
    }
}
