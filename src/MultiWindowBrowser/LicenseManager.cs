/*
 * Saves the registration status and the startup count to license.json next to the app state, using
 * the same JSON load and save helpers.
 */
namespace MultiWindowBrowser
{
    // ライセンス登録状態
    public class LicenseState
    {
        public bool IsLicenseRegistered { get; set; } = false;
        public int StartupCount { get; set; } = 0;
    }

    public static class LicenseManager
    {
        public static LicenseState LoadState() => AppStateManager.Load<LicenseState>("license.json");

        public static void SaveState(LicenseState state) => AppStateManager.Save("license.json", state);
    }
}
