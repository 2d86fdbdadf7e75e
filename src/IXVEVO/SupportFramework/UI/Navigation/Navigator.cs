using System;
using System.Windows.Controls;

namespace IXVEVO.SupportFramework.UI.Navigation
{
    /// <summary>
    /// Tells the main window which page and overlay to show; the value travels as the sender.
    /// </summary>
    public static class Navigator
    {
        public static event EventHandler NavigationUpdated;
        public static event EventHandler OverlayVisibilityChanged;
        public static event EventHandler OverlayContentChanged;

        public static void NavigateToUserControl(UserControl userControl)
        {
            NavigationUpdated?.Invoke(userControl, EventArgs.Empty);
        }

        public static void SetOverlayVisibility(bool isVisible)
        {
            OverlayVisibilityChanged?.Invoke(isVisible, EventArgs.Empty);
        }
    }
}
