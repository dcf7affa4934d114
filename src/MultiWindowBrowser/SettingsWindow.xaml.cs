/*
 * Modal dialog for editing a browser view's URL, its name and three display flags. The constructor
 * fills the controls from the caller's current values. Apply copies the control values back into
 * the read-only properties and sets DialogResult to true, while Cancel sets it to false. Callers
 * should read the properties only after a true result, since they otherwise keep their defaults.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MultiWindowBrowser
{
    public partial class SettingsWindow : Window
    {
        public bool IsHideMenuBarInFullScreen { get; private set; }
        public bool IsForceVideoMaximize { get; private set; }
        public bool IsUrlBarVisible { get; private set; }
        public string Url { get; private set; } = string.Empty;
        public string ViewName { get; private set; } = string.Empty;

        public SettingsWindow(string title, string currentUrl, string currentViewName, bool isHideMenuBarInFullScreen, bool isForceVideoMaximize, bool isUrlBarVisible)
        {
            InitializeComponent();

            // Falls back to "Preferences" when the resource is not a string.
            string prefTitle = this.FindResource("Title_Settings") as string ?? "Preferences";
            this.Title = $"{prefTitle} - {title}";

            UrlTextBox.Text = currentUrl;
            ViewNameTextBox.Text = currentViewName;
            HideMenuBarInFullScreenCheckBox.IsChecked = isHideMenuBarInFullScreen;
            ForceVideoMaximizeCheckBox.IsChecked = isForceVideoMaximize;
            IsUrlBarVisibleCheckBox.IsChecked = isUrlBarVisible;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Url = UrlTextBox.Text.Trim();
            
            // Trimming comes first, so " JavaScript:…" is also caught and replaced with a blank
            // page.
            if (Url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                Url = "about:blank";
            }

            ViewName = ViewNameTextBox.Text;
            IsHideMenuBarInFullScreen = HideMenuBarInFullScreenCheckBox.IsChecked ?? false;
            IsForceVideoMaximize = ForceVideoMaximizeCheckBox.IsChecked ?? false;
            // A null check state counts as unchecked for the other two flags, but the URL bar
            // stays visible.
            IsUrlBarVisible = IsUrlBarVisibleCheckBox.IsChecked ?? true;

            // ShowDialog returns this value to the caller.
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
