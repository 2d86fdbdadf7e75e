/*
 * Builds a modal WPF dialog in place of the system message box, so each button can have its own
 * caption and its own callback. A local helper makes each button; its click handler stores the
 * button's result and callback and closes the window. The stored callback runs only after
 * ShowDialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.SupportFramework.UI.Utilities
{
    public static class MessageBox
    {
        /// <summary>
        /// Shows a modal dialog with the buttons of the given kind, labelled with the given texts
        /// (an empty text keeps the usual one). After the dialog closes, the action of the button
        /// that was clicked runs with its result; closing the dialog by other means is cancel.
        /// </summary>
        public static void Show(string message, string title, MessageBoxButton button, MessageBoxImage image,
            Action<object> okAction, Action<object> yesAction, Action<object> noAction, Action<object> cancelAction,
            string okText, string yesText, string noText, string cancelText)
        {
            Window dialog = new Window { Title = title, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // These defaults stand when the window is closed without a button click, for example
            // from the title bar. Then cancelAction runs with Cancel, even for the OK and YesNo
            // kinds, which have no Cancel button.
            MessageBoxResult result = MessageBoxResult.Cancel;
            Action<object> chosen = cancelAction;

            void AddButton(MessageBoxResult buttonResult, string text, string usualText, Action<object> action)
            {
                Button b = new Button { Content = string.IsNullOrEmpty(text) ? usualText : text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0), Padding = new Thickness(8, 2, 8, 2) };
                // The handler writes to the outer locals, so the values it stores are the ones
                // read after the dialog closes.
                b.Click += (sender, e) => { result = buttonResult; chosen = action; dialog.Close(); };
                buttons.Children.Add(b);
            }

            // The three checks add buttons left to right. OKCancel passes the first and third
            // checks and gives OK then Cancel; YesNoCancel passes the second and third and gives
            // Yes, No, Cancel.
            if (button == MessageBoxButton.OK || button == MessageBoxButton.OKCancel)
            {
                AddButton(MessageBoxResult.OK, okText, "OK", okAction);
            }
            if (button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel)
            {
                AddButton(MessageBoxResult.Yes, yesText, "Yes", yesAction);
                AddButton(MessageBoxResult.No, noText, "No", noAction);
            }
            if (button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel)
            {
                AddButton(MessageBoxResult.Cancel, cancelText, "Cancel", cancelAction);
            }

            StackPanel content = new StackPanel { Margin = new Thickness(16) };
            content.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(0, 0, 0, 16) });
            content.Children.Add(buttons);
            dialog.Content = content;
            dialog.ShowDialog();
            // A null callback for the chosen button is skipped, so nothing runs.
            chosen?.Invoke(result);
        }
    }
}
