/*
 * Hosts one WebView2 browser pane inside a WPF user control, with a toolbar for the URL bar, back
 * and forward, home, reload, bookmarks, mute, maximize, profiles, settings and a layout selector.
 * InitializeAsync stores the view's settings and then calls ChangeProfileAsync, which throws away
 * any previous WebView2, builds a new one on a per-profile data folder under App.AppDataPath,
 * applies the saved theme, hooks the page events and navigates. Typed addresses, the Home button,
 * bookmarks and the settings dialog all reach the page through Navigate, which normalises the text
 * first. The profile and settings dialogs copy their results into this control's properties and
 * persist them through ProfileManager; choosing or saving a profile also rebuilds the browser
 * through ChangeProfileAsync. The host window talks to the control through three events (layout
 * count, maximize toggle, profile changed) and through SetFullScreenMode, UpdateMaximizeButton and
 * SetLayoutSelection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using MessageBox = System.Windows.MessageBox;

namespace MultiWindowBrowser
{
    public partial class BrowserView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Carries the screen count parsed from the chosen layout item's Tag; it is raised only for
        /// selections that SetLayoutSelection did not make itself.
        /// </summary>
        public event EventHandler<int>? LayoutChangeRequested;
        /// <summary>
        /// The control only raises this; the button's glyph and colour change only when the host
        /// calls UpdateMaximizeButton.
        /// </summary>
        public event EventHandler? ToggleMaximizeRequested;
        /// <summary>
        /// Raised after either profile-dialog path has finished rebuilding the browser on the new
        /// data folder.
        /// </summary>
        public event EventHandler? ProfileChanged;

        /// <summary>
        /// Set from the argument in ChangeProfileAsync and then kept in step with the page by
        /// SourceChanged; a newly saved profile takes this as its start URL.
        /// </summary>
        public string CurrentUrl { get; private set; } = string.Empty;
        /// <summary>
        /// Home address used by the Home button and after the settings dialog closes; profile
        /// selection falls back to the profile's Url when its ConfiguredUrl is empty.
        /// </summary>
        public string ConfiguredUrl { get; private set; } = string.Empty;
        /// <summary>
        /// A folder name relative to App.AppDataPath, and also the key matched against
        /// Profile.DataFolderName when looking up the current profile.
        /// </summary>
        public string UserDataFolder { get; private set; } = string.Empty;
        public string ViewTitle { get; private set; } = string.Empty;
        public string ViewName { get; private set; } = string.Empty;
        public bool HideMenuBarInFullScreen { get; private set; }
        public bool IsForceVideoMaximizeEnabled { get; private set; }
        /// <summary>
        /// Registered as a dependency property with a default of true so that bindings in UrlBar,
        /// whose DataContext is this control, see each change.
        /// </summary>
        public static readonly DependencyProperty IsUrlBarVisibleProperty =
            DependencyProperty.Register("IsUrlBarVisible", typeof(bool), typeof(BrowserView), new System.Windows.PropertyMetadata(true));

        public bool IsUrlBarVisible
        {
            get { return (bool)GetValue(IsUrlBarVisibleProperty); }
            set { SetValue(IsUrlBarVisibleProperty, value); }
        }
        private bool _isPrimary = false;
        /// <summary>
        /// Setting true shows the layout selector; the first time it becomes primary with nothing
        /// selected, index 1 is picked, and because the guard flag is not set this fires
        /// SelectionChanged and can raise LayoutChangeRequested.
        /// </summary>
        public bool IsPrimary
        {
            get => _isPrimary;
            set
            {
                _isPrimary = value;
                LayoutSelector.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                if (value && LayoutSelector.SelectedIndex == -1)
                {
                    LayoutSelector.SelectedIndex = 1;
                }
            }
        }
        /// <summary>
        /// Assigned only when ChangeProfileAsync finds a profile with a matching DataFolderName;
        /// with no match it is left as it was.
        /// </summary>
        private Profile? _currentProfile;
        public Profile? CurrentProfile => _currentProfile;
        private bool _isFullScreenMode = false;
        /// <summary>
        /// True only while SetLayoutSelection changes the selection, so
        /// LayoutSelector_SelectionChanged ignores that change and does not echo it back to the
        /// host.
        /// </summary>
        private bool _isUpdatingLayoutSelection = false;

        public BrowserView()
        {
            InitializeComponent();
            // Lets XAML bindings inside the URL bar resolve against this control's properties,
            // such as IsUrlBarVisible.
            this.UrlBar.DataContext = this;
        }

        /// <summary>
        /// Null until the first ChangeProfileAsync and replaced by a new instance on every profile
        /// change, which is why the handlers check it before use.
        /// </summary>
        public WebView2 WebView { get; private set; }

        /// <summary>
        /// Settings are stored before the browser is created; any exception is shown in a message
        /// box rather than rethrown, so the caller's await completes normally even when setup
        /// fails.
        /// </summary>
        public async Task InitializeAsync(string userDataFolder, string initialUrl, string configuredUrl, string title, string viewName, bool hideMenuBarInFullScreen, bool isForceVideoMaximize, bool isUrlBarVisible)
        {
            try
            {
                this.ConfiguredUrl = configuredUrl;
                this.ViewTitle = title;
                this.HideMenuBarInFullScreen = hideMenuBarInFullScreen;
                this.IsForceVideoMaximizeEnabled = isForceVideoMaximize;
                this.IsUrlBarVisible = isUrlBarVisible;
                this.UpdateViewName(viewName);
                await ChangeProfileAsync(userDataFolder, initialUrl);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show($"BrowserView InitializeAsync Error ({title}): {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public async Task ChangeProfileAsync(string userDataFolder, string url)
        {
            // The old control is detached from the container before it is disposed, so the visual
            // tree never holds a disposed WebView2.
            if (WebView != null)
            {
                WebViewContainer.Child = null;
                WebView.Dispose();
                WebView = null;
            }
            this.UserDataFolder = userDataFolder;
            this.CurrentUrl = url;

            var profiles = ProfileManager.LoadProfiles();
            // Looks the profile up by data folder; with duplicate folder names the first match
            // wins.
            var profile = profiles.FirstOrDefault(p => p.DataFolderName == this.UserDataFolder);
            if (profile != null)
            {
                profile.LoadBookmarks();
                _currentProfile = profile;
            }
            // The new control is put into the visual tree before EnsureCoreWebView2Async is
            // awaited.
            WebView = new WebView2();
            WebViewContainer.Child = WebView;
            string dataFolder = System.IO.Path.Combine(App.AppDataPath, this.UserDataFolder);
            // A null browser folder uses the installed WebView2 runtime, while the user data
            // folder gives each profile its own cookies, cache and storage under App.AppDataPath.
            var environment = await CoreWebView2Environment.CreateAsync(null, dataFolder);
            await WebView.EnsureCoreWebView2Async(environment);
            // Run once CoreWebView2 exists so the mute glyph reflects the new instance.
            UpdateMuteButton();
            var state = AppStateManager.LoadState();
            // An empty saved theme leaves the browser's default colour scheme untouched.
            if (!string.IsNullOrEmpty(state.Theme))
            {
                SetTheme(state.Theme);
            }
            WebView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            WebView.CoreWebView2.SourceChanged += CoreWebView2_SourceChanged;
            WebView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;

            // Navigate does nothing until CoreWebView2 is ready, so the first navigation comes
            // last, after the handlers are attached.
            Navigate(this.CurrentUrl);
        }

        /// <summary>
        /// Only the exact string "Dark" selects the dark scheme; any other name gives Light. The
        /// page is reloaded so it picks up the scheme, nothing happens while the browser is not
        /// ready, and errors are ignored.
        /// </summary>
        public void SetTheme(string themeName)
        {
            try
            {
                if (WebView != null && WebView.CoreWebView2 != null)
                {
                    WebView.CoreWebView2.Profile.PreferredColorScheme = (themeName == "Dark")
                        ? CoreWebView2PreferredColorScheme.Dark
                        : CoreWebView2PreferredColorScheme.Light;
                    WebView.Reload();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Keeps CurrentUrl current, but leaves the text box alone while it has focus so an address
        /// being typed is not overwritten.
        /// </summary>
        private void CoreWebView2_SourceChanged(object? sender, CoreWebView2SourceChangedEventArgs e)
        {
            if (WebView != null)
            {
                this.CurrentUrl = WebView.Source.ToString();
                if (!UrlTextBox.IsFocused)
                {
                    UrlTextBox.Text = this.CurrentUrl;
                }
            }
        }
        /// <summary>
        /// On each completed navigation the address box is refreshed unless focused. The video
        /// style is injected only when the navigation succeeded, force-maximize is on, and the
        /// lowercased URL contains one of the four listed substrings.
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (WebView == null) return;
            if (WebView != null && !UrlTextBox.IsFocused) UrlTextBox.Text = WebView.Source.ToString();

            if (e.IsSuccess && this.IsForceVideoMaximizeEnabled)
            {
                string urlCheck = WebView?.Source?.ToString().ToLower() ?? "";
                if (urlCheck.Contains("pico") ||
                    urlCheck.Contains("oculus") ||
                    urlCheck.Contains("dashboard") ||
                    urlCheck.Contains("192.168"))
                {
                    // Adds a style element with a fixed id that stretches every video over the
                    // whole viewport at z-index 0 and raises matching divs to z-index 100 so they
                    // stay above it; any earlier copy is removed first so repeated navigations
                    // don't stack styles.
                    string script = @"
                    (function() {
                        const style = document.createElement('style');
                        style.id = 'force-fullscreen-video';
                        style.textContent = `
                            video {
                                width: 100vw !important;
                                height: 100vh !important;
                                max-width: none !important;
                                max-height: none !important;
                                position: fixed !important;
                                top: 0 !important;
                                left: 0 !important;
                                z-index: 0 !important;
                                background-color: #000 !important;
                                object-fit: cover !important;
                            }
                            body > div, div[class*='control'], div[class*='ui'], div[class*='menu'] {
                                /* position: relative !important; を削除しました */
                                z-index: 100 !important; /* 前面に出す指定だけ残す */
                            }
                        `;
                        const existing = document.getElementById('force-fullscreen-video');
                        if (existing) existing.remove();
                        document.head.appendChild(style);
                    })();
                ";
                    // A failed script call is ignored and leaves the page unchanged.
                    try
                    {
                        if (WebView != null)
                        {
                            await WebView.ExecuteScriptAsync(script);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Marking the request handled stops a separate window from opening; the target URI loads
        /// in this same pane instead.
        /// </summary>
        private void CoreWebView2_NewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            e.Handled = true;
            if (sender is CoreWebView2 webView)
            {
                webView.Navigate(e.Uri);
            }
        }

        private void Navigate(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;
            if (WebView?.CoreWebView2 == null) return;
            // For input that begins with "file///" after an http or https scheme, that scheme is
            // stripped before the prefix check below.
            if (url.StartsWith("https://file///", StringComparison.OrdinalIgnoreCase))
            {
                url = url.Substring("https://".Length);
            }
            else if (url.StartsWith("http://file///", StringComparison.OrdinalIgnoreCase))
            {
                url = url.Substring("http://".Length);
            }
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) &&
                !url.StartsWith("edge://", StringComparison.OrdinalIgnoreCase) &&
                !url.StartsWith("chrome://", StringComparison.OrdinalIgnoreCase) &&
                !url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                url = "https://" + url;
            }
            // The text box shows the normalised address even when it then fails to parse as an
            // absolute URI and no navigation happens.
            UrlTextBox.Text = url;
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri? uri))
            {
                WebView!.CoreWebView2.Navigate(uri.ToString());
            }
        }

        private void UrlTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                Navigate(UrlTextBox.Text);
            }
        }
        private void GoButton_Click(object sender, System.Windows.RoutedEventArgs e) => Navigate(UrlTextBox.Text);
        private void HomeButton_Click(object sender, System.Windows.RoutedEventArgs e) => Navigate(ConfiguredUrl);
        /// <summary>
        /// Does nothing while the browser is not ready.
        /// </summary>
        private void ReloadButton_Click(object sender, System.Windows.RoutedEventArgs e) => WebView?.CoreWebView2?.Reload();

        /// <summary>
        /// Builds a fresh menu on each click, so it always shows the current bookmarks: an add
        /// item, a separator, the bookmark tree or a disabled placeholder, another separator, then
        /// the manager entry. Each label comes from application resources with an English fallback.
        /// </summary>
        private void BookmarkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (WebView == null || WebView.CoreWebView2 == null) return;
            var contextMenu = new ContextMenu();
            var addItem = new MenuItem { Header = System.Windows.Application.Current.TryFindResource("Menu_AddCurrentPage") as string ?? "Add Current Page" };
            // Uses the page title, or the URL when the title is empty, and saves the bookmark list
            // straight away; nothing happens without a current profile.
            addItem.Click += (s, args) =>
            {
                if (_currentProfile == null) return;
                string title = WebView.CoreWebView2.DocumentTitle;
                string url = WebView.Source.ToString();
                if (string.IsNullOrEmpty(title)) title = url;
                _currentProfile.Bookmarks.Add(new Bookmark { Title = title, Url = url });
                _currentProfile.SaveBookmarks();
                string msg = System.Windows.Application.Current.TryFindResource("Msg_BookmarkAdded") as string ?? "Added to bookmarks";
                string title_res = System.Windows.Application.Current.TryFindResource("Title_Info") as string ?? "Completed";
                MessageBox.Show($"{msg}:\n{title}", title_res, MessageBoxButton.OK, MessageBoxImage.Information);
            };
            contextMenu.Items.Add(addItem);
            contextMenu.Items.Add(new Separator());
            if (_currentProfile != null && _currentProfile.Bookmarks.Any())
            {
                // Folders expand into submenus through CreateMenuItem.
                foreach (var bm in _currentProfile.Bookmarks)
                {
                    contextMenu.Items.Add(CreateMenuItem(bm));
                }
            }
            else
            {
                var emptyItem = new MenuItem { Header = System.Windows.Application.Current.TryFindResource("Menu_NoBookmarks") as string ?? "(No Bookmarks)", IsEnabled = false };
                contextMenu.Items.Add(emptyItem);
            }
            contextMenu.Items.Add(new Separator());
            var manageItem = new MenuItem { Header = System.Windows.Application.Current.TryFindResource("Menu_ManageBookmarks") as string ?? "Manage Bookmarks..." };
            manageItem.Click += (s, args) =>
            {
                if (_currentProfile == null) return;
                // Modal dialog; changes it makes appear the next time the menu is built.
                var manager = new BookmarkManagerWindow(_currentProfile);
                manager.Owner = System.Windows.Window.GetWindow(this);
                manager.ShowDialog();
            };
            contextMenu.Items.Add(manageItem);
            // Assigned and opened in code because a left click does not open a WPF ContextMenu by
            // itself.
            BookmarkButton.ContextMenu = contextMenu;
            BookmarkButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Each direction is guarded by CanGoBack or CanGoForward, so clicking at the end of
        /// history does nothing.
        /// </summary>
        private void BackButton_Click(object sender, System.Windows.RoutedEventArgs e) { if (WebView != null && WebView.CanGoBack) WebView.GoBack(); }
        private void ForwardButton_Click(object sender, System.Windows.RoutedEventArgs e) { if (WebView != null && WebView.CanGoForward) WebView.GoForward(); }

        /// <summary>
        /// Stores the host's full-screen state; the top bar is hidden only when
        /// HideMenuBarInFullScreen is also on.
        /// </summary>
        public void SetFullScreenMode(bool isFullScreen)
        {
            _isFullScreenMode = isFullScreen;
            UpdateTopBarVisibility();
        }

        private void MaximizeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ToggleMaximizeRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Swaps the glyph, the tooltip and the background colour between the restore and maximize
        /// looks; SetResourceReference keeps the tooltip following any change to the resource
        /// dictionary.
        /// </summary>
        public void UpdateMaximizeButton(bool isMaximized)
        {
            if (isMaximized)
            {
                MaximizeButton.Content = "\uE923";
                MaximizeButton.SetResourceReference(ToolTipProperty, "Tooltip_Restore");
                MaximizeButton.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#5F8DD3"));
            }
            else
            {
                MaximizeButton.Content = "\uE922";
                MaximizeButton.SetResourceReference(ToolTipProperty, "Tooltip_Maximize");
                MaximizeButton.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#333333"));
            }
        }

        private void UpdateTopBarVisibility()
        {
            if (_isFullScreenMode && this.HideMenuBarInFullScreen)
            {
                // 全画面中 かつ 設定ONなら隠す
                TopBar.Visibility = Visibility.Collapsed;
            }
            else
            {
                // それ以外（通常時 または 設定OFFの時）は表示
                TopBar.Visibility = Visibility.Visible;
            }
        }

        private void MuteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (WebView?.CoreWebView2 != null)
            {
                // Flips the mute state of the current browser and redraws the button to match.
                WebView.CoreWebView2.IsMuted = !WebView.CoreWebView2.IsMuted;
                UpdateMuteButton();
            }
        }
        /// <summary>
        /// Shows the unmute glyph only when the browser exists and is muted; otherwise, including
        /// before the browser is ready, it shows the mute glyph.
        /// </summary>
        private void UpdateMuteButton()
        {
            if (WebView?.CoreWebView2 != null && WebView.CoreWebView2.IsMuted)
            {
                MuteButton.Content = "\uE992";
                MuteButton.SetResourceReference(ToolTipProperty, "Tooltip_Unmute");
            }
            else
            {
                MuteButton.Content = "\uE995";
                MuteButton.SetResourceReference(ToolTipProperty, "Tooltip_Mute");
            }
        }

        /// <summary>
        /// Saves app state first when the host is a MainWindow. After the modal dialog returns
        /// true, it either saves the current view as a new profile or switches to the profile
        /// chosen there.
        /// </summary>
        private async void ProfilesButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.SaveAppState();
            }

            // 現在のViewTitleを渡す
            var profileWindow = new ProfileWindow(this.UserDataFolder, this.ViewTitle) { Owner = System.Windows.Window.GetWindow(this) };

            if (profileWindow.ShowDialog() == true)
            {
                // A profile with the same name is removed and re-added at the end of the list. The
                // new profile copies this view's current settings and URL, and the view then
                // reopens on the new data folder; this method copies no browser data into it.
                if (profileWindow.IsSaveRequested && !string.IsNullOrEmpty(profileWindow.NewProfileName))
                {
                    var profiles = ProfileManager.LoadProfiles();
                    var existing = profiles.FirstOrDefault(p => p.Name == profileWindow.NewProfileName);
                    if (existing != null) profiles.Remove(existing);

                    string newFolder = ProfileManager.GetSafeDataFolderName(profileWindow.NewProfileName);
                    profiles.Add(new Profile
                    {
                        Name = profileWindow.NewProfileName,
                        Url = this.CurrentUrl,
                        ViewName = this.ViewName,
                        DataFolderName = newFolder,
                        ConfiguredUrl = this.ConfiguredUrl,
                        HideMenuBarInFullScreen = this.HideMenuBarInFullScreen,
                        IsForceVideoMaximizeEnabled = this.IsForceVideoMaximizeEnabled,
                        IsUrlBarVisible = this.IsUrlBarVisible
                    });
                    ProfileManager.SaveProfiles(profiles);
                    string msg = System.Windows.Application.Current.TryFindResource("Msg_ProfileSaved") as string ?? "Profile saved.";
                    string title = System.Windows.Application.Current.TryFindResource("Title_Info") as string ?? "Completed";
                    MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Information);
                    await ChangeProfileAsync(newFolder, this.CurrentUrl);
                    ProfileChanged?.Invoke(this, EventArgs.Empty);
                }
                else if (profileWindow.SelectedProfile != null)
                {
                    // Applies the chosen profile's settings one by one and refreshes the top bar
                    // as soon as the hide flag changes.
                    this.ConfiguredUrl = string.IsNullOrEmpty(profileWindow.SelectedProfile.ConfiguredUrl)
                           ? profileWindow.SelectedProfile.Url
                           : profileWindow.SelectedProfile.ConfiguredUrl;
                    this.HideMenuBarInFullScreen = profileWindow.SelectedProfile.HideMenuBarInFullScreen;
                    UpdateTopBarVisibility();
                    this.IsForceVideoMaximizeEnabled = profileWindow.SelectedProfile.IsForceVideoMaximizeEnabled;
                    this.IsUrlBarVisible = profileWindow.SelectedProfile.IsUrlBarVisible;
                    this.UpdateViewName(profileWindow.SelectedProfile.ViewName);
                    // Without a stored data folder the folder is derived from the profile name,
                    // the same way a saved profile's folder is made.
                    string targetFolder = string.IsNullOrEmpty(profileWindow.SelectedProfile.DataFolderName)
                        ? ProfileManager.GetSafeDataFolderName(profileWindow.SelectedProfile.Name)
                        : profileWindow.SelectedProfile.DataFolderName;
                    // Opens the profile's saved Url, not its ConfiguredUrl.
                    await ChangeProfileAsync(targetFolder, profileWindow.SelectedProfile.Url);
                    ProfileChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Passes the current settings into the modal dialog; on OK they are applied here, written
        /// to the profile whose DataFolderName matches UserDataFolder (kept only in memory if none
        /// matches), and the page goes to the new home address. ViewTitle is not taken back from
        /// the dialog.
        /// </summary>
        private void SettingsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var settingsWindow = new SettingsWindow(
                                this.ViewTitle,
                                this.ConfiguredUrl,
                                this.ViewName,
                                this.HideMenuBarInFullScreen,
                                this.IsForceVideoMaximizeEnabled,
                                this.IsUrlBarVisible
                            )
            { Owner = System.Windows.Window.GetWindow(this) };
            if (settingsWindow.ShowDialog() == true)
            {
                this.ConfiguredUrl = settingsWindow.Url;
                this.HideMenuBarInFullScreen = settingsWindow.IsHideMenuBarInFullScreen;
                this.IsForceVideoMaximizeEnabled = settingsWindow.IsForceVideoMaximize;
                this.IsUrlBarVisible = settingsWindow.IsUrlBarVisible;
                this.UpdateViewName(settingsWindow.ViewName);
                UpdateTopBarVisibility();
                var profiles = ProfileManager.LoadProfiles();
                var profile = profiles.FirstOrDefault(p => p.DataFolderName == this.UserDataFolder);
                if (profile != null)
                {
                    profile.ConfiguredUrl = this.ConfiguredUrl;
                    profile.HideMenuBarInFullScreen = this.HideMenuBarInFullScreen;
                    profile.IsForceVideoMaximizeEnabled = this.IsForceVideoMaximizeEnabled;
                    profile.IsUrlBarVisible = this.IsUrlBarVisible;
                    profile.ViewName = this.ViewName;
                    ProfileManager.SaveProfiles(profiles);
                }
                Navigate(this.ConfiguredUrl);
            }
        }

        /// <summary>
        /// The label collapses when the name is null or empty, so it takes no space.
        /// </summary>
        public void UpdateViewName(string name)
        {
            ViewName = name;
            ViewNameTextBlock.Text = name;
            ViewNameTextBlock.Visibility = string.IsNullOrEmpty(name) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Ignores changes made by SetLayoutSelection; an item whose Tag is not an integer raises
        /// nothing.
        /// </summary>
        private void LayoutSelector_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingLayoutSelection) return;
            if (LayoutSelector.SelectedItem is ComboBoxItem item && int.TryParse(item.Tag.ToString(), out int count))
            {
                LayoutChangeRequested?.Invoke(this, count);
            }
        }

        /// <summary>
        /// Applies only to the primary view. For example, screens 4 selects the item tagged "4"; if
        /// it is already selected or no tag matches, nothing changes, and the guard flag stops the
        /// change from raising LayoutChangeRequested.
        /// </summary>
        public void SetLayoutSelection(int screens)
        {
            if (IsPrimary)
            {
                foreach (ComboBoxItem item in LayoutSelector.Items)
                {
                    if (item.Tag.ToString() == screens.ToString())
                    {
                        if (LayoutSelector.SelectedItem == item) return;
                        _isUpdatingLayoutSelection = true;
                        LayoutSelector.SelectedItem = item;
                        _isUpdatingLayoutSelection = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds menu items recursively: folders get a folder icon and a submenu of their children
        /// with no click action, while leaf bookmarks show their URL as a tooltip and navigate
        /// through Navigate when clicked.
        /// </summary>
        private System.Windows.Controls.MenuItem CreateMenuItem(Bookmark bookmark)
        {
            var item = new System.Windows.Controls.MenuItem { Header = bookmark.Title };
            if (bookmark.IsFolder)
            {
                item.Header = $"📁 {bookmark.Title}";
                foreach (var child in bookmark.Children)
                {
                    item.Items.Add(CreateMenuItem(child));
                }
            }
            else
            {
                item.ToolTip = bookmark.Url;
                item.Click += (s, args) => Navigate(bookmark.Url);
            }
            return item;
        }
    }
}
