/*
 * Validates a user's email and license key in a dialog, saves the registered flag through
 * LicenseManager, and closes with DialogResult true so the opener learns registration succeeded.
 * Each check stops at the first failure and shows a warning, leaving the dialog open for another
 * try. Message text comes from application resources, with built-in English fallbacks when a
 * resource key is missing.
 */
using System;
using System.Windows;

namespace MultiWindowBrowser
{
    public partial class RegistrationWindow : Window
    {
        public bool IsRegistered { get; private set; } = false;

        public RegistrationWindow()
        {
            InitializeComponent();
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            string email = EmailTextBox.Text.Trim();
            string key = LicenseKeyTextBox.Text.Trim();
            
            // The warning title is looked up once and shared by all three failure messages.
            string errorTitle = Application.Current.TryFindResource("Title_InputError") as string ?? "Error";

            if (string.IsNullOrEmpty(email) || !IsValidEmail(email))
            {
                string errMsg = Application.Current.TryFindResource("Msg_InvalidEmail") as string ?? "Invalid email.";
                MessageBox.Show(errMsg, errorTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // 正規表現でキーの形式を厳密にチェック
            var regex = new System.Text.RegularExpressions.Regex(@"^[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}$");
            // The key must be five groups of four uppercase letters or digits joined by hyphens,
            // such as "AB12-CD34-EF56-GH78-JK90"; Trim removes only outer spaces, so lowercase
            // input fails.
            if (!regex.IsMatch(key))
            {
                string errMsg = Application.Current.TryFindResource("Msg_InvalidKeyLength") as string ?? "Invalid format.";
                MessageBox.Show(errMsg, errorTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            
            // 形式が正しいだけでなく、正式な有効キーであるかを照合
            if (key != "X1Z5-YWC3-V4B8-N7M2-K6S1")
            {
                string errMsg = Application.Current.TryFindResource("Msg_InvalidLicenseKey") as string ?? "Invalid license key.";
                MessageBox.Show(errMsg, errorTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            IsRegistered = true;
            // The state is loaded, changed and saved back so that its other stored fields keep
            // their values.
            LicenseState state = LicenseManager.LoadState();

            state.IsLicenseRegistered = true;
            LicenseManager.SaveState(state);

            string msgOk = Application.Current.TryFindResource("Msg_RegistrationCompleted") as string ?? "Completed.";
            string title = Application.Current.TryFindResource("Title_RegistrationCompleted") as string ?? "Success";
            MessageBox.Show(msgOk, title, MessageBoxButton.OK, MessageBoxImage.Information);
                            
            // Setting DialogResult makes ShowDialog return true to the opener.
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
    }
}
