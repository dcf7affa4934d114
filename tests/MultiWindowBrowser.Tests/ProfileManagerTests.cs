/*
 * Tests how ProfileManager loads, repairs and saves the profile list kept as profiles.json in
 * App.AppDataPath. A missing file gives six default users on BlankPageUrl. Listed start pages and
 * an old blank-page file path become BlankPageUrl and are written back. A missing DataFolderName
 * is filled in from the name, and an unreadable file gives an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MultiWindowBrowser.Tests
{
    public class ProfileManagerTests
    {
        private readonly string _dataPath = App.NewAppDataPath();

        [Fact]
        public void LoadProfiles_WithoutFile_CreatesAndSavesSixUsersOnBlankPage()
        {
            var profiles = ProfileManager.LoadProfiles();

            Assert.Equal(new[] { "User1", "User2", "User3", "User4", "User5", "User6" }, profiles.Select(p => p.Name));
            Assert.All(profiles, p => Assert.Equal(ProfileManager.BlankPageUrl, p.Url));
            Assert.Equal("User6_Data", profiles[5].DataFolderName);
            // The second load reads whatever the first one left on disk and must still give six
            // users.
            Assert.Equal(6, ProfileManager.LoadProfiles().Count);
        }

        [Fact]
        public void LoadProfiles_MovesListedStartPagesAndOldBlankPathToBlankPage_AndSavesBack()
        {
            // Only the Google URL is expected to be replaced, while C's example.com URL must
            // survive, so the test tells a listed start page apart from a blanket reset.
            ProfileManager.SaveProfiles(new List<Profile>
            {
                new Profile { Name = "A", Url = "https://www.google.com", ConfiguredUrl = "https://www.google.com" },
                new Profile { Name = "B", Url = "file:///C:/Old/blank.html" },
                new Profile { Name = "C", Url = "https://example.com/", ConfiguredUrl = "https://example.com/" }
            });

            var profiles = ProfileManager.LoadProfiles();

            Assert.Equal(ProfileManager.BlankPageUrl, profiles[0].Url);
            Assert.Equal(ProfileManager.BlankPageUrl, profiles[0].ConfiguredUrl);
            Assert.Equal(ProfileManager.BlankPageUrl, profiles[1].Url);
            Assert.Equal("https://example.com/", profiles[2].Url);
            Assert.Equal("https://example.com/", profiles[2].ConfiguredUrl);
            // Reading the raw file shows the repaired URLs were saved back, not just changed in
            // memory.
            string saved = File.ReadAllText(Path.Combine(_dataPath, "profiles.json"));
            Assert.DoesNotContain("google", saved);
            Assert.DoesNotContain("Old/blank.html", saved);
        }

        [Fact]
        public void LoadProfiles_ProfileWithoutDataFolderName_GetsTheFolderNamedAfterIt()
        {
            ProfileManager.SaveProfiles(new List<Profile> { new Profile { Name = "Work", Url = "https://example.com/" } });

            Assert.Equal("Work_Data", ProfileManager.LoadProfiles()[0].DataFolderName);
        }

        [Fact]
        public void LoadProfiles_UnreadableFile_GivesEmptyList()
        {
            File.WriteAllText(Path.Combine(_dataPath, "profiles.json"), "{ not json");

            Assert.Empty(ProfileManager.LoadProfiles());
        }

        [Fact]
        public void GetSafeDataFolderName_DropsInvalidCharactersAndAppendsDataSuffix()
        {
            Assert.Equal("Work_Data", ProfileManager.GetSafeDataFolderName("Work"));
            // The slash and the NUL character are both invalid in file names and are removed,
            // which leaves "ab" before the suffix.
            Assert.Equal("ab_Data", ProfileManager.GetSafeDataFolderName("a/b\0"));
        }
    }
}
