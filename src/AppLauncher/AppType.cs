/*
 * Application kinds a captured program can be classified as, defaulting to Unknown.
 */
namespace AppLauncher
{
    public enum AppType
    {
        Unknown,
        MS_Office,
        WindowsExplorer,
        InternetExplorer,
        Chrome
    }
}
