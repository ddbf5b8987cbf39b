/*
 * Drives the panel for one ML4034 board. It shows channel 0 optical power, the highest of three
 * temperatures, the VOA attenuation, and the positions of a 2x2 switch and a 1x4 MEMS switch, and
 * it lets the user change them. State lives in the SharedVariables instance given to
 * SetSharedVariables: its wrapper carries the device calls and its ML4034_Status holds readings
 * and calibration. When the control becomes visible on a live connection, RefreshAllFromFW loads
 * calibration and then readings, and a one-second timer repeats Monitor and RefreshDisplay until
 * the control is hidden. Stored status changes only when the wrapper call returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using TORLATIX.app_code;

namespace TORLATIX.UserControls
{
    /// <summary>
    /// Interaction logic for MLO4034-CWDM4.xaml
    /// </summary>
    public partial class MLO4034_CWDM4 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Replaced by SetSharedVariables. The constructor's own instance starts disconnected, and
        /// its ML4034_Status arrays are null until the ML4034Status(int) constructor allocates
        /// them; the code here indexes channel 0 of those arrays.
        /// </summary>
        private SharedVariables sharedvariables;

        /// <summary>
        /// Attenuation in dB that the buttons step and the textbox parses, held between 0 and 30.
        /// </summary>
        private float attenuation = 0;
        /// <summary>
        /// True when the 2x2 switch status is 0 and false when it is 1; it tracks
        /// Switch2x2Status[0] after each click and refresh.
        /// </summary>
        private bool _2x2Switch = false;
        private int _4x1Switch = 0;
        /// <summary>
        /// Tracks the lock state last accepted by the device; it is flipped back when ScreenControl
        /// fails.
        /// </summary>
        private bool LockScreen = false;
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so the tick can update controls directly;
        /// visibility changes start and stop it.
        /// </summary>
        public DispatcherTimer dispatcherTimer = new DispatcherTimer();

        public MLO4034_CWDM4()
        {
            InitializeComponent();

            sharedvariables = new SharedVariables();

            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }

        public void SetSharedVariables(SharedVariables shared_variables)
        {
            sharedvariables = shared_variables;
        }

        /// <summary>
        /// Reads channel 0 power and then the temperatures into ML4034_Status, where RefreshDisplay
        /// picks them up.
        /// </summary>
        public void Monitor()
        {
            ReadPower(0, ref sharedvariables.ML4034_Status.Power[0]);
            ReadTemperatures();
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Reads before drawing, so each tick shows that tick's values.
            Monitor();
            RefreshDisplay();
        }
        public void ReadTemperatures()
        {
            // Three sensors, matching the fixed length of Temperature; the display uses only the
            // largest.
            for (int k = 0; k < 3; k++)
                sharedvariables.ML4034_Status.Temperature[k] = sharedvariables.wrapper.ReadTemperature(k);
        }
        public bool ReadAttenuation(int ind, ref double attenuation)
        {
            UInt16 att_bits = 0;
            if (sharedvariables.wrapper.ReadVOAAttenuation((ushort)ind, ref att_bits))
            {
                // Cubic calibration with VOACalibPoly[ind][0] as the cube coefficient and [3] as
                // the constant. For example, 100 bits with {0, 0, 0.01, 0} gives 1.0 dB. On a
                // failed read the ref value is left as it was.
                attenuation = Math.Pow(att_bits, 3) * sharedvariables.ML4034_Status.VOACalibPoly[ind][0] + Math.Pow(att_bits, 2) * sharedvariables.ML4034_Status.VOACalibPoly[ind][1] + att_bits * sharedvariables.ML4034_Status.VOACalibPoly[ind][2] + sharedvariables.ML4034_Status.VOACalibPoly[ind][3];
                return true;
            }
            return false;
        }
        public void RefreshDisplay()
        {
            double pow = 0;
            // In uW mode Power[0] is treated as mW and the offset is added in mW. In dBm mode it
            // is converted with 10·log10, so 0.5 mW gives about -3.01 dBm, and the offset is added
            // in dB.
            if (sharedvariables.PowUnit == SharedVariables.PowerUnit.uW)
            {
                pow = sharedvariables.ML4034_Status.Power[0] + sharedvariables.PowerOffset;
            }
            else
            {
                pow = 10.0 * Math.Log10(sharedvariables.ML4034_Status.Power[0]) + sharedvariables.PowerOffset;
            }

            // Values within ±0.001 skip the unit logic and show in scientific form, such as 0.0005
            // as "5.00e-4", and the previous unit label stays.
            if (pow > 0.001 || pow < -0.001)
            {
                if (sharedvariables.PowUnit == SharedVariables.PowerUnit.uW)
                {
                    // Values under 1 mW are scaled to µW with no decimals. For example, 0.25
                    // becomes "250" with the unit label "uW". In dBm mode the label is "dBm".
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
                tb_Power.Text = pow.ToString("0.00e-0");
            }

            // Highest of the three temperatures with one decimal, so 27.34 shows as "27.3 °C".
            lb_Temperature.Content = (sharedvariables.ML4034_Status.Temperature.Max().ToString("00.0") + " °C");
        }
        public void RefreshAllFromFW()
        {
            // Does nothing when disconnected, and the display keeps its old values.
            if (sharedvariables.ConnectionStatus)
            {
                // Calibration is read before the readings, because ReadPower scales by
                // TAPCalibFactor and ReadAttenuation evaluates VOACalibPoly.
                sharedvariables.wrapper.ReadTAPCalibration(0, ref sharedvariables.ML4034_Status.TAPCalibFactor[0]);
                sharedvariables.wrapper.ReadVOACalibration(0, sharedvariables.ML4034_Status.VOACalibPoly[0]);

                // The same temp variable is reused for both switch reads. It is reset before each
                // read, so a failed read stores 0.
                UInt16 temp = 0;
                ReadTemperatures();
                ReadPower(0, ref sharedvariables.ML4034_Status.Power[0]);
                ReadAttenuation(0, ref sharedvariables.ML4034_Status.Attenuation[0]);
                sharedvariables.wrapper.ReadSwicthSelect_2x2(0, ref temp);
                sharedvariables.ML4034_Status.Switch2x2Status[0] = temp;

                temp = 0;
                sharedvariables.wrapper.ReadSwicthSelect_MEMS_1x4(0, ref temp);
                sharedvariables.ML4034_Status.Switch4x1Status = temp;

                RefreshDisplay();
                // Setting Text raises tb_Attenuation_TextChanged, which sends the value just read
                // back to the device through SetAttenuation.
                tb_Attenuation.Text = sharedvariables.ML4034_Status.Attenuation[0].ToString("0.00");

                // Status 0 shows the Switch_2x2_1 picture and sets _2x2Switch true; any other
                // value shows Switch_2x2_2.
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

                // Positions 0 to 3 pick the matching image. Any other value shows the first image
                // while Switch4x1Status keeps the raw value.
                switch (sharedvariables.ML4034_Status.Switch4x1Status)
                {
                    case 0:
                        img_1x4Switch.Source = new BitmapImage(new Uri("../Images/4x1_Switch1.png", UriKind.Relative));
                        break;
                    case 1:
                        img_1x4Switch.Source = new BitmapImage(new Uri("../Images/4x1_Switch2.png", UriKind.Relative));
                        break;
                    case 2:
                        img_1x4Switch.Source = new BitmapImage(new Uri("../Images/4x1_Switch3.png", UriKind.Relative));
                        break;
                    case 3:
                        img_1x4Switch.Source = new BitmapImage(new Uri("../Images/4x1_Switch4.png", UriKind.Relative));
                        break;
                    default:
                        img_1x4Switch.Source = new BitmapImage(new Uri("../Images/4x1_Switch1.png", UriKind.Relative));
                        break;
                }
            }
        }
        /// <summary>
        /// Steps 1 dB, clamped to 30, and only when connected. Setting the text hands the value to
        /// tb_Attenuation_TextChanged, which sends it.
        /// </summary>
        private void bt_VOABigUp_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation++;
                if (attenuation > 30)
                {
                    attenuation = 30;
                }
                tb_Attenuation.Text = attenuation.ToString();
            }
        }

        /// <summary>
        /// Steps down 1 dB, clamped at 0, with the same hand-off through the textbox.
        /// </summary>
        private void bt_VOABigDown_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation--;
                if (attenuation < 0)
                {
                    attenuation = 0;
                }
                tb_Attenuation.Text = attenuation.ToString();
            }
        }

        /// <summary>
        /// Same as the 1 dB buttons with a 0.1 dB step; 29.95 goes to 30 through the clamp.
        /// </summary>
        private void bt_VOASmallUp_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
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
            // Any exception from parsing or sending is swallowed, and the box keeps whatever text
            // it has.
            try
            {
                // A character other than a digit or '.', or a second '.', is rejected by cutting
                // the last character. Changing Text re-raises this handler, so a pasted "a12" is
                // cut to "a1", then "a", then empty.
                if (Regex.IsMatch(tb_Attenuation.Text, "[^0-9.]") || 
                    !(tb_Attenuation.Text.IndexOf('.') == tb_Attenuation.Text.LastIndexOf('.')))
                {
                    tb_Attenuation.Text = tb_Attenuation.Text.Remove(tb_Attenuation.Text.Length - 1);
                }

                // A failed parse, such as an empty box, sets attenuation to 0, because TryParse
                // writes 0 to its out argument. Values out of range are clamped and written back,
                // so 45 becomes 30, which again re-raises this handler.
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
                attenuation = (float)Math.Round(attenuation, 2);

                if (sharedvariables.ConnectionStatus)
                {
                    // Re-parses the textbox, so the value sent to SetAttenuation is the text shown
                    // in dB. Text that does not parse, such as an empty box, sends nothing.
                    if (float.TryParse(tb_Attenuation.Text, out attenuation))
                        SetAttenuation(0, attenuation);
                }
            }
            catch
            {
            }
        }

        private void bt_2x2Switch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Flips first and maps true to status 0 and false to 1. If the device rejects the
                // change, the flag and Switch2x2Status[0] are both flipped back, so they match the
                // last accepted position.
                _2x2Switch = !_2x2Switch;
                sharedvariables.ML4034_Status.Switch2x2Status[0] = _2x2Switch == true ? 0 : 1;

                if (sharedvariables.wrapper.SwicthSelect_2x2(0, (ushort)sharedvariables.ML4034_Status.Switch2x2Status[0]))
                {
                    if (_2x2Switch == true)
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
                    _2x2Switch = !_2x2Switch;
                    sharedvariables.ML4034_Status.Switch2x2Status[0] = _2x2Switch == true ? 0 : 1;
                }
            }
            catch
            {
            }
        }

        private void bt_1x4SwitchDot1_Click(object sender, RoutedEventArgs e)
        {
            // The image and Switch4x1Status change only after the device accepts position 0; the
            // other dot buttons do the same for positions 1 to 3.
            if (sharedvariables.wrapper.SwicthSelect_MEMS_1x4(0, 0))
            {
                img_1x4Switch.Source = new BitmapImage(new Uri("../Images/4x1_Switch1.png", UriKind.Relative));
                sharedvariables.ML4034_Status.Switch4x1Status = 0;
            }
        }

        private void bt_1x4SwitchDot2_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.wrapper.SwicthSelect_MEMS_1x4(0, 1))
            {
                img_1x4Switch.Source = new BitmapImage(new Uri("../Images/4x1_Switch2.png", UriKind.Relative));
                sharedvariables.ML4034_Status.Switch4x1Status = 1;
            }
        }

        private void bt_1x4SwitchDot3_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.wrapper.SwicthSelect_MEMS_1x4(0, 2))
            {
                img_1x4Switch.Source = new BitmapImage(new Uri("../Images/4x1_Switch3.png", UriKind.Relative));
                sharedvariables.ML4034_Status.Switch4x1Status = 2;
            }
        }

        private void bt_1x4SwitchDot4_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.wrapper.SwicthSelect_MEMS_1x4(0, 3))
            {
                img_1x4Switch.Source = new BitmapImage(new Uri("../Images/4x1_Switch4.png", UriKind.Relative));
                sharedvariables.ML4034_Status.Switch4x1Status = 3;
            }
        }
        public bool SetAttenuation(int ind, float att)
        {
            // Inverts the channel's cubic calibration to get the bit count for att dB.
            // ML4034_Status is updated only when the device accepts it, so a failed write keeps
            // the last good dB and bits.
            int answer = GetXFromY(sharedvariables.ML4034_Status.VOACalibPoly[ind][0],
                sharedvariables.ML4034_Status.VOACalibPoly[ind][1],
                sharedvariables.ML4034_Status.VOACalibPoly[ind][2],
                sharedvariables.ML4034_Status.VOACalibPoly[ind][3],
                att);

            if (sharedvariables.wrapper.SetVOAAttenuation((ushort)ind, (ushort)answer))
            {
                sharedvariables.ML4034_Status.Attenuation[ind] = att;
                sharedvariables.ML4034_Status.AttenuationBits[ind] = (Int16)answer;
                return true;
            }
            return false;
        }
        public bool ReadPower(int ind, ref double Pow)
        {
            ushort power = 0;
            if (sharedvariables.wrapper.ReadOpticalPower((ushort)ind, ref power))
            {
                // Raw count times the channel's TAPCalibFactor, so 500 × 0.002 = 1.0, stored
                // directly in Power[ind]; RefreshDisplay treats it as mW.
                sharedvariables.ML4034_Status.Power[ind] = power * sharedvariables.ML4034_Status.TAPCalibFactor[ind];

                return true;
            }
            return false;
        }
        public int GetXFromY(double a, double b, double c, double d, double y)
        {
            // Halving search: the first step is 2048, and after 12 steps the increment reaches 0,
            // so for y ≥ 0 x stays within 1 to 4095. The loop stops within 0.01 of y or after 20
            // passes. It steps down when the cubic overshoots, which assumes the cubic rises with
            // x.
            int x = 0, iterations = 0, increment = 4096;
            double tmpy = 0;
            do
            {
                increment = increment / 2;
                if (tmpy > y)
                {
                    x = x - increment;
                }
                else
                {
                    x = x + increment;
                }
                // With {0, 0, 0.01, 0} and y = 10, x goes 2048, 1024, 512, 768, 896, 960, 992,
                // 1008, 1000, where the cubic equals 10 and the loop ends.
                tmpy = a * Math.Pow(x, 3) + b * Math.Pow(x, 2) + c * x + d;
                iterations++;
            } while (Math.Abs(tmpy - y) >= 0.01 && iterations < 20);

            return x;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing the control reloads everything and starts polling only on a live connection.
            // Hiding always stops the timer, so polling never runs while hidden.
            if (this.IsVisible == true)
            {
                if (sharedvariables.ConnectionStatus)
                {
                    RefreshAllFromFW();
                    dispatcherTimer.Start();
                }
            }
            else
            {
                dispatcherTimer.Stop();
            }
        }

        private void bt_LockScreen_Click(object sender, RoutedEventArgs e)
        {
            // Flips the flag before the call and back again if ScreenControl returns false, so the
            // button picture follows the state the device accepted.
            LockScreen = !LockScreen;

            if (sharedvariables.wrapper.ScreenControl(LockScreen))
            {
                if (LockScreen == true)
                {
                    bt_LockScreen.Content = FindResource("Locked_Screen");
                }
                else
                {
                    bt_LockScreen.Content = FindResource("Unlocked_Screen");
                }
            }
            else
            {
                LockScreen = !LockScreen;
            }
        }
    }
}
