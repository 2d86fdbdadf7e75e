using System.Windows.Controls;

namespace ObvoFen.Views.Controls
{
    /// <summary>
    /// Interaction logic for DetectPrinterError.xaml
    /// </summary>
    public partial class DetectPrinterError : UserControl
    {
        public DetectPrinterError()
        {
            InitializeComponent();
        }
    }
}
