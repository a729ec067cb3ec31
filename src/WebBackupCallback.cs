/*
 * Progress callback with total, current count and text, plus a ref cancel flag.
 */
namespace PriviZo.Functions.WebBackup
{
    public delegate void WebBackupCallback(int total, int current, string text, ref bool cancel);
}
