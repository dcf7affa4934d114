/*
 * Shows the startup dialog, where the user picks a UI language, starts the trial, registers or
 * quits. A true DialogResult means go on, either by starting the trial or after successful
 * registration, and Exit shuts the whole application down.
 */
using System.Windows;
using System.Windows.Controls;

namespace MultiWindowBrowser
{
    public partial class TrialWindow : Window
    {
        public TrialWindow(int startupCount)
        {
            InitializeComponent();
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ★実際に反映されている現在の言語(CurrentLanguage)でSelectedIndexを設定する
            if (((App)Application.Current).CurrentLanguage == "en")
            {
                // Only "en" selects index 1; every other current language falls back to index 0.
                LanguageComboBox.SelectedIndex = 1;
            }
            else
            {
                LanguageComboBox.SelectedIndex = 0;
            }
        }

        private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LanguageComboBox.SelectedItem is ComboBoxItem item)
            {
                // The item's Tag holds the culture name passed to App.ChangeLanguage; a missing or
                // empty Tag changes nothing.
                string? culture = item.Tag?.ToString();
                if (!string.IsNullOrEmpty(culture))
                {
                    ((App)Application.Current).ChangeLanguage(culture);
                }
            }
        }

        private void StartTrialButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Shutdown ends the application instead of returning a DialogResult to the caller.
            Application.Current.Shutdown();
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            var regWin = new RegistrationWindow();
            regWin.Owner = this;
            
            // Only a successful registration closes this dialog; cancelling returns the user here.
            if (regWin.ShowDialog() == true)
            {
                this.DialogResult = true;
                this.Close();
            }
        }
    }
}
