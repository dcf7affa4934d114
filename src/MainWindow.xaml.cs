/*
 * Hosts six browser views in one window, arranges them in a grid chosen by a layout number, and
 * restores and saves the window and per-view settings through AppStateManager. The constructor
 * starts InitializeViews, which loads the saved state and the profile list, places the views with
 * ApplyLayout and then starts every view's initialization at once. The primary view's layout
 * requests and any view's maximize requests rebuild MainGrid; the fields _isMaximized,
 * _currentLayoutScreens and _preMaximizeLayout decide which layout is shown and which one is
 * saved. SaveAppState writes each view's settings back in view order, so list position i matches
 * view i+1 on the next start.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;

namespace MultiWindowBrowser
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Native DWM call used by UseImmersiveDarkMode; a return value of 0 means success.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmSetWindowAttribute(
            System.IntPtr hwnd,
            int attr,
            ref int attrValue,
            int attrSize);

        /// <summary>
        /// Always filled with exactly six views in InitializeViews; position 0 is the primary view,
        /// and AddViewToGrid indexes this list.
        /// </summary>
        private List<BrowserView> _browserViews = new List<BrowserView>();
        /// <summary>
        /// Layout number currently chosen, also while a single view is maximized; ApplyLayout maps
        /// it to a grid shape.
        /// </summary>
        private int _currentLayoutScreens = 2;
        /// <summary>
        /// While true, ApplyLayout does nothing, so MainGrid keeps showing only the maximized view.
        /// </summary>
        private bool _isMaximized = false;
        /// <summary>
        /// Replaced by the loaded state in InitializeViews and updated in place by SaveAppState, so
        /// fields this window does not set keep their loaded values.
        /// </summary>
        private AppState _state = new AppState();
        /// <summary>
        /// Layout to return to when maximize is turned off; SaveAppState stores it instead of the
        /// current layout while a view is maximized.
        /// </summary>
        private int _preMaximizeLayout = 2;

        /// <summary>
        /// Dark-mode attribute ids for DwmSetWindowAttribute; UseImmersiveDarkMode picks one by
        /// Windows build number.
        /// </summary>
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE_BEFORE_20H1 = 19;
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

        public MainWindow()
        {
            InitializeComponent();

            // State and profiles are loaded from this folder, so it must exist before
            // InitializeViews runs.
            if (!Directory.Exists(App.AppDataPath))
            {
                Directory.CreateDirectory(App.AppDataPath);
            }

            // InitializeViews is async void, so everything up to its first await, including window
            // geometry, layout and the start of each view's initialization, runs inside this
            // constructor.
            InitializeViews();
            SizeChanged += MainWindow_SizeChanged;
            MainGrid.SizeChanged += MainGrid_SizeChanged;
            Loaded += MainWindow_Loaded;
        }

        private async void InitializeViews()
        {
            try
            {
                // Kept in _state so that SaveAppState later writes back a state object that still
                // holds every loaded field.
                _state = AppStateManager.LoadState();
                var state = _state;
                var profiles = ProfileManager.LoadProfiles();

                // Geometry is set before the window is shown, so it opens where it was last
                // closed.
                Top = state.WindowTop;
                Left = state.WindowLeft;
                Width = state.WindowWidth;
                Height = state.WindowHeight;
                WindowState = state.WindowState;

                // 6ビュー初期化
                for (int i = 1; i <= 6; i++)
                {
                    var view = new BrowserView();
                    // Only the first view is primary and only it raises layout changes; every view
                    // can ask to maximize itself.
                    view.IsPrimary = (i == 1);

                    if (view.IsPrimary)
                    {
                        view.LayoutChangeRequested += View_LayoutChangeRequested;
                    }
                    view.ToggleMaximizeRequested += View_ToggleMaximizeRequested;
                    // Any profile change in a view saves the whole application state at once.
                    view.ProfileChanged += (s, args) => 
                    {
                        SaveAppState();
                    };

                    _browserViews.Add(view);
                }

                // Layoutを先に適用
                _currentLayoutScreens = state.LayoutScreens;
                ApplyLayout(state.LayoutScreens);
                // The primary view's layout selector is set to match the restored layout.
                if (_browserViews.Count > 0 && _browserViews[0].IsPrimary)
                {
                    _browserViews[0].SetLayoutSelection(state.LayoutScreens);
                }

                // Saved state lists are read by position: entry index-1 belongs to view index, and
                // a list that is null or too short leaves the profile's value in place.
                var initTasks = new List<Task>();
                for (int i = 0; i < 6; i++)
                {
                    int index = i + 1;
                    Profile profile;
                    // With fewer than six saved profiles, the missing views get a default profile;
                    // for example, with two profiles view 3 uses name "User3" and folder
                    // "User3_Data".
                    if (profiles.Count < index)
                    {
                        profile = new Profile
                        {
                            Name = "User" + index,
                            DataFolderName = "User" + index + "_Data"
                        };
                    }
                    else
                    {
                        profile = profiles[index - 1];
                    }

                    // アプリケーションの統合プロファイル状態の復元
                    string userDataFolder = profile.DataFolderName;
                    // A saved data folder wins over the profile chosen by position; if a profile
                    // uses that folder its settings are used too, otherwise only the folder
                    // changes.
                    if (state.ViewProfileDataFolders != null && state.ViewProfileDataFolders.Count >= index && !string.IsNullOrEmpty(state.ViewProfileDataFolders[index - 1]))
                    {
                        userDataFolder = state.ViewProfileDataFolders[index - 1];
                        var restoredProfile = profiles.FirstOrDefault(p => p.DataFolderName == userDataFolder);
                        if (restoredProfile != null) profile = restoredProfile;
                    }

                    string windowName = "Window" + index;
                    // ウィンドウ固有のホームURLを決定（設定済みURLを優先）
                    string lastUrl = "";
                    // A profile's ConfiguredUrl is preferred over its Url when it is not empty.
                    string homeUrl = !string.IsNullOrEmpty(profile.ConfiguredUrl) ? profile.ConfiguredUrl : profile.Url;

                    // State により、Urlを ConfigureUrl に初期化する
                    if (state.ConfiguredUrls != null && state.ConfiguredUrls.Count >= index)
                    {
                        // An empty saved entry falls back to the profile's home URL, the same as
                        // having no entry at all.
                        if (!string.IsNullOrEmpty(state.ConfiguredUrls[index - 1]))
                        {
                            lastUrl = state.ConfiguredUrls[index - 1];
                        }
                        else
                        {
                            lastUrl = homeUrl;   // ベタがき初期化
                        }
                    }
                    else
                    {
                        lastUrl = homeUrl;   // ベタがき初期化
                    }
                    // restoredUrl is the page shown at start, the last visited URL if one was
                    // saved; lastUrl is the configured URL passed separately to the view.
                    string restoredUrl = lastUrl;

                    if (state.ViewUrls != null && state.ViewUrls.Count >= index && !string.IsNullOrEmpty(state.ViewUrls[index - 1]))
                    {
                        restoredUrl = state.ViewUrls[index - 1];
                    }

                    // 古い blank.html を指している場合は現在の空白ページに強制更新
                    if (lastUrl.Contains("blank.html") && lastUrl != ProfileManager.BlankPageUrl)
                    {
                        lastUrl = ProfileManager.BlankPageUrl;
                    }
                    // Both URLs are checked on their own, because either may hold an older blank
                    // page path.
                    if (restoredUrl.Contains("blank.html") && restoredUrl != ProfileManager.BlankPageUrl)
                    {
                        restoredUrl = ProfileManager.BlankPageUrl;
                    }

                    string viewName = profile.ViewName;
                    if (state.ViewNames != null && state.ViewNames.Count >= index && !string.IsNullOrEmpty(state.ViewNames[index - 1]))
                    {
                        viewName = state.ViewNames[index - 1];
                    }

                    bool currentHideMenu = profile.HideMenuBarInFullScreen;
                    // The boolean settings have no empty case, so any saved entry, true or false,
                    // replaces the profile's value.
                    if (state.HideMenuBarInFullScreen != null && state.HideMenuBarInFullScreen.Count >= index)
                    {
                        currentHideMenu = state.HideMenuBarInFullScreen[index - 1];
                    }

                    bool currentForceVideoMax = profile.IsForceVideoMaximizeEnabled;
                    if (state.ForceVideoMaximize != null && state.ForceVideoMaximize.Count >= index)
                    {
                        currentForceVideoMax = state.ForceVideoMaximize[index - 1];
                    }

                    bool isUrlBarVisible = profile.IsUrlBarVisible;
                    if (state.IsUrlBarVisible != null && state.IsUrlBarVisible.Count >= index)
                    {
                        isUrlBarVisible = state.IsUrlBarVisible[index - 1];
                    }

                    // Each view starts initializing here while it is already placed in MainGrid;
                    // the six calls run at once.
                    initTasks.Add(_browserViews[i].InitializeAsync(userDataFolder, restoredUrl, lastUrl, windowName, viewName, currentHideMenu, currentForceVideoMax, isUrlBarVisible));
                }

                // Awaiting all tasks makes a failure in any view reach the catch below; it is
                // reported, not rethrown.
                await Task.WhenAll(initTasks);
            }
            catch (Exception ex)
            {
                MessageBox.Show("InitializeViews Error: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reads the saved theme again from disk, since the window handle the title-bar call needs
        /// exists only once the window is loaded.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var settings = AppStateManager.LoadState();
            var theme = settings.Theme ?? "Light";
            ApplyTitleBarTheme(theme);

            var licState = LicenseManager.LoadState();
            // In shareware mode without a registered license, a single 15-minute timer shows the
            // trial-end message and then shuts the application down.
            if (App.IsSharewareMode && !licState.IsLicenseRegistered)
            {
                string title = System.Windows.Application.Current.TryFindResource("Title_Trial") as string ?? "Trial Version";
                var timer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromMinutes(15) // 15 minutes
                };
                timer.Tick += (s, args) =>
                {
                    // The timer is stopped first so that the message box cannot be shown a second
                    // time while it waits.
                    timer.Stop();
                    MessageBox.Show(System.Windows.Application.Current.TryFindResource("Msg_TrialEnd") as string ?? "Trial period ended.", title, MessageBoxButton.OK, MessageBoxImage.Information);
                    System.Windows.Application.Current.Shutdown(); // そのまま終了するように求める
                };
                timer.Start();
            }
        }

        private void Menu_Language_Ja_Click(object sender, RoutedEventArgs e)
        {
            var app = (App)System.Windows.Application.Current;
            app.ChangeLanguage("ja");
        }

        private void Menu_Language_En_Click(object sender, RoutedEventArgs e)
        {
            var app = (App)System.Windows.Application.Current;
            app.ChangeLanguage("en");
        }

        private void Menu_Theme_Light_Click(object sender, RoutedEventArgs e)
        {
            var app = (App)System.Windows.Application.Current;
            app.ChangeTheme("Light");
        }

        private void Menu_Theme_Dark_Click(object sender, RoutedEventArgs e)
        {
            var app = (App)System.Windows.Application.Current;
            app.ChangeTheme("Dark");
        }

        private void Menu_Exit_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void Menu_About_Click(object sender, RoutedEventArgs e)
        {
            var w = new VersionWindow();
            w.Owner = this;
            w.ShowDialog();
        }

        private void Menu_Readme_Click(object sender, RoutedEventArgs e)
        {
            string culture = ((App)System.Windows.Application.Current).CurrentLanguage;
            // Language "ja" picks the Japanese README; every other language picks the English one.
            string targetFile = culture == "ja" ? "README_JP.pdf" : "README_EN.pdf";
            string currentDir = System.AppDomain.CurrentDomain.BaseDirectory;
            string pdfPath = System.IO.Path.Combine(currentDir, targetFile);

            // If not found in bin, try project directory
            if (!System.IO.File.Exists(pdfPath))
            {
                // Falls back to the file three folders above the base directory; if neither file
                // exists, the first path is still tried.
                string projectPdfPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(currentDir, @"..\..\..", targetFile));
                if (System.IO.File.Exists(projectPdfPath))
                {
                    pdfPath = projectPdfPath;
                }
            }

            try
            {
                // UseShellExecute opens the PDF with the program associated with that file type,
                // and any error from the launch is shown below.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = pdfPath,
                    UseShellExecute = true
                });
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Could not open README: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Uses the preview event so the window sees F11 first; e.Handled is not set, so the
            // key still reaches child controls.
            if (e.Key == Key.F11)
            {
                ToggleFullScreen();
            }
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Both the current and the pre-maximize layout are set, so a change made while one view is
        /// maximized is applied when maximize is turned off.
        /// </summary>
        private void View_LayoutChangeRequested(object sender, int screens)
        {
            _currentLayoutScreens = screens;
            _preMaximizeLayout = screens;
            // Returns without change while a view is maximized, because ApplyLayout checks
            // _isMaximized.
            ApplyLayout(screens);
            
            // プライマリビューのラジオボタンを同期
            foreach (var view in _browserViews)
            {
                if (view.IsPrimary)
                {
                    view.SetLayoutSelection(screens);
                }
            }
        }

        /// <summary>
        /// The same request toggles both ways: from any view it turns maximize off, and otherwise
        /// the sending view fills the whole grid.
        /// </summary>
        private void View_ToggleMaximizeRequested(object sender, EventArgs e)
        {
            if (_isMaximized)
            {
                // 最大化を解除して元の状態に戻す
                _isMaximized = false;
                // All views get their buttons reset, since the request may come from a different
                // view than the one maximized.
                foreach (var view in _browserViews)
                {
                    view.UpdateMaximizeButton(false);
                }
                // Only runs after _isMaximized is false, or ApplyLayout would return at once.
                ApplyLayout(_preMaximizeLayout);
            }
            else
            {
                // A sender that is not a BrowserView leaves the state unchanged.
                if (sender is BrowserView targetView)
                {
                    _preMaximizeLayout = _currentLayoutScreens;
                    _isMaximized = true;
                    targetView.UpdateMaximizeButton(true);

                    // グリッドを1列1行に設定して対象のビューだけを表示
                    MainGrid.Children.Clear();
                    MainGrid.RowDefinitions.Clear();
                    MainGrid.ColumnDefinitions.Clear();

                    MainGrid.RowDefinitions.Add(new RowDefinition());
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition());

                    Grid.SetRow(targetView, 0);
                    Grid.SetColumn(targetView, 0);
                    MainGrid.Children.Add(targetView);
                }
            }
        }

        /// <summary>
        /// Rebuilds MainGrid for a layout number: 1 to 3 are views side by side, 4 is 2x2, 5 and 6
        /// are two or three rows, and 7 is two rows of three. Star tracks hold the views, and
        /// 5-pixel tracks between them hold splitters. Any other number leaves the grid empty after
        /// clearing.
        /// </summary>
        private void ApplyLayout(int screens)
        {
            if (_isMaximized)
            {
                return;
            }

            // Rows, columns and children are cleared together so no track or element from the
            // previous layout remains.
            MainGrid.Children.Clear();
            MainGrid.RowDefinitions.Clear();
            MainGrid.ColumnDefinitions.Clear();

            switch (screens)
            {
                case 1:
                    // 1x1
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    AddViewToGrid(0, 0, 0);
                    break;

                case 2:
                    // 1行2列
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    // Views sit in even columns (0, 2, 4) and splitters in the odd 5-pixel columns
                    // between them.
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    AddViewToGrid(0, 0, 0);
                    AddSplitter(1, 0);
                    AddViewToGrid(1, 2, 0);
                    break;

                case 3:
                    // 1行3列
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    AddViewToGrid(0, 0, 0);
                    AddSplitter(1, 0);
                    AddViewToGrid(1, 2, 0);
                    AddSplitter(3, 0);
                    AddViewToGrid(2, 4, 0);
                    break;

                case 5:
                    // 2行1列
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    AddViewToGrid(0, 0, 0);
                    // For row layouts, the arguments are column 0 and the splitter row, so views
                    // go in rows 0, 2 and 4.
                    AddSplitter(0, 1, isHorizontal: true);
                    AddViewToGrid(1, 0, 2);
                    break;

                case 6:
                    // 3行1列
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    
                    AddViewToGrid(0, 0, 0);
                    AddSplitter(0, 1, isHorizontal: true);
                    AddViewToGrid(1, 0, 2);
                    AddSplitter(0, 3, isHorizontal: true);
                    AddViewToGrid(2, 0, 4);
                    break;

                case 4:
                    // 2行2列
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    AddViewToGrid(0, 0, 0);
                    AddViewToGrid(1, 2, 0);
                    // The vertical splitter spans all three rows and the horizontal one all three
                    // columns, so both cross at cell (1,1); views 2 and 3 go in the bottom row.
                    AddSplitter(1, 0, span: 3);
                    AddSplitter(0, 1, isHorizontal: true, span: 3);
                    AddViewToGrid(2, 0, 2);
                    AddViewToGrid(3, 2, 2);
                    break;

                case 7:
                    // 2行3列
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                    MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    AddViewToGrid(0, 0, 0);
                    AddViewToGrid(1, 2, 0);
                    AddViewToGrid(2, 4, 0);

                    AddSplitter(1, 0, span: 3);
                    AddSplitter(3, 0, span: 3);
                    // One horizontal splitter spans all five columns, while the two vertical ones
                    // each span all three rows.
                    AddSplitter(0, 1, isHorizontal: true, span: 5);

                    AddViewToGrid(3, 0, 2);
                    AddViewToGrid(4, 2, 2);
                    AddViewToGrid(5, 4, 2);
                    break;
            }
        }

        /// <summary>
        /// Places view viewIndex at (col, row); an index past the end of the list is skipped
        /// without error.
        /// </summary>
        private void AddViewToGrid(int viewIndex, int col, int row)
        {
            if (viewIndex < _browserViews.Count)
            {
                var view = _browserViews[viewIndex];
                Grid.SetColumn(view, col);
                Grid.SetRow(view, row);
                MainGrid.Children.Add(view);
            }
        }

        /// <summary>
        /// Builds a 5-pixel splitter: a vertical one (default) is 5 wide and stretches down its
        /// column, a horizontal one is 5 high and stretches across its row. span extends it across
        /// rows for vertical splitters and across columns for horizontal ones.
        /// </summary>
        private void AddSplitter(int col, int row, bool isHorizontal = false, int span = 1)
        {
            var splitter = new GridSplitter
            {
                HorizontalAlignment = isHorizontal ? System.Windows.HorizontalAlignment.Stretch : System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = isHorizontal ? System.Windows.VerticalAlignment.Center : System.Windows.VerticalAlignment.Stretch,
                ShowsPreview = true,
                Width = isHorizontal ? double.NaN : 5,
                Height = isHorizontal ? 5 : double.NaN
            };
            // A resource reference, not a fixed brush, so a theme change updates the splitter
            // color.
            splitter.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, "SplitterBrush");

            Grid.SetColumn(splitter, col);
            Grid.SetRow(splitter, row);

            if (span > 1)
            {
                if (isHorizontal)
                {
                    Grid.SetColumnSpan(splitter, span);
                }
                else
                {
                    Grid.SetRowSpan(splitter, span);
                }
            }

            MainGrid.Children.Add(splitter);
        }

        private void ToggleFullScreen()
        {
            bool isFullScreen = false;
            // Full screen is detected by WindowStyle.None, with no separate flag; leaving it
            // always sets the window to Normal.
            if (WindowStyle == System.Windows.WindowStyle.None)
            {
                // 通常に戻す
                WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                WindowState = System.Windows.WindowState.Normal;
                MainMenu.Visibility = System.Windows.Visibility.Visible;
                ResizeMode = System.Windows.ResizeMode.CanResize;
                isFullScreen = false;
            }
            else
            {
                // 全画面（メニューバー非表示）
                WindowStyle = System.Windows.WindowStyle.None;
                WindowState = System.Windows.WindowState.Maximized;
                MainMenu.Visibility = System.Windows.Visibility.Collapsed;
                ResizeMode = System.Windows.ResizeMode.NoResize;
                isFullScreen = true;
            }

            // Each view is told the new mode so it can apply its own full-screen options.
            foreach (var view in _browserViews)
            {
                view.SetFullScreenMode(isFullScreen);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // State is saved after the Closing event is raised, whether or not a handler cancelled
            // the close.
            base.OnClosing(e);
            SaveAppState();
        }

        public void SaveAppState()
        {
            try
            {
                _state.WindowTop = this.Top;
                _state.WindowLeft = this.Left;
                _state.WindowWidth = this.Width;
                _state.WindowHeight = this.Height;
                _state.WindowState = this.WindowState;
                // While a view is maximized, the layout behind it is saved, so the next start
                // restores the grid and not the single view.
                _state.LayoutScreens = _isMaximized ? _preMaximizeLayout : _currentLayoutScreens;
                _state.Language = ((App)System.Windows.Application.Current).CurrentLanguage;
                _state.Theme = ((App)System.Windows.Application.Current).CurrentTheme;
                // ProfileWindow が保存した削除待ちフォルダを上書きしない
                _state.PendingDeletionFolders = AppStateManager.LoadState().PendingDeletionFolders;

                // 各ビューのURLと名前を保存
                _state.ViewUrls.Clear();
                // Lists are cleared and refilled in view order so entry i matches view i+1, as
                // InitializeViews reads them.
                _state.ViewNames.Clear();
                _state.HideMenuBarInFullScreen.Clear();
                _state.ForceVideoMaximize.Clear();
                _state.ViewProfileDataFolders.Clear();
                _state.ConfiguredUrls.Clear();
                _state.IsUrlBarVisible.Clear();

                for (int i = 0; i < _browserViews.Count; i++)
                {
                    var view = _browserViews[i];
                    _state.ViewUrls.Add(view.CurrentUrl);
                    _state.ViewNames.Add(view.ViewName);
                    _state.HideMenuBarInFullScreen.Add(view.HideMenuBarInFullScreen);
                    _state.ForceVideoMaximize.Add(view.IsForceVideoMaximizeEnabled);
                    _state.ViewProfileDataFolders.Add(view.UserDataFolder);
                    _state.ConfiguredUrls.Add(view.ConfiguredUrl);
                    _state.IsUrlBarVisible.Add(view.IsUrlBarVisible);
                }

                AppStateManager.SaveState(_state);
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown, so a failed save does not stop
                // the window from closing.
                MessageBox.Show("Error saving application state: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Passes the theme name to every view; the title bar is handled separately by
        /// ApplyTitleBarTheme.
        /// </summary>
        public void UpdateThemeForViews(string themeName)
        {
            foreach (var view in _browserViews)
            {
                view.SetTheme(themeName);
            }
        }

        // ダークモードの設定用
        private bool UseImmersiveDarkMode(IntPtr handle, bool enabled)  
        {
            // Below build 17763 no DWM call is made and false is returned. From build 18985
            // attribute 20 is used, and between those builds attribute 19.
            if (IsWindows10OrGreater(17763))
            {
                var attribute = DWMWA_USE_IMMERSIVE_DARK_MODE;
                if (IsWindows10OrGreater(18985))
                {
                    attribute = DWMWA_USE_IMMERSIVE_DARK_MODE;
                }
                else
                {
                    attribute = DWMWA_USE_IMMERSIVE_DARK_MODE_BEFORE_20H1;
                }

                int useImmersiveDarkMode = enabled ? 1 : 0;
                // Returns true only when DwmSetWindowAttribute returns 0.
                return DwmSetWindowAttribute(handle, attribute, ref useImmersiveDarkMode, sizeof(int)) == 0;
            }

            return false;
        }

        /// <summary>
        /// Checks major version 10 or higher and the build; the default of -1 accepts any build.
        /// For example, version 10.0.19045 passes for 17763 and for 18985.
        /// </summary>
        private static bool IsWindows10OrGreater(int build = -1)
        {
            return System.Environment.OSVersion.Version.Major >= 10 &&
                   System.Environment.OSVersion.Version.Build >= build;
        }

        public void ApplyTitleBarTheme(string themeName)
        {
            var handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Before the window has a native handle this returns without changing anything.
            if (handle == System.IntPtr.Zero)
            {
                return;
            }

            // Only the exact name "Dark" turns dark mode on; any other name turns it off. The
            // result of the call is not checked.
            if (themeName == "Dark")
            {
                UseImmersiveDarkMode(handle, true);
            }
            else
            {
                UseImmersiveDarkMode(handle, false);
            }
        }
    }
}
