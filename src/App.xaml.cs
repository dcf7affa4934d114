/*
 * Starts the app: ensures the data folder exists, retries deleting data folders queued in the
 * saved state, and restores the saved language and theme. While no license is registered, it
 * counts the startup and shows a trial dialog, and ends the app if that dialog does not return
 * true. Language and theme switch by swapping one merged resource dictionary in place. A theme
 * change is also pushed to the main window and saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace MultiWindowBrowser
{
    public partial class App : Application
    {
        // データフォルダ（プロファイル、ブックマーク、状態、ライセンス）
        public static string AppDataPath { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MultiWindowBrowser");

        // シェアウェア版：ライセンス登録まで試用版として動作する
        public static bool IsSharewareMode => true;

        /// <summary>
        /// The culture code last applied; ChangeLanguage loads Resources/Strings.{code}.xaml, so
        /// "ja" maps to Resources/Strings.ja.xaml.
        /// </summary>
        public string CurrentLanguage { get; private set; } = "ja";
        public string CurrentTheme { get; private set; } = "Light";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Directory.CreateDirectory(AppDataPath);

            // 前回削除できなかったデータフォルダの削除を再試行（失敗したものは残す）
            var state = AppStateManager.LoadState();
            // Iterates a copy because folders are removed from the same list inside the loop; a
            // folder that no longer exists counts as done and is dropped.
            foreach (string folder in state.PendingDeletionFolders.ToList())
            {
                try
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                    state.PendingDeletionFolders.Remove(folder);
                }
                catch (Exception)
                {
                    // まだ使用中：次回の起動で再試行
                }
            }
            AppStateManager.SaveState(state);

            // Null means no saved choice, so the Japanese strings and the Light theme are used.
            ChangeLanguage(state.Language ?? "ja");
            ApplyTheme(state.Theme ?? "Light");

            var license = LicenseManager.LoadState();
            if (IsSharewareMode && !license.IsLicenseRegistered)
            {
                // The count is raised and saved before the dialog opens, so each startup is
                // recorded even if the user then quits.
                license.StartupCount++;
                LicenseManager.SaveState(license);
                if (new TrialWindow(license.StartupCount).ShowDialog() != true)
                {
                    Shutdown();
                    return;
                }
            }

            // 試用版ウィンドウが閉じても終了しないよう、メインウィンドウ表示後に終了モードを切り替える
            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();
        }

        public void ChangeLanguage(string culture)
        {
            ReplaceDictionary("Resources/Strings.", $"Resources/Strings.{culture}.xaml");
            CurrentLanguage = culture;
        }

        public void ChangeTheme(string themeName)
        {
            ApplyTheme(themeName);
            if (MainWindow is MainWindow mainWindow)
            {
                mainWindow.UpdateThemeForViews(themeName);
                mainWindow.ApplyTitleBarTheme(themeName);
            }

            // プロファイル切り替え時に BrowserView が読むため保存しておく
            var state = AppStateManager.LoadState();
            state.Theme = themeName;
            AppStateManager.SaveState(state);
        }

        private void ApplyTheme(string themeName)
        {
            ReplaceDictionary("Themes/", $"Themes/{themeName}.xaml");
            CurrentTheme = themeName;
        }

        // Source が prefix で始まる辞書（App.xaml で宣言）を新しい辞書に置き換える
        private void ReplaceDictionary(string prefix, string source)
        {
            var dictionaries = Resources.MergedDictionaries;
            // First throws if no merged dictionary's Source starts with the prefix. Replacing by
            // index keeps the dictionary's position, so its lookup precedence among the merged
            // dictionaries is unchanged.
            int index = dictionaries.IndexOf(dictionaries.First(d => d.Source != null && d.Source.OriginalString.StartsWith(prefix)));
            dictionaries[index] = new ResourceDictionary { Source = new Uri(source, UriKind.Relative) };
        }
    }
}
