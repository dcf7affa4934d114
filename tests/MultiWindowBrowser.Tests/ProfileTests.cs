/*
 * Round-trips a profile's bookmark tree through SaveBookmarks and LoadBookmarks and checks that
 * folder nesting, child order and URLs survive.
 */
using System.Linq;
using Xunit;

namespace MultiWindowBrowser.Tests
{
    public class ProfileTests
    {
        public ProfileTests()
        {
            // Called only for its side effect: App.AppDataPath points at a fresh folder, so
            // bookmarks saved by other tests cannot be loaded here.
            App.NewAppDataPath();
        }

        [Fact]
        public void SaveBookmarks_ThenLoadBookmarks_KeepsFolderWithChildrenInOrder()
        {
            var folder = new Bookmark { Title = "News", IsFolder = true };
            folder.Children.Add(new Bookmark { Title = "First", Url = "https://one.example/" });
            folder.Children.Add(new Bookmark { Title = "Second", Url = "https://two.example/" });
            var profile = new Profile { Name = "P", DataFolderName = "P_Data" };
            profile.Bookmarks.Add(folder);
            profile.Bookmarks.Add(new Bookmark { Title = "Top", Url = "https://top.example/" });
            profile.SaveBookmarks();

            // A separate Profile with the same DataFolderName forces the load to read from disk
            // instead of reusing the in-memory list.
            var loaded = new Profile { Name = "P", DataFolderName = "P_Data" };
            loaded.LoadBookmarks();

            Assert.Equal(new[] { "News", "Top" }, loaded.Bookmarks.Select(b => b.Title));
            Assert.True(loaded.Bookmarks[0].IsFolder);
            Assert.Equal(new[] { "First", "Second" }, loaded.Bookmarks[0].Children.Select(b => b.Title));
            Assert.Equal("https://two.example/", loaded.Bookmarks[0].Children[1].Url);
        }
    }
}
