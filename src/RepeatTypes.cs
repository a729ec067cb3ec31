/*
 * Repeat periods, from none to yearly, each stored as a fixed numeric code.
 */
namespace PriviZo.Functions.WebBackup
{
    /// <summary>
    /// 周期类型枚举
    /// </summary>
    public enum RepeatTypes
    {
        None = 0,
        EveryDay = 11,
        EveryWeek = 21,
        Every2Weeks = 22,
        EveryMonth = 31,
        EveryYear = 41
    }
}
