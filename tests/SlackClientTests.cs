using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using SlackApi;
using valmetra.Standard.Slack.Transport;
using Xunit;

namespace valmetra.Standard.Slack.Tests
{
    /// <summary>
    /// The stand-in, started once in-process with the shipped workspace.json on a free loopback port.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public readonly WebApplication App = SlackApiServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
        public StandIn() => App.StartAsync().Wait();
        public string Root => App.Urls.First() + "/";
        public void Dispose() => App.StopAsync().Wait();
    }

    public class SlackClientTests : IClassFixture<StandIn>
    {
        readonly StandIn standIn;
        public SlackClientTests(StandIn standIn) => this.standIn = standIn;

        SlackClient Client(string token = "xoxb-local-test-token", string path = "api/") => new SlackClient(token) { BaseUrl = standIn.Root + path };

        [Fact]
        public async Task ListUser_returns_the_workspace_users()
        {
            var users = await Client().ListUser();
            Assert.Equal(new[] { "U00BOT", "U01ADA", "U02ALAN" }, users.Select(u => u.id));
            Assert.Equal("ada", users[1].name);
            Assert.Equal("Ada Lovelace", users[1].real_name);
        }

        [Fact]
        public async Task ChannelsList_sends_its_options()
        {
            var all = (await Client().ChannelsList()).ToList();
            Assert.Equal(new[] { "general", "dev", "old-project" }, all.Select(c => c.name));
            Assert.Equal(new[] { "U00BOT", "U01ADA", "U02ALAN" }, all[0].members);
            Assert.Equal("Company-wide news", all[0].topic.value);
            Assert.True(all[2].is_archived);

            Assert.DoesNotContain(await Client().ChannelsList(excludeArchived: true), c => c.is_archived);
            Assert.All(await Client().ChannelsList(excludeMembers: true), c => Assert.Null(c.members));
            Assert.Single(await Client().ChannelsList(limit: 1));
        }

        [Fact]
        public async Task ChatPostMessage_sends_text_and_attachments()
        {
            var attachments = new List<MessageAttachement>
            {
                new MessageAttachement { text = "first", fields = new List<AttachementField> { new AttachementField { title = "a", value = "b" } } },
                new MessageAttachement { text = "second" }
            };
            var response = await Client().ChatPostMessage("general", "a b & c=d", attachments: attachments);
            Assert.Equal("C01GEN", response.channel);
            Assert.Equal("a b & c=d", response.message.text);
            Assert.Equal(new[] { "first", "second" }, response.message.attachments.Select(a => a.text));
            Assert.Equal(new[] { 1, 2 }, response.message.attachments.Select(a => a.id));
        }

        [Fact]
        public async Task ChatPostMessage_sends_the_unfurl_options_and_the_token_outside_the_url()
        {
            string seen = null;
            var recorder = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
            recorder.Run(context =>
            {
                seen = context.Request.QueryString + " " + context.Request.Headers.Authorization;
                return context.Response.WriteAsync("{\"ok\":true}");
            });
            await recorder.StartAsync();
            await new SlackClient("xoxb-local-test-token") { BaseUrl = recorder.Urls.First() + "/" }.ChatPostMessage("general", "hi", unfurl_links: false, unfurl_media: true);
            await recorder.StopAsync();
            Assert.Equal("?channel=general&text=hi&as_user=True&link_names=True&unfurl_links=False&unfurl_media=True Bearer xoxb-local-test-token", seen);
        }

        [Fact]
        public async Task ChatPostMessage_sends_blocks()
        {
            var blocks = new[] { new Block { type = BlockType.section, text = "Hello", fields = new[] { new Block { type = BlockType.mrkdwn, text = "*hi*" } } } };
            var response = await Client().ChatPostMessage("dev", blocks);
            Assert.Equal("C02DEV", response.channel);
            Assert.Equal(response.ts, response.message.ts);
        }

        [Fact]
        public async Task An_ok_false_answer_throws_a_plain_Exception_with_the_body()
        {
            var wrongToken = Client("wrong");
            await AssertNotOk("invalid_auth", () => wrongToken.ListUser());
            await AssertNotOk("invalid_auth", () => wrongToken.ChannelsList());
            await AssertNotOk("invalid_auth", () => wrongToken.ChatPostMessage("general", "hi"));
            await AssertNotOk("channel_not_found", () => Client().ChatPostMessage("nowhere", "hi"));
            await AssertNotOk("no_text", () => Client().ChatPostMessage("general", ""));
        }

        static async Task AssertNotOk(string error, Func<Task> call)
        {
            var exception = await Assert.ThrowsAsync<Exception>(call);
            Assert.Equal("{\"ok\":false,\"error\":\"" + error + "\"}", exception.Message);
        }

        [Fact]
        public async Task A_non_200_answer_throws_SlackClientException()
        {
            var exception = await Assert.ThrowsAsync<SlackClientException>(() => Client(path: "").ListUser());
            Assert.Equal(404, exception.HttpStatusCode);
            Assert.Equal("{\"ok\":false,\"error\":\"unknown_method\"}", exception.ResponseBody);
        }
    }
}
