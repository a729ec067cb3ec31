namespace PriviZo.Functions.WebBackup
{
    /// <summary>
    /// 联系人标签类型
    /// </summary>
    public class LabelKeyType
    {

        /// <summary>
        /// 工作
        /// </summary>
        public const string Work = "WORK";

        /// <summary>
        ///家庭
        /// </summary>
        public const string Home = "HOME";

        /// <summary>
        /// 其它
        /// </summary>
        public const string Other = "OTHER";

        /// <summary>
        /// 自定义
        /// </summary>
        public const string Custom = "CUSTOM";

        //****************************时间

        /// <summary>
        /// 纪念日
        /// </summary>
        public const string Anniversary = "ANNIVERSARY";//纪念日

        //****************************电话

        /// <summary>
        /// 传呼微系统
        /// </summary>
        public const string Pager = "PAGER";//传呼微系统
        /// <summary>
        /// 手机
        /// </summary>
        public const string Mobile = "MOBILE";//手机
    }
}
