using System.Windows.Controls;
 
namespace ObvoFen.Views.Controls
{
    /// <summary>
    /// Interaction logic for DiagnosticRunning.xaml
    /// </summary>
    public partial class DiagnosticRunning : UserControl
    {
        public DiagnosticRunning()
        {
            // The view has no code-behind logic; it is only the XAML.
            InitializeComponent();
        }
    }
}
