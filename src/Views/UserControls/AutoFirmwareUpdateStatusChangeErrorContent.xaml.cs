/*
 * Code-behind that only loads the control's XAML through InitializeComponent; what the control
 * shows comes from the markup.
 */
using System.Windows.Controls;

namespace ObvoFen.Views.UserControls
{
    /// <summary>
    /// Interaction logic for AutoFirmwareUpdateStatusChangeErrorContent.xaml
    /// </summary>
    public partial class AutoFirmwareUpdateStatusChangeErrorContent : UserControl
    {
        public AutoFirmwareUpdateStatusChangeErrorContent()
        {
            InitializeComponent();
        }
    }
}
