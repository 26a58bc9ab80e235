/*
 * Calls the Slack Web API over HTTP GET. Each public method builds a list of key-value parameters
 * and passes it to InvokeMethod, which turns it into a query string and sends it with the bot
 * token on one shared HttpClient. A non-200 status throws SlackClientException. A 200 body is
 * parsed twice with Newtonsoft: first as BaseResponse to check ok, then as the method's own
 * response type. When ok is false, a plain Exception carrying the raw body is thrown instead.
 * BaseUrl can be changed before any call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using valmetra.Standard.Slack.Transport;

namespace valmetra.Standard.Slack
{
    public class SlackClient
    {
        public string BaseUrl { get; set; } = "https://slack.com/api/";
        public SlackClient(string botToken)
        {
            BotToken = botToken;
            // One HttpClient per SlackClient, reused by every call on this instance.
            _client = new HttpClient();
        }
        public string BotToken { get; }
        #region private
        HttpClient _client;
        private async Task<string> InvokeMethod(string methodName, List<KeyValuePair<string, string>> parameter)
        {
            // Pairs with a null value are dropped, keys are sent as given and values are
            // URL-encoded. For example, [("channel","C1"),("thread_ts",null),("text","a b")] gives
            // "?channel=C1&text=a+b". A null or empty list gives "", while a list whose values are
            // all null gives just "?".
            var queryParams = parameter != null && parameter.Any()
                ? "?" + string.Join("&", parameter.Where(x => x.Value != null).Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value)))
                : "";
            // The token goes in the Authorization header, so it stays out of URLs that logs and proxies keep.
            var uri = BaseUrl + methodName + queryParams;
            var response = await _client.SendAsync(new HttpRequestMessage(HttpMethod.Get, uri) { Headers = { Authorization = new AuthenticationHeaderValue("Bearer", BotToken) } });
            // Only 200 counts as success; any other status, other 2xx codes included, throws with
            // the status code and the body read as a string.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return await response.Content.ReadAsStringAsync();
            }
            throw new SlackClientException("SlackApi Error @ " + methodName, Convert.ToInt32(response.StatusCode), await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Used when HTTP succeeded but Slack's ok flag is false; the whole JSON body becomes the
        /// exception message.
        /// </summary>
        private Exception CreateNonOkException(string callResult)
        {
            return new Exception(callResult);
        }

        #endregion
        #region API

        /// <summary>
        /// Sends no parameters, so the request URL carries no query string.
        /// </summary>
        public async Task<List<UserInfo>> ListUser()
        {
            var call = await InvokeMethod("users.list", null);
            // This first parse reads only ok; the body is parsed again into the full type only
            // when ok is true.
            var slackResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseResponse>(call);
            if (slackResponse.ok)
            {
                var callResult = Newtonsoft.Json.JsonConvert.DeserializeObject<UserListResponse>(call);
                return callResult.members;
            }
            else
            {
                throw CreateNonOkException(call);
            }
        }

        /// <summary>
        /// All three parameters are always sent, because none is null. Booleans become "True" or
        /// "False" through ToString, and a limit of 0 is sent as "0".
        /// </summary>
        public async Task<IEnumerable<ChannelItem>> ChannelsList(bool excludeArchived = false, bool excludeMembers = false, int limit = 0)
        {
            var param = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("excludeArchived",excludeArchived.ToString()),
                new KeyValuePair<string, string>("excludeMembers",excludeMembers.ToString()),
                new KeyValuePair<string, string>("limit",limit.ToString())
            };
            var call = await InvokeMethod("channels.list", param);
            var slackResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseResponse>(call);
            if (slackResponse.ok)
            {
                var callResult = Newtonsoft.Json.JsonConvert.DeserializeObject<ChannelListResponse>(call);
                return callResult.channels;
            }
            else
            {
                throw CreateNonOkException(call);
            }
        }

        /// <summary>
        /// useBlocks decides whether the text argument is sent under "blocks" or "text". icon_url,
        /// thread_ts and username are dropped from the query when null.
        /// </summary>
        public async Task<ChatPostMessageResponse> ChatPostMessage(string channel, string text, bool as_user = true, List<MessageAttachement> attachments = null,
           string icon_url = null, bool link_names = true, string thread_ts = null, bool unfurl_links = true, bool unfurl_media = false, string username = null, bool useBlocks = false)
        {
            var param = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("channel",channel),
                new KeyValuePair<string, string>(useBlocks ? "blocks" : "text",text),
                new KeyValuePair<string, string>("as_user",as_user.ToString()),
                new KeyValuePair<string, string>("icon_url",icon_url),
                new KeyValuePair<string, string>("link_names",link_names.ToString()),
                new KeyValuePair<string, string>("thread_ts",thread_ts),
                new KeyValuePair<string, string>("unfurl_links",unfurl_links.ToString()),
                new KeyValuePair<string, string>("unfurl_media",unfurl_media.ToString()),
                new KeyValuePair<string, string>("username",username)
            };
            // The whole list is serialized with Newtonsoft into one JSON string under the
            // "attachments" key; when null, the key is left out.
            if (attachments != null) param.Add(new KeyValuePair<string, string>("attachments", Newtonsoft.Json.JsonConvert.SerializeObject(attachments)));
            var call = await InvokeMethod("chat.postMessage", param);
            var slackResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseResponse>(call);
            if (slackResponse.ok)
            {
                // The whole body is returned, including ok, channel, ts and the echoed message.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<ChatPostMessageResponse>(call);
            }
            else
            {
                throw CreateNonOkException(call);
            }
        }

        /// <summary>
        /// Serializes the blocks with System.Text.Json, so Block's enum converter applies, and
        /// always passes useBlocks as true so the JSON goes under the "blocks" key.
        /// </summary>
        public async Task<ChatPostMessageResponse> ChatPostMessage(string channel, IEnumerable<Block> blocks, bool as_user = true, List<MessageAttachement> attachments = null,
          string icon_url = null, bool link_names = true, string thread_ts = null, bool unfurl_links = true, bool unfurl_media = false, string username = null)
        {
            return await ChatPostMessage(channel, JsonSerializer.Serialize(blocks), as_user, attachments, icon_url, link_names, thread_ts, unfurl_links, unfurl_media, username, true);
        }

        #endregion
    }
    /// <summary>
    /// Thrown by InvokeMethod for a non-200 response; callers read the numeric status and the raw
    /// body from it.
    /// </summary>
    public class SlackClientException : Exception
    {
        public SlackClientException(string message, int httpStatusCode, string responseBody) : base(message)
        {
            this.ResponseBody = responseBody;
            this.HttpStatusCode = httpStatusCode;
        }
        public string ResponseBody { get; }
        public int HttpStatusCode { get; }
    }
}
