/*
 * Fills an about dialog with the app's assembly version, a fixed WebView2 version text and the
 * installed WebView2 runtime version, and closes it when OK is pressed.
 */
using System;
using System.Reflection;
using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace MultiWindowBrowser
{
    public partial class VersionWindow : Window
    {
        public VersionWindow()
        {
            InitializeComponent();

            // アセンブリのバージョンをC#から設定
            var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            if (assemblyVersion != null)
            {
                VersionTextBlock.Text = $"{assemblyVersion.Major}.{assemblyVersion.Minor}.{assemblyVersion.Build}";
            }
            else
            {
                VersionTextBlock.Text = "1.6.5"; 
            }

            WebView2VersionTextBlock.Text = "1.0.4129.50";

            try
            {
                // An empty result shows "Not Found", while a thrown exception, such as when no
                // runtime is present, shows "Not Installed".
                string version = CoreWebView2Environment.GetAvailableBrowserVersionString();
                WebView2RuntimeTextBlock.Text = string.IsNullOrEmpty(version) ? "Not Found" : version;
            }
            catch
            {
                WebView2RuntimeTextBlock.Text = "Not Installed";
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
