/*
 * Builds a bookmark tree from a Netscape-format HTML export by scanning matched tags in order and
 * tracking nesting with a stack of collections. Folder headings and links go into the current
 * collection, and a following list tag descends into the most recent folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace MultiWindowBrowser
{
    // ブラウザ（Edge / Chrome / Firefox）がエクスポートする Netscape 形式のブックマーク HTML を読む
    public static class HtmlBookmarkParser
    {
        /// <summary>
        /// One pattern matches list open, list close, folder heading and link tags; the named
        /// groups tell the cases apart, and Singleline lets a title span lines.
        /// </summary>
        private static readonly Regex TagRegex = new Regex(
            @"<DL\b[^>]*>|</DL\s*>|<H3\b[^>]*>(?<folder>.*?)</H3\s*>|<A\b[^>]*?\bHREF\s*=\s*""(?<href>[^""]*)""[^>]*>(?<title>.*?)</A\s*>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public static List<Bookmark> Parse(string filePath)
        {
            var root = new List<Bookmark>();
            var parents = new Stack<ICollection<Bookmark>>();
            ICollection<Bookmark> current = root;
            Bookmark? lastFolder = null; // 直後の <DL> がこのフォルダの中身
            int linkCount = 0;

            foreach (Match m in TagRegex.Matches(File.ReadAllText(filePath)))
            {
                if (m.Groups["folder"].Success)
                {
                    lastFolder = new Bookmark { Title = WebUtility.HtmlDecode(m.Groups["folder"].Value.Trim()), IsFolder = true };
                    current.Add(lastFolder);
                }
                else if (m.Groups["href"].Success)
                {
                    current.Add(new Bookmark
                    {
                        Title = WebUtility.HtmlDecode(m.Groups["title"].Value.Trim()),
                        Url = WebUtility.HtmlDecode(m.Groups["href"].Value)
                    });
                    linkCount++;
                }
                else if (m.Value.StartsWith("</"))
                {
                    if (parents.Count > 0) current = parents.Pop();
                }
                else
                {
                    // For example, H3 Work, then DL, then A, then /DL puts the link in Work's
                    // children and returns to the outer collection; a DL with no folder before it
                    // pushes the current collection but stays in it.
                    parents.Push(current);
                    if (lastFolder != null) current = lastFolder.Children;
                    lastFolder = null;
                }
            }

            // リンクが一つも無ければ空（呼び出し元が「見つからない」と表示）
            return linkCount > 0 ? root : new List<Bookmark>();
        }
    }
}
