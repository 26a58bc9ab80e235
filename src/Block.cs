/*
 * Models Slack message blocks as a tree, where each block has a type, text and optional child
 * blocks in fields, for the blocks overload of SlackClient.ChatPostMessage to serialize.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valmetra.Standard.Slack
{
    public enum BlockType
    {
        section,
        mrkdwn,
        plain_text
    }

    public class Block
    {

        /// <summary>
        /// The converter writes the enum member's name, such as "plain_text", instead of its
        /// number.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        public BlockType type
        {
            get; set;
        }
        public string text
        {
            get; set;
        }

        [JsonProperty("fields", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<Block> fields
        {
            get; set;
        }
    }
}
