/*
 * Backs a window that edits a profile's bookmark tree: a root list of Bookmark items whose folders
 * hold their own Children collections, shown in a TreeView and changed by buttons, a folder menu,
 * drag and drop, and CSV or HTML import. Most edits first call FindParentCollection to locate the
 * collection holding an item, then move, insert or remove within it. The current selection in
 * _selectedBookmark drives which controls UpdateUIState enables, and _draggedBookmark is set only
 * while a drag is running. On closing, the root list is written back to the profile and saved.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Text;
using System.Linq;
using Microsoft.Win32;

namespace MultiWindowBrowser
{
    public partial class BookmarkManagerWindow : Window
    {
        /// <summary>
        /// The profile being edited; its Bookmarks list is replaced with the window's root
        /// collection when the window closes.
        /// </summary>
        private Profile _profile;
        /// <summary>
        /// Tree selection as reported by SelectedItemChanged; null when nothing is selected or
        /// after a delete, and every button handler checks it first.
        /// </summary>
        private Bookmark? _selectedBookmark;

        /// <summary>
        /// Root level of the tree; folders nest below it through their Children collections.
        /// </summary>
        public ObservableCollection<Bookmark> Bookmarks { get; set; }

        // D&D用
        private System.Windows.Point _startPoint;
        /// <summary>
        /// Set only for the duration of DoDragDrop, so the DragOver and Drop handlers read the
        /// source from here rather than from the drag data.
        /// </summary>
        private Bookmark? _draggedBookmark;

        /// <summary>
        /// Root order and membership changes reach the profile only in OnClosing.
        /// </summary>
        public BookmarkManagerWindow(Profile profile)
        {
            InitializeComponent();
            _profile = profile;
            
            // コピーして編集用にする（保存時に反映するため）
            Bookmarks = new ObservableCollection<Bookmark>(_profile.Bookmarks); 
            BookmarkTreeView.ItemsSource = Bookmarks;

            // Nothing is selected yet, so this disables the editing controls and clears the text
            // boxes.
            UpdateUIState();
        }

        private void UpdateUIState()
        {
            bool isSelected = _selectedBookmark != null;
            TitleTextBox.IsEnabled = isSelected;
            // The short-circuit makes the null-forgiving dereference reach only a non-null
            // selection; folders keep the URL box disabled because they have no URL to edit.
            UrlTextBox.IsEnabled = isSelected && !_selectedBookmark!.IsFolder;
            UpdateButton.IsEnabled = isSelected;
            UpButton.IsEnabled = isSelected;
            DownButton.IsEnabled = isSelected;
            DeleteButton.IsEnabled = isSelected;
            MoveToFolderButton.IsEnabled = isSelected;
            AddFolderButton.IsEnabled = true; // フォルダ追加は常に可能

            if (!isSelected)
            {
                TitleTextBox.Text = "";
                UrlTextBox.Text = "";
            }
        }

        private void BookmarkTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A selected item that is not a Bookmark also becomes null here, which clears the edit
            // fields through UpdateUIState.
            _selectedBookmark = e.NewValue as Bookmark;
            if (_selectedBookmark != null)
            {
                TitleTextBox.Text = _selectedBookmark.Title;
                UrlTextBox.Text = _selectedBookmark.Url;
            }
            UpdateUIState();
        }

        /// <summary>
        /// Changes are written only on this click, so text typed and then left by selecting another
        /// item is lost; a folder's URL is never overwritten.
        /// </summary>
        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedBookmark != null)
            {
                _selectedBookmark.Title = TitleTextBox.Text;
                if (!_selectedBookmark.IsFolder)
                {
                    _selectedBookmark.Url = UrlTextBox.Text;
                }
            }
        }

        // 選択アイテムの親コレクションを見つける再帰メソッド
        private (ObservableCollection<Bookmark>? collection, int index) FindParentCollection(ObservableCollection<Bookmark> collection, Bookmark target)
        {
            // Checks the current level before descending, depth first, so the first match wins.
            // Example: root [A, F{B, C}] with target C gives -1 at root, A is skipped as a
            // non-folder, then F.Children yields (F.Children, 1). Returns (null, -1) when the item
            // is nowhere in the tree.
            int index = collection.IndexOf(target);
            if (index != -1)
            {
                return (collection, index);
            }

            foreach (var item in collection)
            {
                if (item.IsFolder)
                {
                    var result = FindParentCollection(item.Children, target);
                    if (result.collection != null) return result;
                }
            }
            return (null, -1);
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedBookmark != null)
            {
                var (parent, index) = FindParentCollection(Bookmarks, _selectedBookmark);
                // Index 0 is already first, so nothing moves; for example index 2 moves to 1
                // within the same parent, never across folders.
                if (parent != null && index > 0)
                {
                    parent.Move(index, index - 1);
                }
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
             if (_selectedBookmark != null)
            {
                var (parent, index) = FindParentCollection(Bookmarks, _selectedBookmark);
                // The last position is Count - 1; with three siblings, only indexes 0 and 1 can
                // move down.
                if (parent != null && index < parent.Count - 1)
                {
                    parent.Move(index, index + 1);
                }
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedBookmark != null)
            {
                string message;
                if (_selectedBookmark.IsFolder)
                {
                    string langMsg = Application.Current.TryFindResource("Msg_ConfirmDeleteFolder") as string ?? "Delete this folder and all its contents?";
                    message = $"{langMsg}\n'{_selectedBookmark.Title}'";
                }
                else
                {
                    string langMsg = Application.Current.TryFindResource("Msg_ConfirmDeleteBookmark") as string ?? "Delete this?";
                    message = $"{langMsg}\n'{_selectedBookmark.Title}'";
                }
                
                string langConfirmTitle = Application.Current.TryFindResource("Title_Confirm") as string ?? "Confirm";
                    
                // Nothing changes unless the user answers Yes; the localized texts fall back to
                // the English literals when the resource is missing.
                if (MessageBox.Show(message, langConfirmTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    var (parent, _) = FindParentCollection(Bookmarks, _selectedBookmark);
                    if (parent != null)
                    {
                        // A folder's contents live in its Children, so removing the folder drops
                        // its whole subtree.
                        parent.Remove(_selectedBookmark);
                        _selectedBookmark = null; // 選択解除
                        UpdateUIState();
                    }
                }
            }
        }

        private void AddFolderButton_Click(object sender, RoutedEventArgs e)
        {
            string defaultName = Application.Current.TryFindResource("Default_NewFolder") as string ?? "New Folder";
            var newFolder = new Bookmark { Title = defaultName, IsFolder = true };
            
            // 選択中のアイテムの直後、またはルートに追加
            ObservableCollection<Bookmark> targetCollection = Bookmarks;
            // -1 means "no position found", which sends the new folder to the end of the root.
            int insertIndex = -1;

            if (_selectedBookmark != null)
            {
                var (parent, index) = FindParentCollection(Bookmarks, _selectedBookmark);
                if (parent != null)
                {
                    targetCollection = parent;
                    // The folder becomes a sibling right after the selection, even when the
                    // selection is itself a folder; a selection at index 2 puts it at index 3.
                    insertIndex = index + 1;
                }
            }

            if (insertIndex != -1)
            {
                targetCollection.Insert(insertIndex, newFolder);
            }
            else
            {
                targetCollection.Add(newFolder);
            }
        }

        // 選択中のアイテムを移動するフォルダをボタンの下にメニューで表示
        private void MoveToFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu lists folders as paths like "Work/Projects" and opens only when at least
            // one destination exists.
            if (_selectedBookmark == null) return;
            var menu = new ContextMenu { PlacementTarget = MoveToFolderButton, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
            AddFolderMenuItems(menu, Bookmarks, "", _selectedBookmark);
            if (menu.Items.Count > 0) menu.IsOpen = true;
        }

        // フォルダをツリー順にパス（親/子）で追加。移動元自身は辿らないので、その中のフォルダも除かれる
        private void AddFolderMenuItems(ContextMenu menu, ObservableCollection<Bookmark> collection, string parentPath, Bookmark source)
        {
            // Skipping the source also skips recursing into it, so a folder can't be offered as a
            // move into itself or its own descendants.
            foreach (var folder in collection.Where(b => b.IsFolder && b != source))
            {
                string path = parentPath + folder.Title;
                var item = new MenuItem { Header = path };
                // Each loop iteration captures its own folder, so every menu item moves the source
                // into the folder it names.
                item.Click += (s, args) => MoveBookmark(source, folder);
                menu.Items.Add(item);
                AddFolderMenuItems(menu, folder.Children, path + "/", source);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The profile's list is then rebuilt from the root collection and saved on every
            // close, whether or not anything changed.
            base.OnClosing(e);
            // 変更があったかもしれないので保存
            _profile.Bookmarks = new System.Collections.Generic.List<Bookmark>(Bookmarks);
            _profile.SaveBookmarks();
        }

        // D&D ハンドラ

        private void BookmarkTreeView_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Recorded relative to the window so the move handler can measure drag distance from
            // the press point.
            _startPoint = e.GetPosition(null);
        }

        private void BookmarkTreeView_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                if (!IsDragging())
                {
                     System.Windows.Point position = e.GetPosition(null);
                     // A drag starts only after the pointer moves past the system drag threshold
                     // on either axis, so ordinary clicks still select items.
                     if (Math.Abs(position.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                         Math.Abs(position.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                     {
                         StartDrag(e);
                     }
                }
            }
        }

        /// <summary>
        /// Also keeps PreviewMouseMove from starting a second drag while DoDragDrop is still
        /// running.
        /// </summary>
        private bool IsDragging() => _draggedBookmark != null;

        /// <summary>
        /// Finds the Bookmark under the pointer through its TreeViewItem; pressing outside any item
        /// starts no drag.
        /// </summary>
        private void StartDrag(System.Windows.Input.MouseEventArgs e)
        {
             DependencyObject? dep = e.OriginalSource as DependencyObject;
             
             // 簡易的に DataContext を取得できる構造を探す
             TreeViewItem? treeViewItem = GetNearestContainer(dep);
             if (treeViewItem != null)
             {
                 var data = treeViewItem.DataContext as Bookmark;
                 if (data != null)
                 {
                     _draggedBookmark = data;
                     // DoDragDrop returns only after the drop or cancel, so the field stays set
                     // while DragOver and Drop run and is cleared right after.
                     DragDrop.DoDragDrop(BookmarkTreeView, data, DragDropEffects.Move);
                     _draggedBookmark = null;
                 }
             }
        }

        /// <summary>
        /// Walks up visual parents from the hit element until it reaches a TreeViewItem, or returns
        /// null at the top of the tree.
        /// </summary>
        private TreeViewItem? GetNearestContainer(DependencyObject? obj)
        {
            while (obj != null && !(obj is TreeViewItem))
            {
                obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);
            }
            return obj as TreeViewItem;
        }

        /// <summary>
        /// Refuses drops onto the dragged item itself or into anything under it; folders, plain
        /// items and empty tree space all accept a move.
        /// </summary>
        private void BookmarkTreeView_DragOver(object sender, DragEventArgs e)
        {
            // フォルダの上にドロップしたらフォルダ内に移動、それ以外は兄弟として並び替え

            e.Effects = DragDropEffects.None; // デフォルトはドロップ不可

            // Drags that did not start in this tree leave the effect at None.
            if (_draggedBookmark == null) return;

            DependencyObject? dep = e.OriginalSource as DependencyObject;
            TreeViewItem? treeViewItem = GetNearestContainer(dep);
            
            if (treeViewItem != null)
            {
                var target = treeViewItem.DataContext as Bookmark;
                if (target != null)
                {
                    if (target == _draggedBookmark) return; // 自分には入れない
                    if (IsDescendant(_draggedBookmark, target)) return; // 自分の子孫には入れない

                    if (target.IsFolder)
                    {
                        e.Effects = DragDropEffects.Move;
                        e.Handled = true;
                    }
                    else
                    {
                        // アイテムの場合は、並び替え(兄弟として配置)を許可
                        e.Effects = DragDropEffects.Move;
                        e.Handled = true;
                    }
                    return;
                }
            }

            // Reached when the pointer is over no TreeViewItem, such as the empty area below the
            // items, which Drop treats as a move to the root.
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        /// <summary>
        /// Keeps a folder from being dropped into its own subtree, which would detach it from the
        /// tree.
        /// </summary>
        private bool IsDescendant(Bookmark source, Bookmark target)
        {
            // source の中に target が含まれているか再帰チェック
            return CheckDescendantRecursive(source, target);
        }

        private bool CheckDescendantRecursive(Bookmark current, Bookmark target)
        {
            foreach (var child in current.Children)
            {
                if (child == target) return true;
                // Only folders are searched further; example: dragging F{G{H}} onto H finds G as a
                // child of F, then H inside G, and returns true.
                if (child.IsFolder && CheckDescendantRecursive(child, target)) return true;
            }
            return false;
        }

        /// <summary>
        /// Repeats the DragOver checks, since Drop can still arrive with a forbidden target.
        /// </summary>
        private void BookmarkTreeView_Drop(object sender, DragEventArgs e)
        {
             if (_draggedBookmark == null) return;
             
             DependencyObject? dep = e.OriginalSource as DependencyObject;
             TreeViewItem? treeViewItem = GetNearestContainer(dep);

             if (treeViewItem != null)
             {
                 var targetFolder = treeViewItem.DataContext as Bookmark;
                 if (targetFolder != null)
                 {
                     if (targetFolder == _draggedBookmark) return;
                     if (IsDescendant(_draggedBookmark, targetFolder)) return;

                     // A folder target receives the item at the end of its children; a plain item
                     // target gets it placed right after itself.
                     if (targetFolder.IsFolder)
                     {
                         MoveBookmark(_draggedBookmark, targetFolder);
                         e.Handled = true;
                     }
                     else
                     {
                         // フォルダ以外の場合は、その兄弟要素として配置（並び替え）
                         MoveAsSibling(_draggedBookmark, targetFolder);
                         e.Handled = true;
                     }
                     return;
                 }
             }

             // TreeViewの空白部分にドロップした場合 (ルートに移動)
             MoveToRoot(_draggedBookmark);
             e.Handled = true;
        }
        
        /// <summary>
        /// Removes the source from wherever it sits and appends it to the target folder's end,
        /// expanding the folder so the moved item is visible.
        /// </summary>
        private void MoveBookmark(Bookmark source, Bookmark targetFolder)
        {
            var (parent, _) = FindParentCollection(Bookmarks, source);
            if (parent != null)
            {
                parent.Remove(source);
                targetFolder.Children.Add(source);
                targetFolder.IsExpanded = true; // 入ったとこ見せる
            }
        }
        
        /// <summary>
        /// Always appends at the end of the root, so dropping a root item on empty space moves it
        /// to the last place.
        /// </summary>
        private void MoveToRoot(Bookmark source)
        {
            var (parent, _) = FindParentCollection(Bookmarks, source);
            if (parent != null)
            {
                parent.Remove(source);
                Bookmarks.Add(source);
            }
        }
        
        /// <summary>
        /// The source is removed before the sibling's index is read, because removal shifts
        /// positions when both share a parent. Example: [A, B, C, D], drop A on C gives [B, C, D],
        /// C at 1, A inserted at 2, giving [B, C, A, D].
        /// </summary>
        private void MoveAsSibling(Bookmark source, Bookmark sibling)
        {
            var (sourceParent, _) = FindParentCollection(Bookmarks, source);
            var (targetParent, _) = FindParentCollection(Bookmarks, sibling);

            if (sourceParent != null && targetParent != null)
            {
                sourceParent.Remove(source);
                int newIndex = targetParent.IndexOf(sibling);
                if (newIndex != -1)
                {
                   targetParent.Insert(newIndex + 1, source);
                }
                else
                {
                   targetParent.Add(source);
                }
            }
        }

        // CSVインポートボタンクリック
        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            // On error, bookmarks added before the failure stay in the tree, since import adds
            // them directly.
            var dialog = new OpenFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                Title = Application.Current.TryFindResource("Title_ImportBookmarks") as string ?? "Import Bookmarks"
            };

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    ImportBookmarksFromCsv(dialog.FileName);
                }
                catch (Exception ex)
                {
                    string langErrMsg = Application.Current.TryFindResource("Msg_ImportError") as string ?? "An error occurred during import.";
                    string langErrTitle = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                    MessageBox.Show($"{langErrMsg}\n{ex.Message}", langErrTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // CSVからブックマークをインポート
        private void ImportBookmarksFromCsv(string filePath)
        {
            // Reads the whole file as UTF-8 and parses each physical line on its own, so a quoted
            // field cannot span lines.
            var lines = File.ReadAllLines(filePath, Encoding.UTF8);
            int count = 0;

            foreach (var line in lines)
            {
                // Blank lines are skipped and not counted.
                if (string.IsNullOrWhiteSpace(line)) continue;
                
                // 引用符で囲まれたフィールド（カンマや "" を含む）も1項目として読む
                using var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(new StringReader(line)) { Delimiters = new[] { "," }, HasFieldsEnclosedInQuotes = true };
                // Quote handling lets a field such as "a, b" stay one value; a line that yields no
                // fields becomes an empty array and is skipped below.
                var parts = parser.ReadFields() ?? Array.Empty<string>();
                // Fields past the third are ignored.
                if (parts.Length < 3) continue; // フォルダパス, タイトル, URL の3要素が必要

                string folderPath = parts[0].Trim();
                string title = parts[1].Trim();
                string url = parts[2].Trim();

                // A row without a URL is skipped, but an empty title is still imported.
                if (string.IsNullOrEmpty(url)) continue;

                // フォルダパスに応じたコレクションを取得/作成
                var targetCollection = Bookmarks;
                // An empty folder path puts the bookmark at the root.
                if (!string.IsNullOrEmpty(folderPath))
                {
                    targetCollection = GetOrCreateFolderCollection(folderPath);
                }

                var newBookmark = new Bookmark
                {
                    Title = title,
                    Url = url,
                    IsFolder = false
                };

                // The tally counts only rows actually added, so the message excludes skipped
                // lines.
                targetCollection.Add(newBookmark);
                count++;
            }

                string langMsg = Application.Current.TryFindResource("Msg_ImportCount") as string ?? "bookmarks imported.";
                string langTitle = Application.Current.TryFindResource("Title_Info") as string ?? "Completed";
                MessageBox.Show($"{count} {langMsg}", langTitle, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // パスに対応するフォルダコレクションを取得/作成（パス対応）
        private ObservableCollection<Bookmark> GetOrCreateFolderCollection(string folderPath)
        {
            // Segments are matched by exact, case-sensitive title and are not trimmed one by one.
            // Example: "Work/Dev" finds or creates Work at the root, then Dev inside it, and
            // returns Dev's Children; empty segments, as in "Work//Dev/", are skipped.
            var parts = folderPath.Split('/');
            var currentCollection = Bookmarks;

            foreach (var folderName in parts)
            {
                if (string.IsNullOrWhiteSpace(folderName)) continue;
                
                // 同名のフォルダを探す
                var existingFolder = currentCollection.FirstOrDefault(b => b.IsFolder && b.Title == folderName);
                // The first folder found with that title is used, so repeated imports reuse the
                // same folders rather than creating duplicates.
                if (existingFolder == null)
                {
                    // 無ければ作る
                    existingFolder = new Bookmark { Title = folderName, IsFolder = true };
                    currentCollection.Add(existingFolder);
                }

                // 次の階層へ
                currentCollection = existingFolder.Children;
            }

            // A path made only of slashes leaves this at the root collection.
            return currentCollection;
        }

        // HTMLインポートボタンクリック
        private void ImportHtmlButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = "HTML Files (*.html;*.htm)|*.html;*.htm|All Files (*.*)|*.*",
                Title = Application.Current.TryFindResource("Title_ImportHtmlBookmarks") as string ?? "Import HTML Bookmarks"
            };

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // Whatever the parser returns is appended to the root as is, after the
                    // existing bookmarks.
                    var bookmarks = HtmlBookmarkParser.Parse(dialog.FileName);
                    // The count reported is the number of top-level items returned, not including
                    // anything nested inside imported folders.
                    if (bookmarks.Count > 0)
                    {
                        // ルートに直接追加
                        foreach (var bm in bookmarks)
                        {
                            Bookmarks.Add(bm);
                        }
                        string langMsg = Application.Current.TryFindResource("Msg_ImportCount") as string ?? "bookmarks imported.";
                        string langTitle = Application.Current.TryFindResource("Title_Info") as string ?? "Completed";
                        MessageBox.Show($"{bookmarks.Count} {langMsg}", langTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        string langMsg = Application.Current.TryFindResource("Msg_NoBookmarksFound") as string ?? "No importable bookmarks found.";
                        string langTitle = Application.Current.TryFindResource("Title_Information") as string ?? "Information";
                        MessageBox.Show(langMsg, langTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    string langErrMsg = Application.Current.TryFindResource("Msg_ImportError") as string ?? "An error occurred during import.";
                    string langErrTitle = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                    MessageBox.Show($"{langErrMsg}\n{ex.Message}", langErrTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
