/*
 * Modal dialog that lists stored profiles, shows which windows use each one, and lets the user
 * pick, save as new, rename, duplicate or delete a profile. Profiles come from
 * ProfileManager.LoadProfiles, and usage comes from the saved AppState by matching its per-view
 * data folders against each profile's DataFolderName. Pick and save-as-new only record a result in
 * SelectedProfile, NewProfileName and IsSaveRequested, then close with DialogResult true for the
 * owner to act on. Rename, duplicate and delete write profiles.json at once and then call
 * LoadProfiles again, which rebuilds the list and its usage labels. Rename and delete also move or
 * remove the profile's data folder under App.AppDataPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace MultiWindowBrowser
{
    /// <summary>
    /// プロファイル管理ウィンドウ
    /// </summary>
    public partial class ProfileWindow : Window
    {
        /// <summary>
        /// Replaced with a fresh list on every LoadProfiles, so references to its items go stale
        /// after a reload.
        /// </summary>
        private List<Profile> _profiles = new List<Profile>();
        /// <summary>
        /// Compared exactly against DataFolderName to find the profile the calling window uses.
        /// </summary>
        private string _currentDataFolder;

        /// <summary>
        /// Set only by LoadButton_Click.
        /// </summary>
        public Profile? SelectedProfile { get; private set; }
        /// <summary>
        /// Set only by SaveButton_Click, together with IsSaveRequested being true.
        /// </summary>
        public string? NewProfileName { get; private set; }
        public bool IsSaveRequested { get; private set; }

        public ProfileWindow(string currentDataFolder, string windowName)
        {
            InitializeComponent();
            _currentDataFolder = currentDataFolder;
            
            // タイトル国際化
            string titleRes = this.FindResource("Title_ProfileWindow") as string ?? "Profile Manager";
            // For example, a resource "Profiles" and window "Window 2" give the title "Profiles -
            // Window 2".
            this.Title = $"{titleRes} - {windowName}";

            LoadProfiles();
        }

        private void LoadProfiles()
        {
            // Loads and, where needed, migrates the stored list, then marks each profile with the
            // windows that use it and rebinds the list box.
            _profiles = ProfileManager.LoadProfiles();
            
            // 使用中のウィンドウ情報を取得する
            try
            {
                // AppStateから取得する（これが最も確実）
                AppState state = AppStateManager.LoadState();
                if (state != null && state.ViewProfileDataFolders != null)
                {
                    Dictionary<Profile, List<string>> usageMap = new Dictionary<Profile, List<string>>();
                    
                    // Index i links ViewProfileDataFolders to ViewNames, so the two lists are read
                    // position by position.
                    for (int i = 0; i < state.ViewProfileDataFolders.Count; i++)
                    {
                        string folder = state.ViewProfileDataFolders[i];
                        if (string.IsNullOrEmpty(folder)) continue;

                        // プロファイル特定
                        var matchingProfile = _profiles.FirstOrDefault(p => 
                            p.DataFolderName == folder);
                        
                        // フォルダパスがファイル名も含む場合などを考慮してパスの末尾(ディレクトリ名)で比較
                        if (matchingProfile == null)
                        {
                            // Fallback for entries stored as full paths. For example,
                            // "C:\data\User2_Data" matches the DataFolderName "User2_Data".
                            matchingProfile = _profiles.FirstOrDefault(p => 
                                p.DataFolderName == Path.GetFileName(folder));
                        }

                        if (matchingProfile != null)
                        {
                             // Uses the saved view name when one exists at the same index, and
                             // otherwise a one-based label: i = 0 gives "Window 1".
                             string winName = (state.ViewNames != null && i < state.ViewNames.Count && !string.IsNullOrEmpty(state.ViewNames[i])) 
                                              ? state.ViewNames[i] : $"Window {i + 1}";
                             
                             // リストがない場合初期化
                             if (!usageMap.ContainsKey(matchingProfile)) 
                                 usageMap[matchingProfile] = new List<string>();
                             
                             // 重複排除しつつ追加
                             if (!usageMap[matchingProfile].Contains(winName))
                                 usageMap[matchingProfile].Add(winName);
                        }
                    }

                    // マップの内容を反映
                    foreach (var kvp in usageMap)
                    {
                        // DeleteButton_Click reads this value to refuse deleting a profile in use.
                        // Profiles with no matching window are not assigned here.
                        kvp.Key.WindowNamesForDisplay = string.Join(", ", kvp.Value);
                    }
                }
            }
            catch (Exception ex) 
            {
                // エラーで止めないようにする
                System.Diagnostics.Debug.WriteLine($"Error updating usage info: {ex.Message}");
            }

            // Clearing the source first makes the list box rebind even when the items changed in
            // place.
            ProfileListBox.ItemsSource = null; // 強制更新のためnullセット
            ProfileListBox.ItemsSource = _profiles;
            UpdateCurrentProfileDisplay();
        }

        private void UpdateCurrentProfileDisplay()
        {
            // DataFolderName が一致するものを探す
            var current = _profiles.FirstOrDefault(p => p.DataFolderName == _currentDataFolder);
            
            // 国際化
            string labelPrefix = Application.Current.TryFindResource("Label_CurrentProfile") as string ?? "Current Profile:";

            if (current != null)
            {
                CurrentProfileTextBlock.Text = $"{labelPrefix} {current.Name}";
            }
            else
            {
                // Shows the raw folder so the user can tell which data folder is in use when no
                // profile owns it.
                CurrentProfileTextBlock.Text = $"{labelPrefix} (Unknown: {_currentDataFolder})";
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // 入力ボックスで名前を取得
            string prompt = Application.Current.TryFindResource("Msg_EnterProfileName") as string ?? "Enter a new profile name:";
            string title = Application.Current.TryFindResource("Title_NewProfile") as string ?? "Create New Profile";
            var inputDialog = new InputBoxWindow(prompt, "", title);
            inputDialog.Owner = this;
            if (inputDialog.ShowDialog() == true)
            {
                string name = inputDialog.InputText;
                // Only null or empty input is rejected here.
                if (string.IsNullOrEmpty(name))
                {
                    string msg = Application.Current.TryFindResource("Msg_ProfileNameEmpty") as string ?? "Please enter a profile name.";
                    string t = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                    MessageBox.Show(msg, t, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Name comparison is case-sensitive, so "Work" and "work" count as different
                // profiles.
                if (_profiles.Any(p => p.Name == name))
                {
                    string overwritePrompt = Application.Current.TryFindResource("Msg_ProfileExistsOverwrite") as string ?? "A profile with the same name exists. Overwrite?";
                    string titleRes = Application.Current.TryFindResource("Title_Confirm") as string ?? "Confirm";
                    var result = MessageBox.Show(overwritePrompt, titleRes, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result != MessageBoxResult.Yes) return;
                }

                // ここでは再起動しない：結果を返して呼び出し元（MainWindow）で処理する
                NewProfileName = name;
                // The dialog itself writes nothing; the owner reads NewProfileName and
                // IsSaveRequested after ShowDialog returns true.
                IsSaveRequested = true;
                this.DialogResult = true;
                Close();
            }
        }


        private void ProfileListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ProfileListBox.SelectedItem != null)
            {
                // Double-clicking an item has the same effect as pressing Load.
                // MouseButtonEventArgs is itself a RoutedEventArgs.
                LoadButton_Click(sender, e);
            }
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProfileListBox.SelectedItem is Profile profile)
            {
                SelectedProfile = profile;
                // Cleared so the owner treats this as a pick rather than a save-as-new.
                IsSaveRequested = false;
                this.DialogResult = true;
                Close();
            }
            else
            {
                string msg = Application.Current.TryFindResource("Msg_SelectProfile") as string ?? "Please select a profile.";
                string t = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                MessageBox.Show(msg, t, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProfileListBox.SelectedItem is Profile profile)
            {
                // These six names are the defaults ProfileManager seeds when no profile file
                // exists.
                if (new[] { "User1", "User2", "User3", "User4", "User5", "User6" }.Contains(profile.Name))
                {
                    string msg = Application.Current.TryFindResource("Msg_ProfileProtected") as string ?? "This profile (User1-User4) cannot be modified or deleted.";
                    string t = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                    MessageBox.Show(msg, t, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                string prompt = Application.Current.TryFindResource("Msg_EnterProfileName") as string ?? "Enter a new profile name:";
                string title = Application.Current.TryFindResource("Title_RenameProfile") as string ?? "Rename Profile";
                var inputDialog = new InputBoxWindow(prompt, profile.Name, title);
                inputDialog.Owner = this;
                if (inputDialog.ShowDialog() == true)
                {
                    string newName = inputDialog.InputText;
                    if (string.IsNullOrEmpty(newName))
                    {
                        string msg = Application.Current.TryFindResource("Msg_ProfileNameEmpty") as string ?? "Please enter a profile name.";
                        string t = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                        MessageBox.Show(msg, t, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Renaming to the profile's own current name passes this check.
                    if (_profiles.Any(p => p.Name == newName && p != profile))
                    {
                        string msg = Application.Current.TryFindResource("Msg_ProfileNameExists") as string ?? "A profile with the same name already exists.";
                        string t = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                        MessageBox.Show(msg, t, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // プロファイル名を更新し、データフォルダ名も新しい名前に合わせて変更する
                    // App.AppDataPath 直下にあることを前提とする（相対パスの場合も含む）
                    string oldDataFolderName = profile.DataFolderName;
                    string newDataFolderName = ProfileManager.GetSafeDataFolderName(newName);
                    
                    // Both paths are resolved under App.AppDataPath.
                    string oldPath = Path.Combine(App.AppDataPath, oldDataFolderName);
                    string newPath = Path.Combine(App.AppDataPath, newDataFolderName);

                    bool dataFolderRenamed = false;
                    bool folderNameChanged = false;

                    // フォルダ名が変わるかチェック
                    if (!oldPath.Equals(newPath, StringComparison.OrdinalIgnoreCase))
                    {
                        folderNameChanged = true;
                        
                        // 移動先に同名フォルダがあるかチェック
                        if (Directory.Exists(newPath))
                        {
                             string msg = Application.Current.TryFindResource("Msg_ProfileNameExists") as string ?? "Data folder exists.";
                             string t = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                             MessageBox.Show($"{msg} ({newDataFolderName})", t, MessageBoxButton.OK, MessageBoxImage.Error);
                             return;
                        }

                        // 旧フォルダが存在すれば移動（リネーム）を試みる
                        // 注意: リネーム（移動）できるのは「誰もそのフォルダを掴んでいない」時だけ。
                        // 万が一失敗しても名前変更はさせる。
                        
                        // ★重要: リネーム直前に GC を実行して、WebView2 等のリソースを解放させる
                        System.GC.Collect();
                        // Runs pending finalizers so that handles held by finalizable objects are
                        // released before the move is tried.
                        System.GC.WaitForPendingFinalizers();

                        try
                        {
                            if (Directory.Exists(oldPath))
                            {
                                // The move fails while any file in the folder is still open.
                                Directory.Move(oldPath, newPath);
                                dataFolderRenamed = true;
                            }
                            else
                            {
                                // 旧フォルダが無い場合（新規プロファイルなど）は単にパス変更のみOKとする
                                dataFolderRenamed = true; 
                            }
                        }
                        catch (IOException)
                        {
                             // 使用中などの理由で失敗した場合
                             dataFolderRenamed = false;
                        }
                        catch (Exception)
                        {
                            // On failure the profile keeps its old DataFolderName, so it still
                            // points at the data that exists on disk.
                            dataFolderRenamed = false;
                        }
                    }
                    else
                    {
                         // 大文字小文字だけの違いや同一パス指定
                         dataFolderRenamed = true;
                         folderNameChanged = false;
                    }

                    // 名前更新
                    profile.Name = newName;
                    
                    // フォルダ名が変わり、移動にも成功した場合のみ、データフォルダ名を更新
                    if (dataFolderRenamed && folderNameChanged)
                    {
                        // Updated only after a successful move, or when no old folder existed.
                        profile.DataFolderName = newDataFolderName;
                    }
                    
                    ProfileManager.SaveProfiles(_profiles);
                    // Reloading after the save recomputes the usage labels and gives the list box
                    // fresh instances.
                    LoadProfiles();
                    
                    string titleRes = Application.Current.TryFindResource("Title_Info") as string ?? "Completed";
                    // The message is chosen from the two flags: moved, move failed, or no folder
                    // change.
                    if (dataFolderRenamed && folderNameChanged)
                    {
                         MessageBox.Show(Application.Current.TryFindResource("Msg_ProfileRenamedAndFolder") as string ?? "Profile and data folder renamed.", titleRes, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else if (!dataFolderRenamed && folderNameChanged)
                    {
                        // フォルダ移動失敗
                        MessageBox.Show(Application.Current.TryFindResource("Msg_ProfileRenamedFolderFailed") as string ?? "Profile renamed. Data folder could not be renamed.", titleRes, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                         MessageBox.Show(Application.Current.TryFindResource("Msg_ProfileRenamed") as string ?? "Profile renamed.", titleRes, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            else
            {
                 string msg = Application.Current.TryFindResource("Msg_SelectProfile") as string ?? "Please select a profile.";
                 string t = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                 MessageBox.Show(msg, t, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void DuplicateButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProfileListBox.SelectedItem is Profile profile)
            {
                try
                {
                    // 新しい名前を決定 (重複回避)
                    string newName = profile.Name + "_copy";
                    int counter = 1;
                    // Picks the first free name. If "A_copy" is taken, the loop tries "A_copy1",
                    // then "A_copy2", and so on.
                    while (_profiles.Any(p => p.Name == newName))
                    {
                        newName = $"{profile.Name}_copy{counter}";
                        counter++;
                    }

                    // 新しいデータフォルダ名
                    // ★重要: ProfileManagerの共通メソッドで生成する
                    string sourceDataPath = Path.Combine(App.AppDataPath, profile.DataFolderName);
                    string safeNewDataFolderName = ProfileManager.GetSafeDataFolderName(newName);
                    string destDataPath = Path.Combine(App.AppDataPath, safeNewDataFolderName);

                    // フォルダ名重複回避ループ
                    while (_profiles.Any(p => p.Name == newName) || Directory.Exists(destDataPath))
                    {
                        newName = $"{profile.Name}_copy{counter}";
                        // 名前が変わるとフォルダ名も変わるので再計算
                        safeNewDataFolderName = ProfileManager.GetSafeDataFolderName(newName);
                        destDataPath = Path.Combine(App.AppDataPath, safeNewDataFolderName);
                        counter++;
                    }

                    // 新しいプロファイルオブジェクト作成
                    Profile newProfile = new Profile
                    {
                        Name = newName,
                        Url = profile.Url,
                        ViewName = profile.ViewName,
                        DataFolderName = safeNewDataFolderName,
                        ConfiguredUrl = profile.ConfiguredUrl,
                        HideMenuBarInFullScreen = profile.HideMenuBarInFullScreen,
                        IsForceVideoMaximizeEnabled = profile.IsForceVideoMaximizeEnabled,
                        IsUrlBarVisible = profile.IsUrlBarVisible
                    };

                    // フォルダコピー (再帰)
                    if (Directory.Exists(sourceDataPath))
                    {
                        // A source with no data folder yields a profile whose folder is not
                        // created here.
                        CopyDirectory(sourceDataPath, destDataPath);
                    }

                    // リストに追加して保存
                    _profiles.Add(newProfile);
                    // Any exception up to this point skips adding and saving, and goes to the
                    // error message below.
                    ProfileManager.SaveProfiles(_profiles);
                    LoadProfiles();
                    
                    string msg = Application.Current.TryFindResource("Msg_ProfileDuplicated") as string ?? "Profile duplicated.";
                    string title = Application.Current.TryFindResource("Title_Info") as string ?? "Completed";
                    MessageBox.Show($"{msg}\n{profile.Name} -> {newName}", title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    string msgBase = Application.Current.TryFindResource("Msg_UnexpectedError") as string ?? "Unexpected error.";
                    string title = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                    MessageBox.Show($"{msgBase}\n{ex.Message}", title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                string msg = Application.Current.TryFindResource("Msg_SelectProfileToDuplicate") as string ?? "Please select a profile to duplicate.";
                string title = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // ディレクトリ再帰コピー
        private static void CopyDirectory(string sourceDir, string destinationDir)
        {
            // Copies files first, then recurses into each subdirectory, creating each destination
            // level as it goes.
            var dir = new DirectoryInfo(sourceDir);
            if (!dir.Exists)
                throw new DirectoryNotFoundException($"Source directory does not exist or could not be found: {sourceDir}");

            // The subdirectory list is read before the destination is created.
            DirectoryInfo[] dirs = dir.GetDirectories();
            Directory.CreateDirectory(destinationDir);

            foreach (FileInfo file in dir.GetFiles())
            {
                try 
                {
                    string targetFilePath = Path.Combine(destinationDir, file.Name);
                    // An existing target file throws IOException and is skipped, as is a locked
                    // file. Other exception types propagate to the caller.
                    file.CopyTo(targetFilePath, false); // 上書きしない
                }
                catch (IOException)
                {
                    // 使用中などでコピーに失敗しても無視して続行（キャッシュファイル等でよくある）
                }
            }

            foreach (DirectoryInfo subDir in dirs)
            {
                string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                CopyDirectory(subDir.FullName, newDestinationDir);
            }
        }

        /// <summary>
        /// async void so the retry delays below wait without blocking the UI thread.
        /// </summary>
        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProfileListBox.SelectedItem is Profile profile)
            {
                if (new[] { "User1", "User2", "User3", "User4", "User5", "User6" }.Contains(profile.Name))
                {
                    string msg = Application.Current.TryFindResource("Msg_ProfileProtected") as string ?? "This profile (User1-User4) cannot be modified or deleted.";
                    string t = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                    MessageBox.Show(msg, t, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Non-empty when LoadProfiles matched this profile to a window in the saved state.
                if (!string.IsNullOrEmpty(profile.WindowNamesForDisplay))
                {
                    string msg = Application.Current.TryFindResource("Msg_ProfileInUse") as string ?? "This profile is currently in use and cannot be deleted.";
                    string t = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                    MessageBox.Show(msg, t, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string prompt = Application.Current.TryFindResource("Msg_ConfirmDeleteProfile") as string ?? "Delete this profile?";
                string titleRes = Application.Current.TryFindResource("Title_Confirm") as string ?? "Confirm";
                var confirmDialog = new ConfirmationWindow($"{prompt}\n'{profile.Name}'", titleRes);
                confirmDialog.Owner = this;
                if (confirmDialog.ShowDialog() == true)
                {
                    // The list entry is removed and saved before the folder is touched, so it
                    // stays removed even if the folder cannot be deleted.
                    _profiles.Remove(profile);
                    ProfileManager.SaveProfiles(_profiles);
                    LoadProfiles();

                    // データフォルダも削除
                    string dataFolderPath = Path.Combine(App.AppDataPath, profile.DataFolderName);
                    if (Directory.Exists(dataFolderPath))
                    {
                        // WebView2等が残した未解放ファイルをクリアするためにGCを強制実行
                        System.GC.Collect();
                        System.GC.WaitForPendingFinalizers();

                        bool deleted = false;
                        // With 10 attempts and a 200 ms wait between them, and no wait after the
                        // last attempt, the handler waits at most 9 × 200 = 1800 ms.
                        int maxRetries = 10;
                        int delay = 200; // ms

                        for (int i = 0; i < maxRetries; i++)
                        {
                            try
                            {
                                // 強制削除を試行
                                Directory.Delete(dataFolderPath, true);
                                deleted = true;
                                break;
                            }
                            catch (IOException)
                            {
                                // まだロックされている場合はリトライ
                            }
                            catch (UnauthorizedAccessException)
                            {
                            }
                            catch (Exception)
                            {
                                // その他の例外
                            }
                            
                            if (i < maxRetries - 1)
                            {
                                // The window stays responsive during this wait.
                                await System.Threading.Tasks.Task.Delay(delay);
                            }
                        }

                        // After every attempt fails, the full path is recorded in
                        // AppState.PendingDeletionFolders at most once.
                        if (!deleted)
                        {
                            try
                            {
                                AppState state = AppStateManager.LoadState();
                                if (!state.PendingDeletionFolders.Contains(dataFolderPath))
                                {
                                    state.PendingDeletionFolders.Add(dataFolderPath);
                                    AppStateManager.SaveState(state);
                                }

                                string msg = Application.Current.TryFindResource("Msg_DataFolderDeleteScheduled") as string ?? "The data folder could not be deleted because it is in use.\nDeletion will be attempted at the next startup.";
                                string title = Application.Current.TryFindResource("Title_Information") as string ?? "Information";
                                MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            catch (Exception ex)
                            {
                                string? msgBase = Application.Current.TryFindResource("Msg_UnexpectedError") as string;
                                // The title is fixed to "Error" here. If the resource is missing,
                                // msgBase is null and the message shows only the exception text.
                                MessageBox.Show($"{msgBase}\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                }
            }
            else
            {
                string msg = Application.Current.TryFindResource("Msg_SelectProfileToDelete") as string ?? "Please select a profile to delete.";
                string t = Application.Current.TryFindResource("Title_Error") as string ?? "Error";
                MessageBox.Show(msg, t, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false tells the owner that nothing was picked or requested.
            DialogResult = false;
            Close();
        }
    }
}
