/*
 * Holds the saved application state and reads or writes it as indented JSON in the app data
 * folder; the generic Load and Save also serve other state files. Load never throws: a missing,
 * unreadable or invalid file yields a new object with the property defaults.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Windows;

namespace MultiWindowBrowser
{
    // アプリケーション全体の保存状態（ウィンドウ、レイアウト、言語、テーマ、各ビュー）
    public class AppState
    {
        public double WindowTop { get; set; } = 100;
        public double WindowLeft { get; set; } = 100;
        public double WindowWidth { get; set; } = 1280;
        public double WindowHeight { get; set; } = 800;
        public WindowState WindowState { get; set; } = WindowState.Normal;
        public int LayoutScreens { get; set; } = 2;
        public string? Language { get; set; }
        public string? Theme { get; set; }

        // ビューごとの状態（インデックス = ビュー番号 - 1）
        public List<string> ViewUrls { get; set; } = new List<string>();
        public List<string> ViewNames { get; set; } = new List<string>();
        public List<string> ViewProfileDataFolders { get; set; } = new List<string>();
        public List<string> ConfiguredUrls { get; set; } = new List<string>();
        public List<bool> HideMenuBarInFullScreen { get; set; } = new List<bool>();
        public List<bool> ForceVideoMaximize { get; set; } = new List<bool>();
        public List<bool> IsUrlBarVisible { get; set; } = new List<bool>();

        // 使用中で削除できなかったデータフォルダ（次回起動時に削除）
        public List<string> PendingDeletionFolders { get; set; } = new List<string>();
    }

    public static class AppStateManager
    {
        public static AppState LoadState() => Load<AppState>("appstate.json");

        public static void SaveState(AppState state) => Save("appstate.json", state);

        // App.AppDataPath 直下の JSON ファイルを読む（無い・読めない場合は新規）
        internal static T Load<T>(string fileName) where T : new()
        {
            try
            {
                string json = File.ReadAllText(Path.Combine(App.AppDataPath, fileName));
                // Deserialize returns null for the JSON literal null, which also falls back to new
                // T().
                return JsonSerializer.Deserialize<T>(json) ?? new T();
            }
            catch
            {
                // Any failure, including a missing file or malformed JSON, is swallowed here, so
                // callers cannot tell a fresh default from a lost file.
                return new T();
            }
        }

        internal static void Save<T>(string fileName, T value)
        {
            var options = new JsonSerializerOptions { WriteIndented = true };
            string json = JsonSerializer.Serialize(value, options);
            // Unlike Load, write errors are not caught and reach the caller; the file is
            // overwritten whole.
            File.WriteAllText(Path.Combine(App.AppDataPath, fileName), json);
        }
    }
}
