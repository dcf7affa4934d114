/*
 * A node of the bookmark tree, either a link or a folder holding children, with change
 * notification so that bound views refresh.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MultiWindowBrowser
{
    // ブックマーク（リンクまたはフォルダ）
    public class Bookmark : INotifyPropertyChanged
    {
        private string _title = string.Empty;
        private string _url = string.Empty;
        private bool _isExpanded;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string Title
        {
            get => _title;
            set { _title = value; OnPropertyChanged(); }
        }

        public string Url
        {
            get => _url;
            set { _url = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// IsFolder and the Children collection raise no change notification when reassigned; only
        /// Title, Url and IsExpanded do.
        /// </summary>
        public bool IsFolder { get; set; }

        public ObservableCollection<Bookmark> Children { get; set; } = new ObservableCollection<Bookmark>();

        // ツリー表示で展開されているか
        public bool IsExpanded
        {
            get => _isExpanded;
            set { _isExpanded = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter reports itself
        /// without a string literal.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
