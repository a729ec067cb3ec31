/*
 * Progress callback with total, current count and title, returning a bool.
 */
namespace PriviZo.Functions.WebBackup
{
    public delegate bool CalendarSyncCallback(int total, int current, string title);
}
