/*
 * Holds the shapes Newtonsoft maps Slack JSON onto, with property names matching the JSON keys
 * since there are no attributes. Every response type derives from BaseResponse, so ok is read with
 * the payload. MessageAttachement and AttachementField go the other way, serialized into the
 * outgoing attachments parameter.
 */
using System.Collections.Generic;

namespace valmetra.Standard.Slack.Transport
{
    /// <summary>
    /// SlackClient parses every 200 body into this type first, and it reads the typed response only
    /// when ok is true.
    /// </summary>
    public class BaseResponse
    {
        public bool ok { get; set; }
    }

    public class ChannelListResponse : BaseResponse
    {
        /// <summary>
        /// Returned to callers of ChannelsList as parsed; this is null if the body has no channels
        /// key.
        /// </summary>
        public List<ChannelItem> channels { get; set; }
    }

    public class ChannelItem
    {
        public string id { get; set; }
        public string name { get; set; }
        public bool is_archived { get; set; }
        /// <summary>
        /// Holds the member ids as strings.
        /// </summary>
        public List<string> members { get; set; }
        public InfoItem topic { get; set; }
        public InfoItem purpose { get; set; }
    }

    /// <summary>
    /// What a caller attaches to a message. ChatPostMessage sends the list as one JSON string.
    /// </summary>
    public class MessageAttachement
    {
        public string fallback { get; set; }
        public string title { get; set; }
        public string text { get; set; }
        /// <summary>
        /// Serialized as nested objects, each holding a title and value.
        /// </summary>
        public List<AttachementField> fields { get; set; }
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


    public class ChatPostMessageResponse : BaseResponse
    {
        public string channel { get; set; }
        /// <summary>
        /// Slack's message timestamp is kept as a string, not as a number.
        /// </summary>
        public string ts { get; set; }
        public MessageResponseItem message { get; set; }
    }

    public class MessageResponseItem
    {
        public string type { get; set; }
        public string user { get; set; }
        public string text { get; set; }
        public string ts { get; set; }
        /// <summary>
        /// Holds attachments as Slack echoes them back, a different shape from the
        /// MessageAttachement that was sent.
        /// </summary>
        public List<AttachmentResponseItem> attachments { get; set; }
    }


    public class InfoItem
    {
        public string value { get; set; }
        public string creator { get; set; }
        public int last_set { get; set; }
    }

    public class UserListResponse : BaseResponse
    {
        /// <summary>
        /// ListUser returns this list itself, so it is null if the key is absent.
        /// </summary>
        public List<UserInfo> members { get; set; }
    }

    public class UserInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string real_name { get; set; }
    }
}
