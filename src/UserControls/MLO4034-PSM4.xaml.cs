/*
 * Drives a panel for a four-channel optical module: four power readings with variable attenuators,
 * four two-state switches and one four-position switch, all reached through
 * sharedvariables.wrapper and mirrored in sharedvariables.ML4034_Status. When the control becomes
 * visible while connected, RefreshAllFromFW reads calibration first, then power, attenuation and
 * switch states, and fills every box and image. A five-second DispatcherTimer then repeats Monitor
 * and RefreshDisplay until the control is hidden. Typed or stepped attenuation passes through the
 * TextChanged handlers, which convert it to raw bits by inverting each channel's cubic
 * calibration. Switch clicks change the stored status and the picture only when the device call
 * reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace TORLATIX.UserControls
{
    /// <summary>
    /// Interaction logic for MLO4034_PSM4.xaml
    /// </summary>
    public partial class MLO4034_PSM4 : UserControl
    {
        /// <summary>
        /// Attenuation per channel as last typed or stepped, kept apart from
        /// ML4034_Status.Attenuation. The up/down buttons step it and the TextChanged handlers
        /// parse into it.
        /// </summary>
        float[] attenuation = new float[4];
        /// <summary>
        /// Flag per 2x2 switch: true pairs with status 0 and the Switch_2x2_1_n resource, false
        /// with status 1 and the Switch_2x2_2_n resource.
        /// </summary>
        bool[] _2x2Switch = new bool[4];

        /// <summary>
        /// Holds the connection flag, the device wrapper, the display unit and offset, and the
        /// ML4034_Status arrays that this control reads and writes.
        /// </summary>
        TORLATIX.app_code.SharedVariables sharedvariables;

        /// <summary>
        /// A DispatcherTimer raises Tick on the UI dispatcher thread, so the handler can set
        /// control contents directly. It is started and stopped only from
        /// UserControl_IsVisibleChanged.
        /// </summary>
        public DispatcherTimer dispatcherTimer = new DispatcherTimer();

        public MLO4034_PSM4()
        {
            InitializeComponent();
            // This instance stays private until SetSharedVariables swaps in one that other code
            // also holds. The timer is configured here but not started.
            this.sharedvariables = new app_code.SharedVariables();

            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // The arguments are days, hours, minutes, seconds and milliseconds, so the timer ticks
            // every 5 seconds.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 5, 0);
        }
        /// <summary>
        /// Every later call uses the new instance; values already read into the old one are not
        /// carried over.
        /// </summary>
        public void SetSharedVariables(app_code.SharedVariables shared_variables)
        {
            this.sharedvariables = shared_variables;
        }
        /// <summary>
        /// Refreshes only power and temperature. Calibration, attenuation and switch states are
        /// read only in RefreshAllFromFW, and power depends on the TAPCalibFactor loaded there.
        /// </summary>
        public void Monitor()
        {
            for (int i = 0; i < 4; i++)
                ReadPower(i,ref sharedvariables.ML4034_Status.Power[i]);
            ReadTemperatures();
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Reads first so that RefreshDisplay formats the values from this tick.
            Monitor();
            RefreshDisplay();
        }
        /// <summary>
        /// Fills three sensor slots by wrapper index; RefreshDisplay shows only their maximum.
        /// </summary>
        public void ReadTemperatures()
        {
            for (int i = 0; i < 3; i++)
            {
                sharedvariables.ML4034_Status.Temperature[i] = sharedvariables.wrapper.ReadTemperature(i);
            }
        }
        /// <summary>
        /// Turns the raw VOA reading into attenuation with the channel's cubic calibration,
        /// coefficients ordered from the cube term down to the constant. Example: coefficients {0,
        /// 0, 0.01, 0} and 1000 raw bits give 10.0. On a failed read it returns false and leaves
        /// the ref argument as it was. SetAttenuation goes the other way through GetXFromY.
        /// </summary>
        public bool ReadAttenuation(int ind, ref double attenuation)
        {
            ushort attBits = 0;
            if (sharedvariables.wrapper.ReadVOAAttenuation((ushort)ind, ref attBits))
            {
                attenuation = Math.Pow(attBits, 3) * sharedvariables.ML4034_Status.VOACalibPoly[ind][0] +
                                Math.Pow(attBits, 2) * sharedvariables.ML4034_Status.VOACalibPoly[ind][1] +
                                attBits * sharedvariables.ML4034_Status.VOACalibPoly[ind][2] +
                                sharedvariables.ML4034_Status.VOACalibPoly[ind][3];
                return true;
            }
            else
                return false;
        }
        public void RefreshDisplay()
        {
            // In the uW unit mode the value stays linear plus PowerOffset; any other mode uses
            // 10·log10(power) plus PowerOffset. Example: power 2.0 in log mode gives about 3.01
            // before the offset. A zero reading in log mode gives negative infinity, which takes
            // the dBm branch below.
            double[] displayPow = new double[4];
            for (int i = 0; i < 4; i++)
            {
                if (sharedvariables.PowUnit == app_code.SharedVariables.PowerUnit.uW)
                {
                    displayPow[i] = sharedvariables.ML4034_Status.Power[i] + sharedvariables.PowerOffset;
                }
                else
                {
                    displayPow[i] = 10 * Math.Log10(sharedvariables.ML4034_Status.Power[i]) + sharedvariables.PowerOffset;
                }
            }

            // Values within ±0.001 of zero are shown in scientific notation and leave the unit
            // label as it was. For example, 0.0005 shows as 5.00e-4. The same three-way choice
            // repeats for channels 2 to 4.
            if (displayPow[0] > 0.001 || displayPow[0] < -0.001)
            {
                if (sharedvariables.PowUnit == app_code.SharedVariables.PowerUnit.uW)
                {
                    // Below 1 in magnitude, the value is shown in µW by multiplying by 1000.
                    // Example: 0.25 is shown as "250" uW, while 1.5 is shown as "1.50" mW. In dB
                    // mode the unit label is "dBm".
                    if (displayPow[0] < 1 && displayPow[0] > -1)
                    {
                        lb_PowerUnit1.Content = "uW";
                        tb_Power1.Text = (displayPow[0] * 1000).ToString("0");
                    }
                    else
                    {
                        lb_PowerUnit1.Content = "mW";
                        tb_Power1.Text = (displayPow[0]).ToString("0.00");
                    }
                }
                else
                {
                    lb_PowerUnit1.Content = "dBm";
                    tb_Power1.Text = (displayPow[0]).ToString("0.00");
                }
            }
            else
            {
                tb_Power1.Text = displayPow[0].ToString("0.00e-0");
            }

            if (displayPow[1] > 0.001 || displayPow[1] < -0.001)
            {
                if (sharedvariables.PowUnit == app_code.SharedVariables.PowerUnit.uW)
                {
                    if (displayPow[1] < 1 && displayPow[1] > -1)
                    {
                        lb_PowerUnit2.Content = "uW";
                        tb_Power2.Text = (displayPow[1] * 1000).ToString("0");
                    }
                    else
                    {
                        lb_PowerUnit2.Content = "mW";
                        tb_Power2.Text = (displayPow[1]).ToString("0.00");
                    }
                }
                else
                {
                    lb_PowerUnit2.Content = "dBm";
                    tb_Power2.Text = (displayPow[1]).ToString("0.00");
                }
            }
            else
            {
                tb_Power2.Text = displayPow[1].ToString("0.00e-0");
            }

            if (displayPow[2] > 0.001 || displayPow[2] < -0.001)
            {
                if (sharedvariables.PowUnit == app_code.SharedVariables.PowerUnit.uW)
                {
                    if (displayPow[2] < 1 && displayPow[2] > -1)
                    {
                        lb_PowerUnit3.Content = "uW";
                        tb_Power3.Text = (displayPow[2] * 1000).ToString("0");
                    }
                    else
                    {
                        lb_PowerUnit3.Content = "mW";
                        tb_Power3.Text = (displayPow[2]).ToString("0.00");
                    }
                }
                else
                {
                    lb_PowerUnit3.Content = "dBm";
                    tb_Power3.Text = (displayPow[2]).ToString("0.00");
                }
            }
            else
            {
                tb_Power3.Text = displayPow[2].ToString("0.00e-0");
            }

            if (displayPow[3] > 0.001 || displayPow[3] < -0.001)
            {
                if (sharedvariables.PowUnit == app_code.SharedVariables.PowerUnit.uW)
                {
                    if (displayPow[3] < 1 && displayPow[3] > -1)
                    {
                        lb_PowerUnit4.Content = "uW";
                        tb_Power4.Text = (displayPow[3] * 1000).ToString("0");
                    }
                    else
                    {
                        lb_PowerUnit4.Content = "mW";
                        tb_Power4.Text = (displayPow[3]).ToString("0.00");
                    }
                }
                else
                {
                    lb_PowerUnit4.Content = "dBm";
                    tb_Power4.Text = (displayPow[3]).ToString("0.00");
                }
            }
            else
            {
                tb_Power4.Text = displayPow[3].ToString("0.00e-0");
            }
            // Shows the hottest of the three sensors with at least two integer digits, so 7.4
            // becomes "07.4 °C".
            lb_Temperature.Content = sharedvariables.ML4034_Status.Temperature.Max().ToString("00.0") + " °C";
        }
        /// <summary>
        /// Full read of every channel, done only while connected. Each pass reads calibration first
        /// because ReadPower multiplies by TAPCalibFactor and ReadAttenuation evaluates
        /// VOACalibPoly for the same index.
        /// </summary>
        public void RefreshAllFromFW()
        {
            if (sharedvariables.ConnectionStatus)
            {

                for (ushort i = 0; i < 4; i++)
                {
                    sharedvariables.wrapper.ReadTAPCalibration(i, ref sharedvariables.ML4034_Status.TAPCalibFactor[i]);
                    sharedvariables.wrapper.ReadVOACalibration(i, sharedvariables.ML4034_Status.VOACalibPoly[i]);

                    // t carries each switch reading out of the wrapper and is reset to 0 before
                    // the second read.
                    ushort t = 0;
                    ReadTemperatures();
                    ReadPower(i, ref sharedvariables.ML4034_Status.Power[i]);
                    ReadAttenuation(i, ref sharedvariables.ML4034_Status.Attenuation[i]);

                    sharedvariables.wrapper.ReadSwicthSelect_2x2(i, ref t);
                    sharedvariables.ML4034_Status.Switch2x2Status[i] = t;
                    t = 0;
                    // The 1x4 switch is a single device at index 0, so every pass of the loop
                    // reads the same value.
                    sharedvariables.wrapper.ReadSwicthSelect_MEMS_1x4(0, ref t);
                    sharedvariables.ML4034_Status.Switch4x1Status = t;


                }
                // The attenuation texts are set after the loop. Assigning them raises the
                // TextChanged handlers, which parse each value into the attenuation array and,
                // while connected, write it back through SetAttenuation.
                RefreshDisplay();
                tb_Attenuation1.Text = sharedvariables.ML4034_Status.Attenuation[0].ToString("0.00");
                tb_Attenuation2.Text = sharedvariables.ML4034_Status.Attenuation[1].ToString("0.00");
                tb_Attenuation3.Text = sharedvariables.ML4034_Status.Attenuation[2].ToString("0.00");
                tb_Attenuation4.Text = sharedvariables.ML4034_Status.Attenuation[3].ToString("0.00");
                // Status 0 maps to flag true and the _1_ resource; any other value maps to false
                // and _2_. This matches the click handlers, so the next click flips from the
                // device's current state.
                if (sharedvariables.ML4034_Status.Switch2x2Status[0] == 0)
                {
                    _2x2Switch[0] = true;
                    bt_2x2Switch1.Content = FindResource("Switch_2x2_1_1");
                }
                else
                {
                    _2x2Switch[0] = false;
                    bt_2x2Switch1.Content = FindResource("Switch_2x2_2_1");
                }
                if (sharedvariables.ML4034_Status.Switch2x2Status[1] == 0)
                {
                    _2x2Switch[1] = true;
                    bt_2x2Switch2.Content = FindResource("Switch_2x2_1_2");
                }
                else
                {
                    _2x2Switch[1] = false;
                    bt_2x2Switch2.Content = FindResource("Switch_2x2_2_2");
                }
                if (sharedvariables.ML4034_Status.Switch2x2Status[2] == 0)
                {
                    _2x2Switch[2] = true;
                    bt_2x2Switch3.Content = FindResource("Switch_2x2_1_3");
                }
                else
                {
                    _2x2Switch[2] = false;
                    bt_2x2Switch3.Content = FindResource("Switch_2x2_2_3");
                }
                if (sharedvariables.ML4034_Status.Switch2x2Status[3] == 0)
                {
                    _2x2Switch[3] = true;
                    bt_2x2Switch4.Content = FindResource("Switch_2x2_1_4");
                }
                else
                {
                    _2x2Switch[3] = false;
                    bt_2x2Switch4.Content = FindResource("Switch_2x2_2_4");
                }

                // Positions 0 to 3 select the matching image; any other value shows the position-1
                // image.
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
        /// Steps the pending value up by 1 and caps it at 29; for example, 28.5 becomes 29.5 and is
        /// capped at 29. Setting the text raises tb_Attenuation1_TextChanged, which does the device
        /// write; nothing is sent from here.
        /// </summary>
        private void bt_VOABigUp1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[0]++;
                if (attenuation[0] > 29)
                {
                    attenuation[0] = 29;
                }
                tb_Attenuation1.Text = attenuation[0].ToString();
            }
        }
        /// <summary>
        /// Steps down by 1 and floors at 0, so 0.4 becomes 0. The write again happens through the
        /// TextChanged handler.
        /// </summary>
        private void bt_VOABigDown1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[0]--;
                if(attenuation[0] < 0)
                {
                    attenuation[0] = 0;
                }
                tb_Attenuation1.Text = attenuation[0].ToString();
            }
        }

        /// <summary>
        /// Channel 2 step-up; the value reaches the device only through
        /// tb_Attenuation2_TextChanged.
        /// </summary>
        private void bt_VOABigUp2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[1]++;
                if (attenuation[1] > 29)
                {
                    attenuation[1] = 29;
                }
                tb_Attenuation2.Text = attenuation[1].ToString();
            }
        }
        /// <summary>
        /// Channel 2 step-down, floored at 0.
        /// </summary>
        private void bt_VOABigDown2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[1]--;
                if (attenuation[1] < 0)
                {
                    attenuation[1] = 0;
                }
                tb_Attenuation2.Text = attenuation[1].ToString();
            }
        }

        private void bt_VOABigUp3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[2]++;
                if (attenuation[2] > 29)
                {
                    attenuation[2] = 29;
                }
                tb_Attenuation3.Text = attenuation[2].ToString();
            }
        }
        private void bt_VOABigDown3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[2]--;
                if (attenuation[2] < 0)
                {
                    attenuation[2] = 0;
                }
                tb_Attenuation3.Text = attenuation[2].ToString();
            }
        }

        private void bt_VOABigUp4_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[3]++;
                if (attenuation[3] > 29)
                {
                    attenuation[3] = 29;
                }
                tb_Attenuation4.Text = attenuation[3].ToString();
            }
        }
        /// <summary>
        /// Channel 4 step-down. Like the others, it only sets the text and lets the TextChanged
        /// handler send the value.
        /// </summary>
        private void bt_VOABigDown4_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[3]--;
                if (attenuation[3] < 0)
                {
                    attenuation[3] = 0;
                }
                tb_Attenuation4.Text = attenuation[3].ToString();
            }
        }
        /// <summary>
        /// Filters, clamps and sends channel 1's attenuation on each edit. If the text holds
        /// anything other than digits and dots, or a second dot, its last character is removed, so
        /// "12a" becomes "12". Each assignment to Text inside this handler raises it again, so a
        /// nested call processes the corrected text before this call continues.
        /// </summary>
        private void tb_Attenuation1_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(tb_Attenuation1.Text, "[^0-9.]") ||
                    tb_Attenuation1.Text.IndexOf('.') != tb_Attenuation1.Text.LastIndexOf('.'))
                {
                    tb_Attenuation1.Text = tb_Attenuation1.Text.Remove(tb_Attenuation1.Text.Length - 1);
                }

                // An upper overrun is clamped and written back into the box, so "35" becomes "29".
                // Text that does not parse leaves attenuation[0] at 0, because TryParse sets its
                // out argument to its default on failure.
                if (float.TryParse(tb_Attenuation1.Text, out attenuation[0]))
                {
                    if (attenuation[0] > 29)
                    {
                        attenuation[0] = 29;
                        tb_Attenuation1.Text = attenuation[0].ToString();
                    }
                    else if (attenuation[0] < 0)
                    {
                        attenuation[0] = 0;
                        tb_Attenuation1.Text = attenuation[0].ToString();
                    }
                }

                attenuation[0] = (float)Math.Round(attenuation[0], 2);

                if (sharedvariables.ConnectionStatus)
                {
                    // Re-parses the box text, which replaces the value from the line above. So
                    // SetAttenuation receives the clamped number in the units typed. Text that does
                    // not parse, such as an empty box, sends nothing. The empty catch drops any
                    // failure, including a device write error.
                    if (float.TryParse(tb_Attenuation1.Text, out attenuation[0]))
                        SetAttenuation(0, attenuation[0]);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Filters channel 2's text and sends its value the way the channel 1 handler does. The 29
        /// cap rewrites the box.
        /// </summary>
        private void tb_Attenuation2_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(tb_Attenuation2.Text, "[^0-9.]") ||
                    tb_Attenuation2.Text.IndexOf('.') != tb_Attenuation2.Text.LastIndexOf('.'))
                {
                    tb_Attenuation2.Text = tb_Attenuation2.Text.Remove(tb_Attenuation2.Text.Length - 1);
                }

                if (float.TryParse(tb_Attenuation2.Text, out attenuation[1]))
                {
                    if (attenuation[1] > 29)
                    {
                        attenuation[1] = 29;
                        tb_Attenuation2.Text = attenuation[1].ToString();
                    }
                    else if (attenuation[0] < 0)
                    {
                        attenuation[1] = 0;
                        tb_Attenuation2.Text = attenuation[1].ToString();
                    }
                }

                attenuation[1] = (float)Math.Round(attenuation[1], 2);

                // Channel 2 is sent from the re-parsed box text, as for channel 1.
                if (sharedvariables.ConnectionStatus)
                {
                    if (float.TryParse(tb_Attenuation2.Text, out attenuation[1]))
                        SetAttenuation(1, attenuation[1]);
                }
            }
            catch
            {
            }
        }
        private void tb_Attenuation3_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(tb_Attenuation3.Text, "[^0-9.]") ||
                    tb_Attenuation3.Text.IndexOf('.') != tb_Attenuation3.Text.LastIndexOf('.'))
                {
                    tb_Attenuation3.Text = tb_Attenuation3.Text.Remove(tb_Attenuation3.Text.Length - 1);
                }

                if (float.TryParse(tb_Attenuation3.Text, out attenuation[2]))
                {
                    if (attenuation[2] > 29)
                    {
                        attenuation[2] = 29;
                        tb_Attenuation3.Text = attenuation[2].ToString();
                    }
                    else if (attenuation[2] < 0)
                    {
                        attenuation[2] = 0;
                        tb_Attenuation3.Text = attenuation[2].ToString();
                    }
                }

                attenuation[2] = (float)Math.Round(attenuation[2], 2);

                if (sharedvariables.ConnectionStatus)
                {
                    if (float.TryParse(tb_Attenuation3.Text, out attenuation[2]))
                        SetAttenuation(2, attenuation[2]);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Channel 4 version of the filter and send. The 29 cap rewrites the box, and the value
        /// sent is the re-parsed text.
        /// </summary>
        private void tb_Attenuation4_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(tb_Attenuation4.Text, "[^0-9.]") ||
                    tb_Attenuation4.Text.IndexOf('.') != tb_Attenuation4.Text.LastIndexOf('.'))
                {
                    tb_Attenuation4.Text = tb_Attenuation4.Text.Remove(tb_Attenuation4.Text.Length - 1);
                }

                if (float.TryParse(tb_Attenuation4.Text, out attenuation[3]))
                {
                    if (attenuation[3] > 29)
                    {
                        attenuation[3] = 29;
                        tb_Attenuation4.Text = attenuation[3].ToString();
                    }
                    else if (attenuation[0] < 0)
                    {
                        attenuation[3] = 0;
                        tb_Attenuation4.Text = attenuation[3].ToString();
                    }
                }

                attenuation[3] = (float)Math.Round(attenuation[3], 2);

                if (sharedvariables.ConnectionStatus)
                {
                    if (float.TryParse(tb_Attenuation4.Text, out attenuation[3]))
                        SetAttenuation(3, attenuation[3]);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Flips the flag, derives the status (true gives 0, false gives 1) and sends it; only a
        /// reported success changes the button image. Example: flag true with status 0 becomes
        /// false, status 1 is sent, and Switch_2x2_2_1 is shown.
        /// </summary>
        private void bt_2x2Switch1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                _2x2Switch[0] = !_2x2Switch[0];
                sharedvariables.ML4034_Status.Switch2x2Status[0] = _2x2Switch[0] ? 0 : 1; ;
                if (sharedvariables.wrapper.SwicthSelect_2x2(0, (ushort)sharedvariables.ML4034_Status.Switch2x2Status[0]))
                {
                    if (_2x2Switch[0])
                    {
                        bt_2x2Switch1.Content = FindResource("Switch_2x2_1_1");
                    }
                    else
                    {
                        bt_2x2Switch1.Content = FindResource("Switch_2x2_2_1");
                    }
                }
                else
                {
                    // A failed switch call flips the flag back, so the next click aims at the same
                    // target again.
                    _2x2Switch[0] = !_2x2Switch[0];
                    // The same mapping (0 : 1) applied to the re-flipped flag restores the status
                    // the device had before the click.
                    sharedvariables.ML4034_Status.Switch2x2Status[0] = _2x2Switch[0] ? 0 : 1; ;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Channel 2 runs the same flip, send and confirm sequence with device index 1 and the _2
        /// resources.
        /// </summary>
        private void bt_2x2Switch2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                _2x2Switch[1] = !_2x2Switch[1];
                sharedvariables.ML4034_Status.Switch2x2Status[1] = _2x2Switch[1] ? 0 : 1; 
                if (sharedvariables.wrapper.SwicthSelect_2x2(1, (ushort)sharedvariables.ML4034_Status.Switch2x2Status[1]))
                {
                    if (_2x2Switch[1])
                    {
                        bt_2x2Switch2.Content = FindResource("Switch_2x2_1_2");
                    }
                    else
                    {
                        bt_2x2Switch2.Content = FindResource("Switch_2x2_2_2");
                    }
                }
                else
                {
                    _2x2Switch[1] = !_2x2Switch[1];
                    sharedvariables.ML4034_Status.Switch2x2Status[1] = _2x2Switch[1] ? 0 : 1; 
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Channel 3 toggle with device index 2.
        /// </summary>
        private void bt_2x2Switch3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                _2x2Switch[2] = !_2x2Switch[2];
                sharedvariables.ML4034_Status.Switch2x2Status[2] = _2x2Switch[2] ? 0 : 1;
                if (sharedvariables.wrapper.SwicthSelect_2x2(2, (ushort)sharedvariables.ML4034_Status.Switch2x2Status[2]))
                {
                    if (_2x2Switch[2])
                    {
                        bt_2x2Switch3.Content = FindResource("Switch_2x2_1_3");
                    }
                    else
                    {
                        bt_2x2Switch3.Content = FindResource("Switch_2x2_2_3");
                    }
                }
                else
                {
                    _2x2Switch[2] = !_2x2Switch[2];
                    sharedvariables.ML4034_Status.Switch2x2Status[2] = _2x2Switch[2] ? 0 : 1;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Channel 4 toggle with device index 3. A failed call restores the previous flag and
        /// status without touching the image.
        /// </summary>
        private void bt_2x2Switch4_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                _2x2Switch[3] = !_2x2Switch[3];
                sharedvariables.ML4034_Status.Switch2x2Status[3] = _2x2Switch[3] ? 0 : 1;
                if (sharedvariables.wrapper.SwicthSelect_2x2(3, (ushort)sharedvariables.ML4034_Status.Switch2x2Status[3]))
                {
                    if (_2x2Switch[3])
                    {
                        bt_2x2Switch4.Content = FindResource("Switch_2x2_1_4");
                    }
                    else
                    {
                        bt_2x2Switch4.Content = FindResource("Switch_2x2_2_4");
                    }
                }
                else
                {
                    _2x2Switch[3] = !_2x2Switch[3];
                    sharedvariables.ML4034_Status.Switch2x2Status[3] = _2x2Switch[3] ? 0 : 1;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Moves the 1x4 switch (device index 0) to position 0. The image and stored status change
        /// only if the wrapper reports success, so a failed call keeps the old picture.
        /// </summary>
        private void bt_1x4SwitchDot1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sharedvariables.wrapper.SwicthSelect_MEMS_1x4(0, 0))
            {
                img_1x4Switch.Source = new BitmapImage(new Uri("../Images/4x1_Switch1.png", UriKind.Relative));
                sharedvariables.ML4034_Status.Switch4x1Status = 0;
            }
        }
        /// <summary>
        /// Position 1, with the same success-gated update.
        /// </summary>
        private void bt_1x4SwitchDot2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sharedvariables.wrapper.SwicthSelect_MEMS_1x4(0, 1))
            {
                img_1x4Switch.Source = new BitmapImage(new Uri("../Images/4x1_Switch2.png", UriKind.Relative));
                sharedvariables.ML4034_Status.Switch4x1Status = 1;
            }
        }
        private void bt_1x4SwitchDot3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sharedvariables.wrapper.SwicthSelect_MEMS_1x4(0, 2))
            {
                img_1x4Switch.Source = new BitmapImage(new Uri("../Images/4x1_Switch3.png", UriKind.Relative));
                sharedvariables.ML4034_Status.Switch4x1Status = 2;
            }
        }
        /// <summary>
        /// Position 3. The stored status 3 later selects 4x1_Switch4.png in RefreshAllFromFW.
        /// </summary>
        private void bt_1x4SwitchDot4_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sharedvariables.wrapper.SwicthSelect_MEMS_1x4(0, 3))
            {
                img_1x4Switch.Source = new BitmapImage(new Uri("../Images/4x1_Switch4.png", UriKind.Relative));
                sharedvariables.ML4034_Status.Switch4x1Status = 3;
            }
        }
        /// <summary>
        /// Inverts the channel's calibration: GetXFromY finds the raw bit count whose cubic value
        /// lies within 0.01 of att, and that count is sent. Attenuation and AttenuationBits in
        /// ML4034_Status change only after the device accepts the write; otherwise they keep their
        /// old values and false is returned. Example: coefficients {0, 0, 0.01, 0} and att 10 give
        /// 1000 bits.
        /// </summary>
        public bool SetAttenuation(int ind, float att)
        {
            int attBits = GetXFromY(
                sharedvariables.ML4034_Status.VOACalibPoly[ind][0],
                sharedvariables.ML4034_Status.VOACalibPoly[ind][1],
                sharedvariables.ML4034_Status.VOACalibPoly[ind][2],
                sharedvariables.ML4034_Status.VOACalibPoly[ind][3],
                att);
            if (sharedvariables.wrapper.SetVOAAttenuation((ushort)ind, (ushort)attBits))
            {
                sharedvariables.ML4034_Status.Attenuation[ind] = att;
                sharedvariables.ML4034_Status.AttenuationBits[ind] = (short)attBits;
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Scales the raw reading by the channel's TAPCalibFactor and stores it straight into
        /// ML4034_Status.Power[ind]; Monitor and RefreshAllFromFW pass that same element as Pow.
        /// Example: raw 500 with factor 0.002 stores 1.0. On a failed read it returns false and
        /// leaves the stored power unchanged.
        /// </summary>
        public bool ReadPower(int ind, ref double Pow)
        {
            ushort tempPow = 0;
            if (sharedvariables.wrapper.ReadOpticalPower((ushort)ind, ref tempPow))
            {
                sharedvariables.ML4034_Status.Power[ind] = tempPow * sharedvariables.ML4034_Status.TAPCalibFactor[ind];
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Solves a·x³ + b·x² + c·x + d = y for an integer x by a halving search from x = 0. The
        /// steps are 2048, 1024, … 1, each moving down when the last value overshot y and up
        /// otherwise. Reachable x therefore lies in −4095..4095, and the search heads toward y only
        /// where the polynomial rises with x. It stops once the value is within 0.01 of y or after
        /// 20 passes. After the 12th pass the step is 0, so later passes leave x unchanged.
        /// </summary>
        public int GetXFromY(double a, double b, double c, double d, double y)
        {
            int x = 0;
            int iteration = 0;
            int stepSize = 4096;
            double yCheck = 0;
            do
            {
                stepSize /= 2;
                // The direction of each step depends on the polynomial value from the previous
                // step. On the first pass yCheck is 0, so for any y >= 0 the first step goes up
                // to 2048.
                if (yCheck > y)
                    x -= stepSize;
                else
                    x += stepSize;
                yCheck = (a * Math.Pow(x, 3) + b * Math.Pow(x, 2) + c * x + d);
                iteration++;
            }
            while (Math.Abs(yCheck - y) >= 0.01 && iteration < 20);
            // With a = b = d = 0, c = 0.01 and y = 10, x goes 2048, 1024, 512, 768, 896, 960, 992,
            // 1008, 1000. At 1000 the value is 10, so the search returns after 9 passes.
            return x;
        }

        /// <summary>
        /// Showing the control while connected does the full device read and starts polling;
        /// showing it while disconnected starts nothing. Hiding it always stops the timer, so timed
        /// reads pause while the panel is not visible.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible == true)
            {
                if (sharedvariables.ConnectionStatus == true)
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
    }
}
