/*
 * Stands in for the application's App class in tests and gives each caller a new empty data folder
 * under the system temp directory.
 */
using System;
using System.IO;
using Xunit;

// App.AppDataPath を共有するため、テストは順に実行する
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiWindowBrowser
{
    // テスト用の App：AppDataPath はテストごとに新しい一時フォルダ
    public static class App
    {
        public static string AppDataPath { get; set; } = string.Empty;

        public static string NewAppDataPath()
        {
            // A new GUID on each call keeps the folders of different tests apart.
            AppDataPath = Path.Combine(Path.GetTempPath(), "MultiWindowBrowser.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(AppDataPath);
            return AppDataPath;
        }
    }
}
