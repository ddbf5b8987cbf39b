/*
 * Connects to a board by IP address and shows the control panel that matches the board's type
 * code. One SharedVariables object holds the wrapper, connection state, board ID, status and power
 * settings, and the window hands that same object to whichever panel it creates. The power unit
 * and offset boxes write straight into it, where the panels can read them.
 */
using System.Windows;
using System.Windows.Controls;
using TORLATIX.app_code;
using TORLATIX.UserControls;

namespace TORLATIX
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        SharedVariables sharedvariables = new SharedVariables();

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Connects, reads the board ID and type, and shows the panel for that type. Showing the
        /// panel raises its IsVisibleChanged, which reads everything and starts its timer. Removing
        /// it again stops the timer.
        /// </summary>
        private void bt_Connect_Click(object sender, RoutedEventArgs e)
        {
            // The panel is removed before Disconnect so that its timer stops before the connection
            // closes.
            if (sharedvariables.ConnectionStatus)
            {
                cc_Panel.Content = null;
                sharedvariables.wrapper.Disconnect();
                sharedvariables.ConnectionStatus = false;
                bt_Connect.Content = "Connect";
                lb_Status.Content = "Disconnected";
                return;
            }

            sharedvariables.IP = tb_IP.Text;
            // If the connection is refused, ConnectionStatus stays false and the button still says
            // Connect, so the next click tries again.
            if (!sharedvariables.wrapper.Connect(sharedvariables.IP))
            {
                lb_Status.Content = "Connection to " + sharedvariables.IP + " refused";
                return;
            }

            ushort type = 0;
            sharedvariables.ConnectionStatus = true;
            sharedvariables.BoardID = sharedvariables.wrapper.ReadBoardID();
            sharedvariables.wrapper.ReadType(ref type);
            // The status sizes its per-channel arrays from the type code: one channel for LR and
            // SR, four for the others.
            sharedvariables.ML4034_Status = new SharedVariables.ML4034Status(type);
            bt_Connect.Content = "Disconnect";
            lb_Status.Content = "Board ID " + sharedvariables.BoardID + ", part type " + sharedvariables.ML4034_Status.PartType;

            // Only five types have a panel. Code 1 is SR, which has a part name but no case here,
            // so the label ends with "part type SR (type code 1): no panel for this type". An
            // unknown code such as 9 gets an empty part name.
            switch ((SharedVariables.ML4034Type)type)
            {
                case SharedVariables.ML4034Type.LR:
                    MLO4034_LR lr = new MLO4034_LR();
                    // The shared object is set before the panel becomes Content, because becoming
                    // visible makes the panel read the board through it.
                    lr.SetSharedVariables(sharedvariables);
                    cc_Panel.Content = lr;
                    break;
                case SharedVariables.ML4034Type.CWDM4:
                    MLO4034_CWDM4 cwdm4 = new MLO4034_CWDM4();
                    cwdm4.SetSharedVariables(sharedvariables);
                    cc_Panel.Content = cwdm4;
                    break;
                case SharedVariables.ML4034Type.LR4:
                    MLO4034_LR4 lr4 = new MLO4034_LR4();
                    lr4.SetSharedVariables(sharedvariables);
                    cc_Panel.Content = lr4;
                    break;
                case SharedVariables.ML4034Type.SR4:
                    MLO4034_SR4 sr4 = new MLO4034_SR4();
                    sr4.SetSharedVariables(sharedvariables);
                    cc_Panel.Content = sr4;
                    break;
                case SharedVariables.ML4034Type.PSM4:
                    MLO4034_PSM4 psm4 = new MLO4034_PSM4();
                    psm4.SetSharedVariables(sharedvariables);
                    cc_Panel.Content = psm4;
                    break;
                default:
                    lb_Status.Content += " (type code " + type + "): no panel for this type";
                    break;
            }
        }

        private void cb_PowerUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast uses the item's position, so the combo box items must stay in PowerUnit's
            // order.
            sharedvariables.PowUnit = (SharedVariables.PowerUnit)((ComboBox)sender).SelectedIndex;
        }

        private void tb_PowerOffset_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TryParse writes 0 when it fails, so an empty or half-typed entry sets the offset to
            // 0 until the text parses.
            double.TryParse(((TextBox)sender).Text, out sharedvariables.PowerOffset);
        }
    }
}
