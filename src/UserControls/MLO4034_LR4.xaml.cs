/*
 * A WPF control that mirrors one device module through sharedvariables.wrapper: it reads
 * calibration, optical power, temperatures, attenuation and the switch positions into
 * sharedvariables.ML4034_Status and shows them, and its buttons and text box write new settings
 * back. Status fields are updated by the setting handlers only when the wrapper call reports
 * success. When the control becomes visible while connected, RefreshAllFromFW loads the
 * calibration data first, because ReadPower, ReadAttenuation and SetAttenuation scale through it.
 * A one-second timer then repeats Monitor and RefreshDisplay until the control is hidden.
 * SetSharedVariables replaces the instance made in the constructor, so it has to run before the
 * control is shown if its state is to be shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TORLATIX.app_code;

namespace TORLATIX.UserControls
{
    /// <summary>
    /// Логика взаимодействия для MLO4034_LR4.xaml
    /// </summary>
    public partial class MLO4034_LR4 : UserControl
    {
        /// <summary>
        /// Starts as a private instance from the constructor and is swapped for the shared one by
        /// SetSharedVariables.
        /// </summary>
        SharedVariables sharedvariables;

        public MLO4034_LR4()
        {
            InitializeComponent();
            sharedvariables = new SharedVariables();
            
            // The handler is attached once here, but the timer only ticks between Start and Stop
            // in UserControl_IsVisibleChanged.
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }
        /// <summary>
        /// Provides the shared variables to be used for communication
        /// </summary>
        /// <param name="shared_variables">Shared variable to store the communication</param>
        public void SetSharedVariables(SharedVariables shared_variables)
        {
            sharedvariables = shared_variables;
        }
        /// <summary>
        /// Working attenuation that the step buttons and the text box edit, held between 0 and 30.
        /// </summary>
        float attenuation = 0;
        /// <summary>
        /// True stands for a 2x2 status of 0 and false for 1, matching the mapping in
        /// RefreshAllFromFW and bt_2x2Switch_Click.
        /// </summary>
        bool _2x2Switch = false;
        int _4x1Switch = 0;
        bool LockScreen = false;
        public DispatcherTimer dispatcherTimer = new DispatcherTimer();
        public void Monitor()
        {
            // ReadPower stores the scaled reading in Power[0] itself; a failed read leaves the
            // previous value for RefreshDisplay.
            ReadPower(0, ref sharedvariables.ML4034_Status.Power[0]);
            ReadTemperatures();
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            Monitor();
            RefreshDisplay();
        }

        /// <summary>
        /// Read all temperatures from FW
        /// </summary>
        public void ReadTemperatures()
        {
            // Sensors 0 to 2 are read; RefreshDisplay shows only the highest of them.
            for (int i = 0; i < 3; i++)
            {
                sharedvariables.ML4034_Status.Temperature[i] = sharedvariables.wrapper.ReadTemperature(i);
            }
        }

        /// <summary>
        /// Read attenutaion from FW
        /// </summary>
        /// <param name="ind">Index of desired module</param>
        /// <param name="attenuation">Read attenuation value </param>
        /// <returns>Read was ok?</returns>
        public bool ReadAttenuation(int ind, ref double attenuation)
        {
            UInt16 att_bits = 0;
            if (sharedvariables.wrapper.ReadVOAAttenuation((UInt16)ind, ref att_bits))
            {
                // Cubic calibration in the raw bits, coefficients ordered from the cube down to
                // the constant; with coefficients {0, 0, 0.01, 0} and 1500 bits the result is 15.
                // On a failed read the ref value is left untouched.
                attenuation = Math.Pow(att_bits, 3) * sharedvariables.ML4034_Status.VOACalibPoly[ind][0] +
                    Math.Pow(att_bits, 2) * sharedvariables.ML4034_Status.VOACalibPoly[ind][1] + 
                    att_bits * sharedvariables.ML4034_Status.VOACalibPoly[ind][2] +                    
                    sharedvariables.ML4034_Status.VOACalibPoly[ind][3];
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Refresh power and temperature display
        /// </summary>
        public void RefreshDisplay()
        {
            double Power = 0;
            if (sharedvariables.PowUnit == SharedVariables.PowerUnit.uW)
            {
                // Power[0] is used directly here, and RefreshDisplay later scales magnitudes under
                // 1 by 1000 and labels them "uW".
                Power = sharedvariables.ML4034_Status.Power[0] + sharedvariables.PowerOffset;
            }
            else
            {
                // Converts to dBm with 10·log10, so a stored 1 gives 0 and 0.5 gives about -3.01
                // before the offset; a stored 0 gives negative infinity.
                Power = 10 * Math.Log10(sharedvariables.ML4034_Status.Power[0]) + sharedvariables.PowerOffset;  
            }
            
            // Values within ±0.001 are shown in exponent form, e.g. 0.0005 as "5.00e-4", and the
            // unit label keeps whatever the last call set.
            if (Power > 1e-3 || Power < -1e-3)
            {
                if (sharedvariables.PowUnit == SharedVariables.PowerUnit.uW)
                {
                    // For example 0.25 shows as "250" under "uW", while 2.5 shows as "2.50" under
                    // "mW".
                    if (Power < 1 && Power > -1)
                    {
                        lb_PowerUnit.Content = "uW";
                        tb_Power.Text = (Power * 1000).ToString("0");
                    }
                    else
                    {
                        lb_PowerUnit.Content = "mW";
                        tb_Power.Text = Power.ToString("0.00");
                    }
                }
                else
                {
                    lb_PowerUnit.Content = "dBm";
                    tb_Power.Text = Power.ToString("0.00");
                }
            }
            else
            {
                tb_Power.Text = Power.ToString("0.00e-0");
            }            

            // Format "00.0" pads to two integer digits, so 7.4 shows as "07.4 °C".
            lb_Temperature.Content = sharedvariables.ML4034_Status.Temperature.Max().ToString("00.0") + " °C";
        }

        /// <summary>
        /// Read all values from FW
        /// </summary>
        public void RefreshAllFromFW()
        {
            // Does nothing at all while disconnected, leaving the display as it was.
            if (sharedvariables.ConnectionStatus)
            {
                ushort switch_status = 0;
                // Calibration has to be read before power and attenuation, since both readings are
                // scaled by these values.
                sharedvariables.wrapper.ReadTAPCalibration(0, ref sharedvariables.ML4034_Status.TAPCalibFactor[0]);
                sharedvariables.wrapper.ReadVOACalibration(0, sharedvariables.ML4034_Status.VOACalibPoly[0]);
                ReadTemperatures();
                ReadPower(0, ref sharedvariables.ML4034_Status.Power[0]);
                // The return value is not checked; a failed read keeps the previous stored
                // attenuation.
                ReadAttenuation(0, ref sharedvariables.ML4034_Status.Attenuation[0]);

                // switch_status is reused for the two switch reads. Each value is copied out
                // before the next read overwrites it, and it is reset before each read, so a
                // failed read stores 0.
                sharedvariables.wrapper.ReadSwicthSelect_2x2(0, ref switch_status);
                sharedvariables.ML4034_Status.Switch2x2Status[0] = switch_status;
                switch_status = 0;
                sharedvariables.wrapper.ReadSwicthSelect_MEMS_1x4(0, ref switch_status);
                sharedvariables.ML4034_Status.Switch4x1Status = switch_status;

                RefreshDisplay();
                tb_Attenuation.Text = sharedvariables.ML4034_Status.Attenuation[0].ToString("0.00");
                // Status 0 shows the Switch_2x2_1 resource and sets the flag true; any other
                // status shows Switch_2x2_2.
                if (sharedvariables.ML4034_Status.Switch2x2Status[0] == 0)
                {
                    _2x2Switch = true;
                    bt_2x2Switch.Content = this.FindResource("Switch_2x2_1");
                }
                else
                {
                    _2x2Switch = false;
                    bt_2x2Switch.Content = this.FindResource("Switch_2x2_2");
                }
                // Positions 0 to 3 map to images 1 to 4; any other value shows the first image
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
        /// The step buttons only change the text; assigning Text raises tb_Attenuation_TextChanged,
        /// which clamps and sends the value to the device.
        /// </summary>
        private void bt_VOABigUp_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation += 1;
                if (attenuation > 30) { attenuation = 30; }
                tb_Attenuation.Text = (attenuation).ToString();
            }
        }

        private void bt_VOABigDown_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation -= 1;
                if (attenuation < 0) { attenuation = 0; }
                tb_Attenuation.Text = (attenuation).ToString();
            }
        }

        private void bt_VOASmallUp_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation += 0.1f;
                if (attenuation > 30) { attenuation = 30; }
                tb_Attenuation.Text = (attenuation).ToString();
            }
        }

        private void bt_VOASmallDown_Click(object sender, RoutedEventArgs e)
        {
            if (sharedvariables.ConnectionStatus)
            {
                attenuation -= 0.1f;
                if (attenuation < 0) { attenuation = 0; }
                tb_Attenuation.Text = (attenuation).ToString();
            }
        }

        /// <summary>
        /// Assigning Text inside this handler raises TextChanged again, so each correction below is
        /// checked once more by a nested call.
        /// </summary>
        private void tb_Attenuation_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // A disallowed character or a second dot is taken to be the last one typed, so
                // only the final character is removed.
                if (Regex.IsMatch(tb_Attenuation.Text, "[^0-9.]") || !(tb_Attenuation.Text.IndexOf('.')
                    == tb_Attenuation.Text.LastIndexOf('.')))
                {
                    tb_Attenuation.Text = tb_Attenuation.Text.Remove(tb_Attenuation.Text.Length - 1);
                }
                // Text above 30, such as "45", is replaced by "30"; if parsing fails, TryParse
                // sets attenuation to 0.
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
                // Rounds the field to two decimals, though the value sent below is parsed again
                // from the text.
                attenuation = (float)Math.Round(attenuation, 2);
                if (sharedvariables.ConnectionStatus)
                {
                    // The value sent to the device is parsed again from the text as it now stands.
                    // Text that does not parse, such as an empty box, sends nothing.
                    if (float.TryParse(tb_Attenuation.Text, out attenuation))
                        SetAttenuation(0, attenuation);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// The flag and stored status are flipped before the device call and flipped back if the
        /// wrapper reports failure, so both stay in line with the device.
        /// </summary>
        private void bt_2x2Switch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _2x2Switch = !_2x2Switch;
                sharedvariables.ML4034_Status.Switch2x2Status[0] = _2x2Switch ? 0 : 1;
                if (sharedvariables.wrapper.SwicthSelect_2x2(0, (ushort)sharedvariables.ML4034_Status.Switch2x2Status[0]))
                {                    
                    if (_2x2Switch)
                    {
                        bt_2x2Switch.Content = this.FindResource("Switch_2x2_1");
                    }
                    else
                    {
                        bt_2x2Switch.Content= this.FindResource("Switch_2x2_2");
                    }
                }
                else
                {
                    _2x2Switch = !_2x2Switch;
                    sharedvariables.ML4034_Status.Switch2x2Status[0] = _2x2Switch ? 0 : 1;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Each dot button selects one position from 0 to 3; the image and stored status change
        /// only when the wrapper reports success.
        /// </summary>
        private void bt_1x4SwitchDot1_Click(object sender, RoutedEventArgs e)
        {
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
        
        /// <summary>
        /// Turns the requested attenuation into raw bits by inverting the calibration cubic, then
        /// stores both the requested value and the bits once the device accepts them.
        /// </summary>
        public bool SetAttenuation(int ind, float att)
        {
            int Attint = GetXFromY(sharedvariables.ML4034_Status.VOACalibPoly[ind][0], sharedvariables.ML4034_Status.VOACalibPoly[ind][1], sharedvariables.ML4034_Status.VOACalibPoly[ind][2], sharedvariables.ML4034_Status.VOACalibPoly[ind][3], att);
            if (sharedvariables.wrapper.SetVOAAttenuation((UInt16)ind, (UInt16)Attint))
            {
                sharedvariables.ML4034_Status.Attenuation[ind] = att;
                sharedvariables.ML4034_Status.AttenuationBits[ind] = (short)Attint;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The raw reading times TAPCalibFactor is written straight into Power[ind]; the return
        /// value tells whether the read worked.
        /// </summary>
        public bool ReadPower(int ind, ref double Pow)
        {
            UInt16 pow = 0;
            if (sharedvariables.wrapper.ReadOpticalPower((UInt16)ind, ref pow))
            {
                sharedvariables.ML4034_Status.Power[ind] = pow * sharedvariables.ML4034_Status.TAPCalibFactor[ind];
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Bisection over raw values: x starts at 2048 and moves by a halving step, down when the
        /// cubic is above the target and up otherwise. This homes in only where the cubic rises
        /// with x. It stops within 0.01 or after 20 steps, and once the step has fallen to 0, x no
        /// longer moves. For targets of 0 and above the result lies between 1 and 4095.
        /// </summary>
        public int GetXFromY(double a, double b, double c, double d, double y)
        {
            int x = 0;
            int iteration = 0;
            int stepSize = 4096;
            double yCheck = 0;
            do
            {
                stepSize = stepSize / 2;
                // Worked example with coefficients {0, 0, 0.01, 0} and y = 15: x goes 2048, 1024,
                // 1536, 1280, 1408, 1472, 1504, 1488, 1496, 1500, where 15.00 matches and the loop
                // ends.
                if (yCheck > y)
                {
                    x -= stepSize;
                }
                else
                {
                    x += stepSize;
                }
                yCheck = a * (Math.Pow(x, 3)) + b * (Math.Pow(x, 2)) + (c * x) + d;
                iteration = iteration + 1;
            } while (((Math.Abs(yCheck - y)) >= 0.01) && (iteration < 20));
            return x;
        }

        /// <summary>
        /// Showing the control while connected loads every value from the device before polling
        /// starts; hiding it stops polling whatever the connection state.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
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

        /// <summary>
        /// The flag is toggled before the device call and toggled back on failure, so the button
        /// content changes only for a confirmed lock or unlock.
        /// </summary>
        private void bt_LockScreen_Click(object sender, RoutedEventArgs e)
        {
            LockScreen = !LockScreen;
            if (sharedvariables.wrapper.ScreenControl(LockScreen))
            {
                if (LockScreen)
                {
                    bt_LockScreen.Content = this.FindResource("Locked_Screen");
                }
                else
                {
                    bt_LockScreen.Content = this.FindResource("Unlocked_Screen"); 
                }
            }                
            else 
            { 
                LockScreen = !LockScreen; 
            }
        }
    }
}
