/*
 * Tests that HtmlBookmarkParser turns a Netscape-style bookmark export into a Bookmark tree, and
 * that a file holding only an empty folder yields nothing. WriteFile puts the HTML into this
 * instance's fresh data folder, and Parse then reads it back by path.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace MultiWindowBrowser.Tests
{
    public class HtmlBookmarkParserTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and the
        /// fixed file name never collides.
        /// </summary>
        private readonly string _dataPath = App.NewAppDataPath();

        private string WriteFile(string html)
        {
            string path = Path.Combine(_dataPath, "bookmarks.html");
            File.WriteAllText(path, html);
            return path;
        }

        [Fact]
        public void Parse_NestedFolders_GivesTreeWithDecodedTitles()
        {
            // The input mixes upper and lower case tags, entity-encoded titles and URLs, extra
            // attributes and a nested folder, so the asserts cover decoding, case handling and
            // nesting.
            string path = WriteFile(@"<!DOCTYPE NETSCAPE-Bookmark-file-1>
<META HTTP-EQUIV=""Content-Type"" CONTENT=""text/html; charset=UTF-8"">
<TITLE>Bookmarks</TITLE>
<H1>Bookmarks</H1>
<DL><p>
    <DT><H3 ADD_DATE=""1"" PERSONAL_TOOLBAR_FOLDER=""true"">Bar &amp; Tools</H3>
    <DL><p>
        <DT><A HREF=""https://a.example/?x=1&amp;y=2"" ADD_DATE=""1"">A &lt;1&gt;</A>
        <DT><H3>Inner</H3>
        <DL><p>
            <DT><a href=""https://b.example/"">B</a>
        </DL><p>
        <DT><A HREF=""https://c.example/"">C</A>
    </DL><p>
    <DT><A HREF=""https://top.example/"" ICON=""data:image/png;base64,AAA="">Top</A>
</DL><p>");

            var result = HtmlBookmarkParser.Parse(path);

            Assert.Equal(new[] { "Bar & Tools", "Top" }, result.Select(b => b.Title));
            var bar = result[0];
            Assert.True(bar.IsFolder);
            Assert.Equal(new[] { "A <1>", "Inner", "C" }, bar.Children.Select(b => b.Title));
            Assert.Equal("https://a.example/?x=1&y=2", bar.Children[0].Url);
            Assert.True(bar.Children[1].IsFolder);
            Assert.Equal("https://b.example/", Assert.Single(bar.Children[1].Children).Url);
            Assert.Equal("https://top.example/", result[1].Url);
            Assert.False(result[1].IsFolder);
        }

        [Fact]
        public void Parse_FileWithoutLinks_GivesEmptyList()
        {
            // Parse must drop an empty folder instead of keeping it as a folder with no children.
            string path = WriteFile("<H1>Bookmarks</H1>\n<DL><p>\n<DT><H3>Empty</H3>\n<DL><p>\n</DL><p>\n</DL><p>");

            Assert.Empty(HtmlBookmarkParser.Parse(path));
        }
    }
}
