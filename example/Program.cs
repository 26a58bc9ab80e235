// Runs the library's calls against a Slack Web API address: dotnet run --project example -- <api url> <token> <channel>
using valmetra.Standard.Slack;
using valmetra.Standard.Slack.Transport;

var client = new SlackClient(args[1]) { BaseUrl = args[0] };
var channel = args[2];
try
{
    foreach (var user in await client.ListUser())
        Console.WriteLine($"user {user.id} {user.name} ({user.real_name})");
    foreach (var item in await client.ChannelsList(excludeArchived: true))
        Console.WriteLine($"channel #{item.name}: {item.topic?.value}");

    var attachment = new MessageAttachement
    {
        fallback = "Build 42 passed",
        title = "Build 42",
        text = "All tests passed",
        fields = new List<AttachementField> { new AttachementField { title = "Branch", value = "main" } }
    };
    var posted = await client.ChatPostMessage(channel, "Build report & status", attachments: new List<MessageAttachement> { attachment });
    Console.WriteLine($"posted {posted.ts}: {posted.message.text}, attachment ids {string.Join(", ", posted.message.attachments.Select(a => a.id))}");

    var section = new Block { type = BlockType.section, text = "Release notes", fields = new[] { new Block { type = BlockType.mrkdwn, text = "*v1.2* is out" } } };
    var postedBlocks = await client.ChatPostMessage(channel, new[] { section });
    Console.WriteLine($"posted blocks {postedBlocks.ts}");
}
catch (SlackClientException e)
{
    Console.WriteLine($"{e.Message}: HTTP {e.HttpStatusCode} {e.ResponseBody}");
}
catch (Exception e)
{
    Console.WriteLine(e.Message);
}
