using System.Collections.Generic;

namespace valmetra.Standard.Slack.Transport
{
    /// <summary>
    /// Every answer is first read as this type just to check ok. The derived types then add the
    /// payload for each method.
    /// </summary>
    public class BaseResponse
    {
        public bool ok { get; set; }
    }

    public class ChannelListResponse : BaseResponse
    {
        public List<ChannelItem> channels { get; set; }
    }


    public class AttachmentResponseItem
    {
        public string text { get; set; }
        public int id { get; set; }
        public string fallback { get; set; }
    }

    public class AttachementField
    {
        public string title { get; set; }
        public string value { get; set; }
    }


    /// <summary>
    /// Returned whole from ChatPostMessage once ok is true.
    /// </summary>
    public class ChatPostMessageResponse : BaseResponse
    {
        public string channel { get; set; }
        public string ts { get; set; }
        public MessageResponseItem message { get; set; }
    }


    public class InfoItem
    {
        public string value { get; set; }
        public string creator { get; set; }
        public int last_set { get; set; }
    }

    public class UserListResponse : BaseResponse
    {
        public List<UserInfo> members { get; set; }
    }
}
