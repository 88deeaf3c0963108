namespace AppLauncher
{
    /// <summary>
    /// NotRunning comes first, so an app that is loaded but not yet refreshed is not taken for running.
    /// </summary>
    public enum Status
    {
        NotRunning,
        Running
    }
}
