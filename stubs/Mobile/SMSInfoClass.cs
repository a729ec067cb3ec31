// Stand-in for the device library's message-group record (PriviZo.Mobile.iPhone), which can't be
// had here: what SMSSync gathers about one conversation while it rebuilds msg_group.
using System.Collections.Generic;

namespace PriviZo.Mobile.iPhone
{
    /// <summary>
    /// 普通消息 is a conversation with one person, 四两合并消息 one with several (msg_group.type 1).
    /// </summary>
    public enum MessageGroupType
    {
        普通消息 = 0,
        四两合并消息 = 1
    }

    public class SMSInfoClass
    {
        public int GroupID { get; set; }
        public MessageGroupType GroupType { get; set; }
        public int NewestMsgID { get; set; }
        public int UnreadCount { get; set; }
        public List<string> AddressList { get; set; }
        public List<int> MsgIdList { get; set; }
        public long Hash { get; set; }
        public string IncludePrefixAddress { get; set; }
    }
}
