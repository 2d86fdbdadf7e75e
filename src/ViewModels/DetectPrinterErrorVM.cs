/*
 * Clears the first-run reporting flag every time it is built; in silent mode it then ends the
 * application with exit code 0 and does nothing else.
 */
using System.Security.Policy;
using IXVEVO.SupportFramework.UI.Navigation;
using ObvoFen.Models;
using ObvoFen.Views.UserControls;
using ObvoFen.Views.Controls;
using System.Windows.Controls;
using ObvoFen.Views.Overlays;
using IXVEVO.SupportFramework;
using Util = IXVEVO.SupportFramework.Common.Utilities;
using System.Windows;
using System.Windows.Threading;
using IXVEVO.SupportFramework.UI.ViewModel;
using ObvoFen.Properties;

namespace ObvoFen.ViewModels
{
    class DetectPrinterErrorVM
    {
        public DetectPrinterErrorVM()
        {            
            // Cleared before the silent-mode check, so the flag is reset even when the application
            // shuts down.
            DataReportingCheck.IsFirstRun = false;
            if(CommandLineParser.IsSilentMode)
            {
                Application.Current.Shutdown(0);
                return;
            }
        }
    }    
}
