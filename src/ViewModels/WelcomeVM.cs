/*
 * Holds a process-wide first-run flag for data reporting, plus the welcome page's view model. The
 * view model keeps the user's "show welcome" choice in a per-user registry value, and its save
 * command moves on to the test-running page.
 */
using Microsoft.Win32;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using ObvoFen.Models;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.UI.Navigation;
using IXVEVO.SupportFramework.UI.ViewModel;

namespace ObvoFen.ViewModels
{
    public static class DataReportingCheck
    {
        /// <summary>
        /// Starts as true and is read when tracking data is recorded; nothing shown here sets it to
        /// false.
        /// </summary>
        public static bool IsFirstRun { get; set; } = true;
    }

    public class WelcomeVM : ViewModelBase
    {
        private ICommand m_SaveCommand;

        /// <summary>
        /// The key path is built once per instance from CommonUtils values and is used under the
        /// current-user hive.
        /// </summary>
        private string _keyName = @"Software\" + CommonUtils.GetHPPath() + @"\HPSF\" + CommonUtils.AppName;
        
        public ICommand SaveCommand
        {
            get { return m_SaveCommand; }
            set { m_SaveCommand = value; }
        }

        public bool IsHideWelcome
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_keyName, false))
                    {
                        if (key == null)
                        {
                            return false;
                        }
                        // The stored value means "show welcome", so it is inverted here. A missing
                        // value defaults to "True", giving false, and a stored "False" returns
                        // true. Text that is not a boolean makes Convert throw, and the catch then
                        // returns false.
                        return !Convert.ToBoolean(key.GetValue("welcome", "True"));
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in get IsHideWelcome: " + ex.Message);
                    }
                }
                return false;
            }
            set
            {
                try
                {
                    // Opened writable and created when missing, so the first save succeeds; the
                    // using block disposes whichever key was obtained.
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(_keyName, true);
                    if (key == null)
                    {
                        key = Registry.CurrentUser.CreateSubKey(_keyName);
                    }

                    using (key)
                    {
                        // Stores the inverse of the property, so setting IsHideWelcome to true
                        // writes False.
                        key.SetValue("welcome", !value);
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in set IsHideWelcome: " + ex.Message);
                    }
                }
            }
        }

        public WelcomeVM()
        {
            SaveCommand = new RelayCommand(HandleSave);
        }

        private void HandleSave(object sender)
        {
            try
            {
                // The overlay is hidden before the test-running page is shown; the command
                // parameter is ignored.
                Navigator.SetOverlayVisibility(false);
                Navigator.NavigateToUserControl(CommonUtils.GetTestRunningPage());
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in HandleSave(): " + ex.Message);
                }
            }
        }
    }
}
