// Stands in for the Slack Web API, which can't be reached here: it serves users.list,
// channels.list and chat.postMessage, as src/SlackClient.cs calls them, on loopback for a
// workspace read from a JSON file.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SlackApi
{
    public static class SlackApiServer
    {
        static long posts;

        /// <summary>
        /// Builds the server from command-line style args: --urls, and --workspace for a workspace
        /// file other than the shipped workspace.json.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.Create(args);
            var workspace = JsonNode.Parse(File.ReadAllText(app.Configuration["workspace"] ?? Path.Combine(AppContext.BaseDirectory, "workspace.json")));
            app.Run(context =>
            {
                var answer = Answer(workspace, context.Request);
                return Results.Json(answer, statusCode: (string)answer["error"] == "unknown_method" ? 404 : 200).ExecuteAsync(context);
            });
            return app;
        }

        static void Main(string[] args) => Create(args).Run();

        static JsonObject Answer(JsonNode workspace, HttpRequest request)
        {
            var query = request.Query;
            var path = request.Path.Value;
            var method = path.StartsWith("/api/") ? path.Substring(5) : null;
            if (method is not ("users.list" or "channels.list" or "chat.postMessage")) return Fail("unknown_method");
            if (request.Headers.Authorization != "Bearer " + (string)workspace["token"]) return Fail("invalid_auth");
            if (method == "users.list") return new JsonObject { ["ok"] = true, ["members"] = workspace["users"].DeepClone() };
            var channels = workspace["channels"].AsArray();
            if (method == "channels.list")
            {
                var list = channels.Where(c => query["excludeArchived"] != "True" || !(bool)c["is_archived"]).Select(c =>
                {
                    var channel = c.DeepClone().AsObject();
                    if (query["excludeMembers"] == "True") channel.Remove("members");
                    return channel;
                });
                if (int.TryParse(query["limit"], out var limit) && limit > 0) list = list.Take(limit);
                return new JsonObject { ["ok"] = true, ["channels"] = new JsonArray(list.ToArray()) };
            }

            var target = channels.FirstOrDefault(c => query["channel"] == (string)c["id"] || query["channel"] == (string)c["name"]);
            if (target == null) return Fail("channel_not_found");
            if ((bool)target["is_archived"]) return Fail("is_archived");
            string text = query["text"], blocks = query["blocks"], attachments = query["attachments"];
            if (string.IsNullOrEmpty(text) && string.IsNullOrEmpty(blocks) && string.IsNullOrEmpty(attachments)) return Fail("no_text");
            if (!string.IsNullOrEmpty(blocks) && ObjectArray(blocks)?.All(b => b["type"]?.GetValueKind() == JsonValueKind.String) != true) return Fail("invalid_blocks");
            var attached = string.IsNullOrEmpty(attachments) ? new JsonArray() : ObjectArray(attachments);
            if (attached == null) return Fail("invalid_attachments");
            for (var i = 0; i < attached.Count; i++) attached[i]["id"] = i + 1;

            var ts = $"{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}.{Interlocked.Increment(ref posts):D6}";
            Console.WriteLine($"post to {target["id"]} at {ts}: {text ?? blocks}");
            return new JsonObject
            {
                ["ok"] = true,
                ["channel"] = (string)target["id"],
                ["ts"] = ts,
                ["message"] = new JsonObject { ["type"] = "message", ["user"] = (string)workspace["bot"], ["text"] = text, ["ts"] = ts, ["attachments"] = attached }
            };
        }

        static JsonObject Fail(string error) => new JsonObject { ["ok"] = false, ["error"] = error };

        /// <summary>
        /// The JSON array of objects that a parameter holds, or null when it holds anything else.
        /// </summary>
        static JsonArray ObjectArray(string json)
        {
            try
            {
                return JsonNode.Parse(json) is JsonArray array && array.All(item => item is JsonObject) ? array : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
