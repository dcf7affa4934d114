/*
 * Loads and saves the list of browser profiles as indented JSON in profiles.json under
 * App.AppDataPath, and supplies the local blank page URL that new and migrated profiles start on.
 * LoadProfiles seeds six default profiles when the file is absent, and otherwise rewrites listed
 * start URLs and fills missing data folder names. It saves the file again only when it changed
 * something. GetSafeDataFolderName is the shared rule that turns a profile name into a data folder
 * name, and callers elsewhere use it when they rename or duplicate a profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace MultiWindowBrowser
{
    // プロファイル管理クラス
    public static class ProfileManager
    {
        /// <summary>
        /// Recomputed on each access, so it follows any change to App.AppDataPath.
        /// </summary>
        private static string FilePath => Path.Combine(App.AppDataPath, "profiles.json");

        public static string BlankPageUrl
        {
            get
            {
                // The copy shipped next to the executable is the source, and the copy under
                // AppDataPath is what profiles actually point at.
                string sourcePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "blank.html");
                string destPath = Path.Combine(App.AppDataPath, "blank.html");
                
                // AppDataPath が存在することを保証
                if (!Directory.Exists(App.AppDataPath))
                {
                    Directory.CreateDirectory(App.AppDataPath);
                }

                // ソースファイルがあれば、AppDataPath にコピー（更新日時が古い場合のみ）
                if (File.Exists(sourcePath))
                {
                    // Copies when the target is missing or older than the source, so an updated
                    // blank.html reaches existing installs. A target that is the same age or newer
                    // is left alone.
                    if (!File.Exists(destPath) || File.GetLastWriteTime(sourcePath) > File.GetLastWriteTime(destPath))
                    {
                        // Also creates AppDataPath as a side effect of the first read, which lets
                        // SaveProfiles write profiles.json there on first run.
                        File.Copy(sourcePath, destPath, true);
                    }
                }
                
                // AppDataPath 上のファイルを返す
                return "file:///" + destPath.Replace('\\', '/');
            }
        }

        /// <summary>
        /// Any exception while reading, parsing or re-saving an existing file is swallowed, and an
        /// empty list is returned. A file whose JSON is null also gives an empty list.
        /// </summary>
        public static List<Profile> LoadProfiles()
        {
            if (!File.Exists(FilePath))
            {
                var initialProfiles = new List<Profile>
                {
                    new Profile { Name = "User1", Url = BlankPageUrl, ViewName = "Window1", DataFolderName = "User1_Data", ConfiguredUrl = BlankPageUrl },
                    new Profile { Name = "User2", Url = BlankPageUrl, ViewName = "Window2", DataFolderName = "User2_Data", ConfiguredUrl = BlankPageUrl },
                    new Profile { Name = "User3", Url = BlankPageUrl, ViewName = "Window3", DataFolderName = "User3_Data", ConfiguredUrl = BlankPageUrl },
                    new Profile { Name = "User4", Url = BlankPageUrl, ViewName = "Window4", DataFolderName = "User4_Data", ConfiguredUrl = BlankPageUrl },
                    new Profile { Name = "User5", Url = BlankPageUrl, ViewName = "Window5", DataFolderName = "User5_Data", ConfiguredUrl = BlankPageUrl },
                    new Profile { Name = "User6", Url = BlankPageUrl, ViewName = "Window6", DataFolderName = "User6_Data", ConfiguredUrl = BlankPageUrl }
                };

                // BlankPageUrl has already been read while the list was built, so AppDataPath
                // exists before this write.
                SaveProfiles(initialProfiles);
                return initialProfiles;
            }

            try
            {
                string json = File.ReadAllText(FilePath);
                var profiles = JsonSerializer.Deserialize<List<Profile>>(json) ?? new List<Profile>();
                
                // ブランクページ設定への移行処理
                bool changed = false;
                // Because && binds tighter than ||, the last clause means the URL contains
                // blank.html but differs from the current path, for example after AppDataPath
                // moved.
                foreach (var p in profiles)
                {
                    // 厳密な指定：指定されたリストにあるURLだけ blank.html に書き換える
                    if (p.Url == "https://www.google.com" || 
                        p.Url == "https://www.yahoo.co.jp" ||
                        p.Url == "https://www.bing.com" ||
                        p.Url == "https://duckduckgo.com" ||
                        p.Url == "https://www.youtube.com" ||
                        p.Url == "https://en.wikipedia.org" ||
                        p.Url.Contains("blank.html") && p.Url != BlankPageUrl /* パスが古い場合 */)
                    {
                        p.Url = BlankPageUrl;
                        // ConfiguredUrl is reset together with Url so the two stay in step.
                        p.ConfiguredUrl = BlankPageUrl; 
                        changed = true;
                    }

                    // データフォルダ名が未保存のプロファイルは、プロファイル名から求めたフォルダを使う
                    if (string.IsNullOrEmpty(p.DataFolderName))
                    {
                        // Derives the folder with the same rule used by rename and duplicate. For
                        // example, a profile named "Bob" gets "Bob_Data".
                        p.DataFolderName = GetSafeDataFolderName(p.Name);
                        changed = true;
                    }
                }
                
                if (changed)
                {
                    SaveProfiles(profiles);
                }

                return profiles;
            }
            catch
            {
                return new List<Profile>();
            }
        }

        // フォルダ名として安全な文字列に変換する共通ロジック
        public static string GetSafeDataFolderName(string profileName)
        {
            // Strips every character that is invalid in a file name or a path, then appends
            // "_Data". For example, "a/b:c" becomes "abc_Data", and "" becomes "_Data".
            string invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            foreach (char c in invalidChars)
            {
                profileName = profileName.Replace(c.ToString(), "");
            }
            return $"{profileName}_Data";
        }

        public static void SaveProfiles(List<Profile> profiles)
        {
            var options = new JsonSerializerOptions { WriteIndented = true };
            string json = JsonSerializer.Serialize(profiles, options);
            // Overwrites the whole file and does not create the directory.
            File.WriteAllText(FilePath, json);
        }
    }
}
