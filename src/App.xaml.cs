using System.Globalization;
using System.Windows;

namespace TORLATIX
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // The panels' attenuation boxes take digits and '.', and drop any other character, so
            // numbers are written and parsed with '.' whatever the Windows region.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        }
    }
}
