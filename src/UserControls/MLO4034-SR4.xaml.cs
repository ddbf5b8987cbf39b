/*
 * Shows and controls a four-channel card in a WPF panel: it reads optical power, temperatures, VOA
 * attenuation and switch positions through sharedvariables.wrapper, stores them in
 * sharedvariables.ML4034_Status, and renders them as text, labels, button content and an image.
 * When the control becomes visible while connected, RefreshAllFromFW loads calibration and then
 * every reading, and a timer starts that calls Monitor and then RefreshDisplay on each tick;
 * hiding the control stops the timer. User edits flow the other way. Attenuation text is filtered,
 * clamped to 0–29 and turned into a VOA code by inverting the calibration cubic before it is sent,
 * while switch buttons send a new position and change their image only when the wrapper reports
 * success. SetAttenuation, ReadPower and ReadAttenuation all rely on the calibration arrays that
 * RefreshAllFromFW loads.
 */
using TORLATIX.app_code;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace TORLATIX.UserControls
{
    /// <summary>
    /// Interaction logic for MLO4034_SR4.xaml
    /// </summary>
    public partial class MLO4034_SR4 : UserControl
    {
        /// <summary>
        /// Begins as a fresh SharedVariables built in the constructor and is replaced by
        /// SetSharedVariables. Every hardware call goes through its wrapper and every reading lands
        /// in its ML4034_Status, so the state is shared with anything else holding the same object.
        /// </summary>
        private SharedVariables sharedvariables;
        /// <summary>
        /// The control's own per-channel attenuation values, kept in step with the four attenuation
        /// text boxes by the Up/Down buttons and TextChanged handlers. They are separate from
        /// ML4034_Status.Attenuation, which is written only through SetAttenuation and
        /// ReadAttenuation.
        /// </summary>
        private float[] attenuation = new float[4];

        /// <summary>
        /// Each 2x2 switch as the buttons show it: true matches a Switch2x2Status of 0 and the
        /// Switch_2x2_1_n resource, and false matches 1 and Switch_2x2_2_n.
        /// </summary>
        private bool[] _2x2Switch = new bool[4];

        /// <summary>
        /// Polls the card while the control is visible and is started and stopped only by
        /// UserControl_IsVisibleChanged. Because it is a DispatcherTimer, each Tick and the
        /// hardware reads it triggers run on the UI thread.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

        public MLO4034_SR4()
        {
            InitializeComponent();
            sharedvariables = new SharedVariables();

            this.dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);

            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 5);   //设置刷新间隔为5s
        }

        /// <summary>
        /// 设置使用的共享变量
        /// </summary>
        /// <param name="shared_variables"></param>
        public void SetSharedVariables(SharedVariables shared_variables)
        {
            // The field is read on every call, so the swap takes effect at the next tick, click or
            // refresh, and later state goes to the caller's object instead of the constructor's.
            this.sharedvariables = shared_variables;
        }

        /// <summary>
        /// 定期读取当前passive卡的状态
        /// </summary>
        public void Monitor()
        {
            // Refreshes ML4034_Status only and touches no UI; a channel whose read fails keeps its
            // previous Power value. ConnectionStatus is not checked here, because the timer that
            // calls Monitor is started only when the control became visible while connected.
            for (int i = 0; i < 4; i++)
            {
                // ReadPower stores into Power[i] itself and does not write its ref argument.
                this.ReadPower(i, ref sharedvariables.ML4034_Status.Power[i]);
            }
            this.ReadTemperatures();
        }

        /// <summary>
        /// 定时器超时，读取当前板信息刷新UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Monitor must run first so that RefreshDisplay formats the new readings. The timer
            // does not refresh the attenuation boxes or the switch images.
            this.Monitor();
            this.RefreshDisplay();
        }

        public void ReadTemperatures()
        {
            // Only Temperature[0] to [2] are filled, from sensors 0, 1 and 2, while RefreshDisplay
            // shows the largest entry of the whole array.
            for (int i = 0; i < 3; i++)
            {
                sharedvariables.ML4034_Status.Temperature[i] = sharedvariables.wrapper.ReadTemperature(i);
            }
        }

        public bool ReadAttenuation(int ind, ref double attenuation)
        {
            // Converts the raw VOA code into attenuation with the channel's cubic
            // VOACalibPoly[ind], whose coefficients run from the cubic term down to the constant.
            // For example, code 1000 with coefficients {0, 0, 0.01, 0} gives 10. When the read
            // fails, false is returned and the ref value is left as it was. GetXFromY inverts this
            // same cubic for SetAttenuation.
            UInt16 attenuationBits = 0;

            if (sharedvariables.wrapper.ReadVOAAttenuation((UInt16)ind, ref attenuationBits))
            {
                attenuation = Math.Pow(attenuationBits, 3) * sharedvariables.ML4034_Status.VOACalibPoly[ind][0] +
                              Math.Pow(attenuationBits, 2) * sharedvariables.ML4034_Status.VOACalibPoly[ind][1] +
                              attenuationBits * sharedvariables.ML4034_Status.VOACalibPoly[ind][2] +
                              sharedvariables.ML4034_Status.VOACalibPoly[ind][3];
                return true;
            }
            else
                return false;
        }

        public void RefreshDisplay()
        {
            // Each channel is converted first. In uW mode the value is the stored power plus
            // PowerOffset, and otherwise it is 10·log10 of the stored power plus PowerOffset, so
            // the offset is added after the conversion in both modes. For example, Power 0.5 with
            // offset 0 gives -3.01 in dBm mode.
            double[] displayValue = new double[4];

            for (int i = 0; i < 4; i++)
            {
                if (sharedvariables.PowUnit == SharedVariables.PowerUnit.uW)
                {
                    displayValue[i] = sharedvariables.ML4034_Status.Power[i] + sharedvariables.PowerOffset;
                }
                else
                {
                    displayValue[i] = 10 * Math.Log10(sharedvariables.ML4034_Status.Power[i]) + sharedvariables.PowerOffset;
                }
            }

            //Channel 1
            if (displayValue[0] > 0.001 || displayValue[0] < -0.001)
            {
                if (sharedvariables.PowUnit == SharedVariables.PowerUnit.uW)
                {
                    // Values below 1 are shown ×1000 under a "uW" label, and larger values under
                    // "mW". For example, 0.25 is shown as "250" uW and 2.5 as "2.50" mW. In dBm
                    // mode the label is "dBm".
                    if (displayValue[0] < 1 && displayValue[0] > -1)
                    {
                        lb_PowerUnit1.Content = "uW";
                        tb_Power1.Text = (displayValue[0] * 1000).ToString("0");
                    }
                    else
                    {
                        lb_PowerUnit1.Content = "mW";
                        tb_Power1.Text = displayValue[0].ToString("0.00");
                    }
                }
                else
                {
                    lb_PowerUnit1.Content = "dBm";
                    tb_Power1.Text = displayValue[0].ToString("0.00");
                }
            }
            else
            {
                // Reached when the value lies within ±0.001. The number is shown in scientific
                // form, for example 0.0005 as "5.00e-4", and the unit label keeps whatever it
                // showed last.
                tb_Power1.Text = displayValue[0].ToString("0.00e-0");
            }

            //Channel 2
            if (displayValue[1] > 0.001 || displayValue[1] < -0.001)
            {
                // Channels 2 to 4 follow exactly the rules of channel 1, each with its own label
                // and text box.
                if (sharedvariables.PowUnit == SharedVariables.PowerUnit.uW)
                {
                    if (displayValue[1] < 1 && displayValue[1] > -1)
                    {
                        lb_PowerUnit2.Content = "uW";
                        tb_Power2.Text = (displayValue[1] * 1000).ToString("0");
                    }
                    else
                    {
                        lb_PowerUnit2.Content = "mW";
                        tb_Power2.Text = displayValue[1].ToString("0.00");
                    }
                }
                else
                {
                    lb_PowerUnit2.Content = "dBm";
                    tb_Power2.Text = displayValue[1].ToString("0.00");
                }
            }
            else
            {
                tb_Power2.Text = displayValue[1].ToString("0.00e-0");
            }

            //Channel 3
            if (displayValue[2] > 0.001 || displayValue[2] < -0.001)
            {
                if (sharedvariables.PowUnit == SharedVariables.PowerUnit.uW)
                {
                    if (displayValue[2] < 1 && displayValue[2] > -1)
                    {
                        lb_PowerUnit3.Content = "uW";
                        tb_Power3.Text = (displayValue[2] * 1000).ToString("0");
                    }
                    else
                    {
                        lb_PowerUnit3.Content = "mW";
                        tb_Power3.Text = displayValue[2].ToString("0.00");
                    }
                }
                else
                {
                    lb_PowerUnit3.Content = "dBm";
                    tb_Power3.Text = displayValue[2].ToString("0.00");
                }
            }
            else
            {
                tb_Power3.Text = displayValue[2].ToString("0.00e-0");
            }

            //Channel 4
            if (displayValue[3] > 0.001 || displayValue[3] < -0.001)
            {
                if (sharedvariables.PowUnit == SharedVariables.PowerUnit.uW)
                {
                    if (displayValue[3] < 1 && displayValue[3] > -1)
                    {
                        lb_PowerUnit4.Content = "uW";
                        tb_Power4.Text = (displayValue[3] * 1000).ToString("0");
                    }
                    else
                    {
                        lb_PowerUnit4.Content = "mW";
                        tb_Power4.Text = displayValue[3].ToString("0.00");
                    }
                }
                else
                {
                    lb_PowerUnit4.Content = "dBm";
                    tb_Power4.Text = displayValue[3].ToString("0.00");
                }
            }
            else
            {
                tb_Power4.Text = displayValue[3].ToString("0.00e-0");
            }
            // Shows the hottest Temperature entry with at least two integer digits, for example
            // 7.24 as "07.2 °C".
            lb_Temperature.Content = ((sharedvariables.ML4034_Status.Temperature.Max()).ToString("00.0")) + " °C";
        }

        public void RefreshAllFromFW()
        {
            // tmp is zeroed before each switch read, so a read that does not write it records 0
            // rather than the previous channel's value.
            UInt16 tmp = 0;

            // When disconnected nothing is read or redrawn, and the status and display keep their
            // old values.
            if (sharedvariables.ConnectionStatus)
            {
                for (UInt16 i = 0; i < 4; i++)
                {
                    // The TAP factor and VOA polynomial for channel i are loaded before ReadPower
                    // and ReadAttenuation in the same pass, because both scale raw readings with
                    // them. Reversing the order would convert with the previous calibration.
                    sharedvariables.wrapper.ReadTAPCalibration(i, ref sharedvariables.ML4034_Status.TAPCalibFactor[i]);
                    sharedvariables.wrapper.ReadVOACalibration(i, sharedvariables.ML4034_Status.VOACalibPoly[i]);
                    tmp = 0;

                    // Temperatures are read again on each of the four passes, and the last set is
                    // the one kept.
                    ReadTemperatures();
                    ReadPower(i, ref sharedvariables.ML4034_Status.Power[i]);
                    ReadAttenuation(i, ref sharedvariables.ML4034_Status.Attenuation[i]);
                    sharedvariables.wrapper.ReadSwicthSelect_2x2(i, ref tmp);
                    sharedvariables.ML4034_Status.Switch2x2Status[i] = tmp;
                    tmp = 0;
                    // The 1x4 switch is read at index 0 on every pass, so Switch4x1Status ends up
                    // holding the last reading.
                    sharedvariables.wrapper.ReadSwicthSelect_MEMS_1x4(0, ref tmp);
                    sharedvariables.ML4034_Status.Switch4x1Status = tmp;
                }
                this.RefreshDisplay();
                // A changed text raises that box's TextChanged. The handler parses the value into
                // attenuation[] and, while connected, sends the formatted value back through
                // SetAttenuation, so the local copies are loaded from the card here.
                tb_Attenuation1.Text = sharedvariables.ML4034_Status.Attenuation[0].ToString("0.00");
                tb_Attenuation2.Text = sharedvariables.ML4034_Status.Attenuation[1].ToString("0.00");
                tb_Attenuation3.Text = sharedvariables.ML4034_Status.Attenuation[2].ToString("0.00");
                tb_Attenuation4.Text = sharedvariables.ML4034_Status.Attenuation[3].ToString("0.00");

                //Passive switch
                if (sharedvariables.ML4034_Status.Switch2x2Status[0] == 0)
                {
                    // Status 0 shows the first image set and marks the switch true. Any other
                    // value shows the second set and marks it false. The next three blocks do the
                    // same for switches 2 to 4.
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


                // Positions 0 to 3 select the four images. Any other value shows the first image,
                // although Switch4x1Status keeps the unmatched number.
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

        private void bt_VOABigUp1_Click(object sender, RoutedEventArgs e)
        {
            // The Up/Down buttons act only while connected. Each press moves attenuation[0] by 1
            // and clamps it to 0–29, so 28.5 becomes 29 rather than 29.5. These buttons send
            // nothing themselves: setting the box's Text raises TextChanged, which parses the
            // value again and calls SetAttenuation.
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[0] = attenuation[0] + 1;

                if (attenuation[0] > 29)
                {
                    attenuation[0] = 29;
                }

                tb_Attenuation1.Text = attenuation[0].ToString();
            }
        }

        private void bt_VOABigDown1_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                // The lower bound works the same way: 0.4 becomes 0 rather than -0.6.
                attenuation[0] = attenuation[0] - 1;

                if (attenuation[0] < 0)
                {
                    attenuation[0] = 0;
                }

                tb_Attenuation1.Text = attenuation[0].ToString();
            }
        }

        private void bt_VOABigUp2_Click(object sender, RoutedEventArgs e)
        {
            // Channel 2's Up button applies channel 1's rules to attenuation[1] and
            // tb_Attenuation2. The handlers for channels 3 and 4 follow the same pattern.
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[1] = attenuation[1] + 1;

                if (attenuation[1] > 29)
                {
                    attenuation[1] = 29;
                }

                tb_Attenuation2.Text = attenuation[1].ToString();
            }
        }

        private void bt_VOABigDown2_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[1] = attenuation[1] - 1;

                if (attenuation[1] < 0)
                {
                    attenuation[1] = 0;
                }

                tb_Attenuation2.Text = attenuation[1].ToString();
            }
        }

        private void bt_VOABigUp3_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[2] = attenuation[2] + 1;

                if (attenuation[2] > 29)
                {
                    attenuation[2] = 29;
                }

                tb_Attenuation3.Text = attenuation[2].ToString();
            }
        }

        private void bt_VOABigDown3_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[2] = attenuation[2] - 1;

                if (attenuation[2] < 0)
                {
                    attenuation[2] = 0;
                }

                tb_Attenuation3.Text = attenuation[2].ToString();
            }
        }

        private void bt_VOABigUp4_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[3] = attenuation[3] + 1;

                if (attenuation[3] > 29)
                {
                    attenuation[3] = 29;
                }

                tb_Attenuation4.Text = attenuation[3].ToString();
            }
        }

        private void bt_VOABigDown4_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation[3] = attenuation[3] - 1;

                if (attenuation[3] < 0)
                {
                    attenuation[3] = 0;
                }

                tb_Attenuation4.Text = attenuation[3].ToString();
            }
        }

        private void tb_Attenuation1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every step runs inside a try whose catch ignores any exception, including any raised
            // by SetAttenuation or the wrapper.
            try
            {
                // The last character is dropped when the text contains anything other than digits
                // and '.', or contains more than one '.'. For example, "12a" becomes "12" and
                // "1.2." becomes "1.2". This assumes the offending character was typed at the end.
                // Changing Text raises TextChanged again, so the handler runs on the trimmed text
                // before this call continues.
                if (System.Text.RegularExpressions.Regex.IsMatch(tb_Attenuation1.Text, "[^0-9.]") ||
                    (tb_Attenuation1.Text.IndexOf('.') != tb_Attenuation1.Text.LastIndexOf('.')
                    ))
                {
                    tb_Attenuation1.Text = tb_Attenuation1.Text.Remove(tb_Attenuation1.Text.Length - 1);
                }

                // When the parse fails, for example on an empty box, TryParse sets attenuation[0]
                // to 0. A value above 29 is written back to the box as "29", which enters this
                // handler once more.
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
                    // The value sent to the hardware is parsed again from the box text after
                    // clamping. Text that does not parse, such as an empty box, sends nothing.
                    if (float.TryParse(tb_Attenuation1.Text, out attenuation[0]))
                        SetAttenuation(0, attenuation[0]);
                }
            }

            catch { }
        }

        private void tb_Attenuation2_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Channel 2's handler runs the same filter, parse, clamp and send steps on
                // tb_Attenuation2 and attenuation[1]. The handlers for channels 3 and 4 follow the
                // same pattern.
                if (System.Text.RegularExpressions.Regex.IsMatch(tb_Attenuation2.Text, "[^0-9.]") ||
                    (tb_Attenuation2.Text.IndexOf('.') != tb_Attenuation2.Text.LastIndexOf('.')
                    ))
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

                if (sharedvariables.ConnectionStatus)
                {
                    if (float.TryParse(tb_Attenuation2.Text, out attenuation[1]))
                        SetAttenuation(1, attenuation[1]);
                }
            }

            catch { }
        }

        private void tb_Attenuation3_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(tb_Attenuation3.Text, "[^0-9.]") ||
                    (tb_Attenuation3.Text.IndexOf('.') != tb_Attenuation3.Text.LastIndexOf('.')
                    ))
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

            catch { }
        }

        private void tb_Attenuation4_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(tb_Attenuation4.Text, "[^0-9.]") ||
                    (tb_Attenuation4.Text.IndexOf('.') != tb_Attenuation4.Text.LastIndexOf('.')
                    ))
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
                    else if (attenuation[3] < 0)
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

            catch { }
        }

        private void bt_2x2Switch1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each click first flips the local flag and the status, then sends the new
                // position. The button image changes only when the send succeeds, and a false
                // return flips both values back so they again match the unchanged image. Any
                // exception is caught and ignored.
                _2x2Switch[0] = !_2x2Switch[0];
                // For example, a flag going from false to true sets status 0, and 0 is the
                // position sent.
                sharedvariables.ML4034_Status.Switch2x2Status[0] = _2x2Switch[0] ? 0 : 1;

                if (sharedvariables.wrapper.SwicthSelect_2x2(0, (UInt16)sharedvariables.ML4034_Status.Switch2x2Status[0]))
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
                    _2x2Switch[0] = !_2x2Switch[0];
                    sharedvariables.ML4034_Status.Switch2x2Status[0] = _2x2Switch[0] ? 0 : 1;
                }
            }
            catch { }
        }

        private void bt_2x2Switch2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _2x2Switch[1] = !_2x2Switch[1];
                sharedvariables.ML4034_Status.Switch2x2Status[1] = _2x2Switch[1] ? 0 : 1;

                if (sharedvariables.wrapper.SwicthSelect_2x2(1, (UInt16)sharedvariables.ML4034_Status.Switch2x2Status[1]))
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
            catch { }
        }

        private void bt_2x2Switch3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _2x2Switch[2] = !_2x2Switch[2];
                sharedvariables.ML4034_Status.Switch2x2Status[2] = _2x2Switch[2] ? 0 : 1;

                if (sharedvariables.wrapper.SwicthSelect_2x2(2, (UInt16)sharedvariables.ML4034_Status.Switch2x2Status[2]))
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
            catch { }
        }

        private void bt_2x2Switch4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _2x2Switch[3] = !_2x2Switch[3];
                sharedvariables.ML4034_Status.Switch2x2Status[3] = _2x2Switch[3] ? 0 : 1;

                if (sharedvariables.wrapper.SwicthSelect_2x2(3, (UInt16)sharedvariables.ML4034_Status.Switch2x2Status[3]))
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
            catch { }
        }

        private void bt_1x4SwitchDot1_Click(object sender, RoutedEventArgs e)
        {
            // The image and Switch4x1Status change only when the wrapper accepts the position, and
            // switch index 0 is used, as in RefreshAllFromFW. Dots 2 to 4 select positions 1 to 3
            // in the same way.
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
            int IntAtt;
            // Turns the requested attenuation into a VOA code by inverting the channel's
            // calibration cubic, so ReadAttenuation of that code returns roughly att. For example,
            // coefficients {0, 0, 0.01, 0} with att 10 give code 1000.
            IntAtt = GetXFromY(
                    sharedvariables.ML4034_Status.VOACalibPoly[ind][0],
                    sharedvariables.ML4034_Status.VOACalibPoly[ind][1],
                    sharedvariables.ML4034_Status.VOACalibPoly[ind][2],
                    sharedvariables.ML4034_Status.VOACalibPoly[ind][3],
                    att);
            // For att of 0 or more, IntAtt lies between 1 and 4095 (see GetXFromY), so the UInt16
            // cast keeps the value. Attenuation and AttenuationBits are updated only when the card
            // accepts the write.
            if (sharedvariables.wrapper.SetVOAAttenuation((UInt16)ind, (UInt16)IntAtt))
            {
                sharedvariables.ML4034_Status.Attenuation[ind] = att;
                sharedvariables.ML4034_Status.AttenuationBits[ind] = (short)IntAtt;
                return true;
            }
            else
                return false;
        }

        public bool ReadPower(int ind, ref double Pow)
        {
            UInt16 Curpow = 0;

            // The stored power is the raw 16-bit reading times TAPCalibFactor[ind]. For example,
            // raw 200 with factor 0.005 gives 1.0. When the read fails, false is returned and
            // Power[ind] keeps its old value.
            if (sharedvariables.wrapper.ReadOpticalPower((UInt16)ind, ref Curpow))
            {
                sharedvariables.ML4034_Status.Power[ind] = Curpow * sharedvariables.ML4034_Status.TAPCalibFactor[ind];
                return true;
            }
            else
                return false;
        }

        public int GetXFromY(double a, double b, double c, double d, double y)
        {
            // Searches for the integer x whose cubic a·x³ + b·x² + c·x + d lies within 0.01 of y.
            // Starting from x = 0 and a step of 4096, each pass halves the step and moves x down
            // if the last value overshot, otherwise up, so the moves run 2048, 1024, …, 1. This
            // only converges when the cubic rises with x over 1–4095. The search stops at that
            // tolerance or after 20 passes, and returns the last x either way.
            int x = 0;
            int iteration = 0;
            int stepSize = 4096;    //2^12 12位数值区间
            double yCheck = 0;

            // Trace for y = 10 with c = 0.01 and the other coefficients 0: x visits 2048 (20.48),
            // 1024 (10.24), 512 (5.12), 768, 896, 960, 992, 1008 (10.08) and then 1000 (10.00),
            // stopping after 9 passes.
            do
            {
                // After 13 passes the step reaches 0 and x no longer moves, so any remaining
                // passes only repeat the same check.
                stepSize = stepSize / 2;
                if (yCheck > y)
                {
                    x -= stepSize;
                }

                else
                {
                    x += stepSize;
                }

                // The same cubic that ReadAttenuation evaluates. For example, with a=0, b=0,
                // c=0.01 and d=0, x=1000 gives yCheck=10.
                yCheck = a * Math.Pow(x, 3) + b * Math.Pow(x, 2) + c * x + d;
                iteration++;

            } while (Math.Abs(yCheck - y) >= 0.01 && iteration < 20);

            // When y is above the cubic's value everywhere on the search path, every pass steps up
            // and 4095 is returned. For y of 0 or more, the result never drops below 1.
            return x;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the control becomes visible while connected, it reloads everything from the
            // card and starts polling. When it becomes visible while disconnected, neither
            // happens, and connecting later does not start the timer from this handler. Hiding the
            // control always stops the timer.
            if (this.IsVisible)
            {
                if (sharedvariables.ConnectionStatus)
                {
                    RefreshAllFromFW();
                    this.dispatcherTimer.Start();
                }
            }
            else
            {
                this.dispatcherTimer.Stop();
            }
        }
    }
}
