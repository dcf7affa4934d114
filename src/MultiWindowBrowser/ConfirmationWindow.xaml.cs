/*
 * Shows a message under a given title; clicking Yes sets DialogResult to true, which closes the
 * dialog and is what ShowDialog returns.
 */
using System.Windows;

namespace MultiWindowBrowser
{
    /// <summary>
    /// はい／いいえの確認ダイアログ
    /// </summary>
    public partial class ConfirmationWindow : Window
    {
        public ConfirmationWindow(string message, string title)
        {
            InitializeComponent();
            Title = title;
            MessageTextBlock.Text = message;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
