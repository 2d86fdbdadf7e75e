/*
 * Code-behind for the printer offline info page; it only loads the markup and holds no state or
 * handlers of its own.
 */
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SupportFramework.UI.Navigation;
using ObvoFen.Models;
using ObvoFen.Properties;

namespace ObvoFen.Views.Controls
{
    /// <summary>
    /// Interaction logic for PrinterOfflineInfo.xaml
    /// </summary>
    public partial class PrinterOfflineInfo : UserControl
    {
        public PrinterOfflineInfo()
        {
            InitializeComponent();
        }

        
    }
}
