// Stand-in for the OpenAI service, which can't be reached here: an HTTP server on 127.0.0.1 whose
// replies are computed from each request (nothing is canned). Run it as `OpenAIStandIn.exe PORT`,
// or start it in-process with OpenAIStandIn.Start(port). It does no language modelling and no
// speech recognition.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class OpenAIStandIn : IDisposable
{
    public static readonly string[] Models = { "gpt-4o-mini", "gpt-4o", "gpt-4-turbo", "text-embedding-ada-002", "whisper-1" };
    /// <summary>
    /// The service's text-embedding-ada-002 vectors have 1536 entries scaled to length one; these
    /// have 64 entries holding raw word counts.
    /// </summary>
    public const int EmbeddingLength = 64;
    private readonly HttpListener _listener = new HttpListener();

    public static void Main(string[] args)
    {
        using (Start(int.Parse(args[0])))
        {
            Console.WriteLine("OpenAI stand-in listening on http://127.0.0.1:" + args[0] + "/v1");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public static OpenAIStandIn Start(int port)
    {
        var server = new OpenAIStandIn();
        server._listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        server._listener.Start();
        new Thread(server.Serve) { IsBackground = true }.Start();
        return server;
    }

    public void Dispose() => _listener.Close();

    private void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = _listener.GetContext(); }
            catch (Exception) { return; }
            ThreadPool.QueueUserWorkItem(_ => Handle(context));
        }
    }

    private static void Handle(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            var request = context.Request;
            var key = (request.Headers["Authorization"] ?? "").Replace("Bearer", "").Trim();
            // Any key of the form sk- followed by letters, digits, _ or - passes here; the OpenAI
            // service accepts only keys it has issued.
            if (!Regex.IsMatch(key, "^sk-[A-Za-z0-9_-]+$"))
            {
                Reply(response, 401, Error("Incorrect API key provided."));
                return;
            }
            var path = request.Url.AbsolutePath.TrimEnd('/');
            if (request.HttpMethod == "GET" && path == "/v1/models")
            {
                // Each model here carries only id and object. The service also gives created and
                // owned_by, and lists the models the key may use rather than a fixed five.
                Reply(response, 200, new JObject { ["object"] = "list", ["data"] = new JArray(Models.Select(m => new JObject { ["id"] = m, ["object"] = "model" })) });
            }
            else if (request.HttpMethod == "POST" && path == "/v1/embeddings")
            {
                // Here input must be a single string, and the requested model is ignored. The
                // service also takes a list of inputs and returns one embedding for each.
                var text = (string)JObject.Parse(ReadText(request))["input"];
                var data = new JObject { ["object"] = "embedding", ["index"] = 0, ["embedding"] = new JArray(Embed(text)) };
                Reply(response, 200, new JObject { ["object"] = "list", ["data"] = new JArray(data), ["model"] = "text-embedding-ada-002" });
            }
            else if (request.HttpMethod == "POST" && path == "/v1/chat/completions")
            {
                Chat(JObject.Parse(ReadText(request)), response);
            }
            else if (request.HttpMethod == "POST" && path == "/v1/audio/transcriptions")
            {
                var parts = ReadMultipart(request);
                if (!parts.ContainsKey("file") || !parts.ContainsKey("model"))
                    Reply(response, 400, Error("The request needs a file and a model."));
                else
                    Reply(response, 200, new JObject { ["text"] = Describe(parts["file"]) });
            }
            else
            {
                Reply(response, 404, Error("Unknown path " + path));
            }
        }
        catch (Exception ex)
        {
            Reply(response, 400, Error(ex.Message));
        }
    }

    /// <summary>Word counts hashed into a fixed number of buckets: texts that share words score higher.</summary>
    public static float[] Embed(string text)
    {
        var vector = new float[EmbeddingLength];
        foreach (Match word in Regex.Matches((text ?? "").ToLowerInvariant(), @"\w+"))
        {
            uint hash = 2166136261;
            foreach (var c in word.Value) hash = (hash ^ c) * 16777619;
            vector[hash % EmbeddingLength] += 1;
        }
        return vector;
    }

    /// <summary>
    /// A tool call when a function is offered and named in the last user message (its arguments are
    /// that message's name=value pairs); after a tool message its result; else the user's text.
    /// </summary>
    private static void Chat(JObject body, HttpListenerResponse response)
    {
        var messages = (JArray)body["messages"];
        var last = messages.Last;
        var userText = Text(messages.LastOrDefault(m => (string)m["role"] == "user")?["content"]);
        string content = (string)last["role"] == "tool" ? Text(last["content"]) : userText;
        JObject call = null;
        var offered = (body["tools"] as JArray)?.Select(t => (string)t["function"]?["name"]).ToList() ?? new List<string>();
        if ((string)last["role"] != "tool" && (string)body["tool_choice"] != "none")
        {
            var name = offered.FirstOrDefault(n => Regex.IsMatch(userText, @"\b" + Regex.Escape(n) + @"\b"));
            if (name != null)
            {
                var arguments = new JObject();
                foreach (Match pair in Regex.Matches(userText, @"(\w+)=(\S+)"))
                {
                    var value = pair.Groups[2].Value;
                    arguments[pair.Groups[1].Value] = double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number) ? number
                        : value == "true" || value == "false" ? (JToken)(value == "true") : value;
                }
                call = new JObject { ["id"] = "call_" + Guid.NewGuid().ToString("N").Substring(0, 8), ["type"] = "function", ["function"] = new JObject { ["name"] = name, ["arguments"] = arguments.ToString(Formatting.None) } };
                content = null;
            }
        }
        var finish = call == null ? "stop" : "tool_calls";
        if ((bool?)body["stream"] != true)
        {
            var message = new JObject { ["role"] = "assistant", ["content"] = content };
            if (call != null) message["tool_calls"] = new JArray(call);
            // These counts are messages and characters, not tokens: two messages and the reply
            // "hello" give 2, 5 and 7.
            var usage = new JObject { ["prompt_tokens"] = messages.Count, ["completion_tokens"] = (content ?? "").Length, ["total_tokens"] = messages.Count + (content ?? "").Length };
            // The service's reply also has id, created and model fields; this one omits them.
            Reply(response, 200, new JObject { ["object"] = "chat.completion", ["choices"] = new JArray(new JObject { ["index"] = 0, ["message"] = message, ["finish_reason"] = finish }), ["usage"] = usage });
            return;
        }
        // Streamed: the reply in pieces of at most eight characters, then the finish reason and [DONE].
        var deltas = new List<JObject>();
        if (call == null)
        {
            foreach (var piece in Pieces(content)) deltas.Add(new JObject { ["content"] = piece });
        }
        else
        {
            var function = (JObject)call["function"];
            deltas.Add(new JObject { ["tool_calls"] = new JArray(new JObject { ["index"] = 0, ["id"] = call["id"], ["type"] = "function", ["function"] = new JObject { ["name"] = function["name"], ["arguments"] = "" } }) });
            foreach (var piece in Pieces((string)function["arguments"]))
                deltas.Add(new JObject { ["tool_calls"] = new JArray(new JObject { ["index"] = 0, ["function"] = new JObject { ["arguments"] = piece } }) });
        }
        response.StatusCode = 200;
        response.ContentType = "text/event-stream";
        using (var writer = new StreamWriter(response.OutputStream, new UTF8Encoding(false)))
        {
            foreach (var delta in deltas)
                writer.Write("data: " + new JObject { ["choices"] = new JArray(new JObject { ["index"] = 0, ["delta"] = delta }) }.ToString(Formatting.None) + "\n\n");
            writer.Write("data: " + new JObject { ["choices"] = new JArray(new JObject { ["index"] = 0, ["delta"] = new JObject(), ["finish_reason"] = finish }) }.ToString(Formatting.None) + "\n\n");
            writer.Write("data: [DONE]\n\n");
        }
    }

    private static IEnumerable<string> Pieces(string text)
    {
        for (int i = 0; i < (text ?? "").Length; i += 8) yield return text.Substring(i, Math.Min(8, text.Length - i));
    }

    /// <summary>The text of a message's content: a string, or the text items of a list.</summary>
    private static string Text(JToken content) =>
        content is JArray items ? string.Join(" ", items.Where(i => (string)i["type"] == "text").Select(i => (string)i["text"])) : (string)content ?? "";

    /// <summary>What the audio file is, read from its WAV header; no speech is recognised.</summary>
    private static string Describe(byte[] audio)
    {
        if (audio.Length < 44 || Encoding.ASCII.GetString(audio, 0, 4) != "RIFF" || Encoding.ASCII.GetString(audio, 8, 4) != "WAVE")
            return $"Audio of {audio.Length} bytes.";
        int channels = BitConverter.ToInt16(audio, 22), rate = BitConverter.ToInt32(audio, 24), bits = BitConverter.ToInt16(audio, 34);
        double seconds = (audio.Length - 44) / (double)(rate * channels * bits / 8);
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "WAV audio, {0} Hz, {1} channel(s), {2:0.00} seconds.", rate, channels, seconds);
    }

    private static string ReadText(HttpListenerRequest request)
    {
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) return reader.ReadToEnd();
    }

    private static Dictionary<string, byte[]> ReadMultipart(HttpListenerRequest request)
    {
        var boundary = Encoding.ASCII.GetBytes("--" + Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value);
        var body = new MemoryStream();
        request.InputStream.CopyTo(body);
        var bytes = body.ToArray();
        var parts = new Dictionary<string, byte[]>();
        var starts = new List<int>();
        for (int i = 0; i <= bytes.Length - boundary.Length; i++)
            if (Enumerable.Range(0, boundary.Length).All(k => bytes[i + k] == boundary[k])) starts.Add(i);
        for (int p = 0; p + 1 < starts.Count; p++)
        {
            int from = starts[p] + boundary.Length + 2, to = starts[p + 1] - 2;
            var text = Encoding.ASCII.GetString(bytes, from, to - from);
            int headerEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var name = Regex.Match(text.Substring(0, headerEnd), "name=\"?([^\";\r\n]+)").Groups[1].Value;
            parts[name] = bytes.Skip(from + headerEnd + 4).Take(to - from - headerEnd - 4).ToArray();
        }
        return parts;
    }

    private static JObject Error(string message) => new JObject { ["error"] = new JObject { ["message"] = message } };

    private static void Reply(HttpListenerResponse response, int status, JObject body)
    {
        var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
        response.StatusCode = status;
        response.ContentType = "application/json";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
        response.OutputStream.Close();
    }
}
