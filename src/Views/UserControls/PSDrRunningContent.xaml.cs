using System.Windows.Controls;

namespace ObvoFen.Views.UserControls
{
    /// <summary>
    /// Interaction logic for PSDrRunningContent.xaml
    /// </summary>
    public partial class PSDrRunningContent : UserControl
    {
        public PSDrRunningContent()
        {
            InitializeComponent();
        }
    }
}
