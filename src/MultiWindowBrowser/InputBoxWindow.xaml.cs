/*
 * Prompts for text prefilled with a default; InputText is set only when OK is clicked, so after
 * any other close it stays empty rather than holding the default.
 */
using System.Windows;

namespace MultiWindowBrowser
{
    /// <summary>
    /// 文字列を入力するダイアログ
    /// </summary>
    public partial class InputBoxWindow : Window
    {
        public string InputText { get; private set; } = string.Empty;

        public InputBoxWindow(string prompt, string defaultText, string title)
        {
            InitializeComponent();
            Title = title;
            PromptTextBlock.Text = prompt;
            InputTextBox.Text = defaultText;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            InputText = InputTextBox.Text;
            DialogResult = true;
        }
    }
}
