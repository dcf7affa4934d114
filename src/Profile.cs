/*
 * Holds one browser profile's settings, stored as JSON, with the default values used when a field
 * is missing. Bookmarks and the display text are excluded from that JSON: bookmarks are read from
 * and written to bookmarks.json in the profile's own folder under App.AppDataPath, and ToString
 * adds the window names when they are set.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MultiWindowBrowser
{
    public class Profile
    {
        public string Name { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
        public string ViewName { get; set; } = string.Empty; // ウィンドウ毎の名称 (ラベル名として使用)
        public string DataFolderName { get; set; } = string.Empty;

        public string ConfiguredUrl { get; set; } = string.Empty;
        public bool HideMenuBarInFullScreen { get; set; } = false;
        public bool IsForceVideoMaximizeEnabled { get; set; } = false;
        public bool IsUrlBarVisible { get; set; } = true;

        /// <summary>
        /// Not part of the profile JSON; filled by LoadBookmarks and written by SaveBookmarks.
        /// </summary>
        [JsonIgnore]
        public List<Bookmark> Bookmarks { get; set; } = new List<Bookmark>();
        [JsonIgnore]
        public string WindowNamesForDisplay { get; set; } = string.Empty;

        /// <summary>
        /// An empty DataFolderName leaves Bookmarks unchanged; a missing file, unreadable file, bad
        /// JSON or a JSON null all give an empty list.
        /// </summary>
        public void LoadBookmarks()
        {
            if (string.IsNullOrEmpty(DataFolderName)) return;
            string folderPath = Path.Combine(App.AppDataPath, DataFolderName);
            string filePath = Path.Combine(folderPath, "bookmarks.json");
            if (File.Exists(filePath))
            {
                try
                {
                    string json = File.ReadAllText(filePath);
                    Bookmarks = JsonSerializer.Deserialize<List<Bookmark>>(json) ?? new List<Bookmark>();
                }
                catch
                {
                    Bookmarks = new List<Bookmark>();
                }
            }
            else
            {
                Bookmarks = new List<Bookmark>();
            }
        }

        /// <summary>
        /// Creates the profile folder if needed and replaces the whole file; exceptions from
        /// writing are not caught here.
        /// </summary>
        public void SaveBookmarks()
        {
            if (string.IsNullOrEmpty(DataFolderName)) return;
            string folderPath = Path.Combine(App.AppDataPath, DataFolderName);
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            string filePath = Path.Combine(folderPath, "bookmarks.json");
            var options = new JsonSerializerOptions { WriteIndented = true };
            string json = JsonSerializer.Serialize(Bookmarks, options);
            File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// For example, Name "User1" with WindowNamesForDisplay "Window2" gives "User1 (Window2)";
        /// with empty window names only "User1" is returned.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(WindowNamesForDisplay))
            {
                return $"{Name} ({WindowNamesForDisplay})";
            }
            return Name;
        }
    }
}
