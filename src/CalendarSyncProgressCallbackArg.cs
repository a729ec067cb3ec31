namespace PriviZo.Functions.WebBackup
{
    using PriviZo.Functions.PDI;

    /// <summary>
    /// Return value presumably lets the caller stop; arguments are total, current, title.
    /// </summary>
    public delegate bool CalendarSyncCallback(int total, int current, string title);

    /// <summary>
    /// Note the order differs from CalendarSyncCallback: current comes before total.
    /// </summary>
    public delegate bool LoadContactProgressCallback(int current, int total, string text);
}
