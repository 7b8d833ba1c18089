/*
 * Drives OpenAIHelper, two components and AudioService against a service that each test picks
 * first with Service.Use, optionally with a key or base address. Completions are checked whole and
 * as an event stream read line by line, including a tool call split over chunks. A refused key is
 * checked to end in the retry limit, and the trial key to be refused before any request is sent.
 * Embeddings, speech to text and the components are checked by their outputs and by the messages
 * they give on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AI.OpenAI;
using ai_assistants;
using ai_assistants.GUI;
using Grasshopper.Kernel.Types;
using Xunit;

/// <summary>OpenAIHelper as its callers use it, and the components and audio service that call it, through the stand-in.</summary>
public class OpenAITests
{
    /// <summary>
    /// Builds a system and user message pair. ToolChoice is "auto" only when tools are passed, and
    /// null otherwise.
    /// </summary>
    private static CompletionRequest Ask(string text, List<Tool> tools = null, bool stream = true) => new CompletionRequest
    {
        Model = "gpt-4o-mini",
        Stream = stream,
        Messages = new List<Message> { new Message { Role = "system", Content = "Be brief." }, new Message { Role = "user", Content = text } },
        Tools = tools,
        ToolChoice = tools == null ? null : "auto",
    };

    /// <summary>
    /// Keeps each "data: " line except the [DONE] marker, dropping the six-character prefix before
    /// deserializing the line as one chunk.
    /// </summary>
    private static async Task<List<CompletionResponse>> ReadStream(OpenAIHelper.StreamResult result)
    {
        Assert.True(result.IsSuccess, result.ErrorMessage);
        var chunks = new List<CompletionResponse>();
        while (!result.Stream.EndOfStream)
        {
            var line = await result.Stream.ReadLineAsync();
            if (line.StartsWith("data: ") && !line.Contains("[DONE]"))
                chunks.Add(System.Text.Json.JsonSerializer.Deserialize<CompletionResponse>(line.Substring(6)));
        }
        return chunks;
    }

    [Fact]
    public async Task CompletionsReadBackPlainAndStreamed()
    {
        Service.Use();
        // The reply's content equals the question that was asked.
        var plain = OpenAIHelper.GetChatGptResponse(Ask("How tall is the tower?", stream: false), OpenAIHelper.GetApiKey(out _), 5, 0);
        Assert.True(plain.IsSuccess, plain.ErrorMessage);
        Assert.Equal("How tall is the tower?", plain.Response.Choices[0].Message.Content.ToString());

        var chunks = await ReadStream(await OpenAIHelper.GetChatGptStreamAsync(Ask("A streamed reply in several pieces."), null));
        // More than two chunks shows the reply was split, and joining every delta's content in
        // order rebuilds the whole text.
        Assert.True(chunks.Count > 2);
        Assert.Equal("A streamed reply in several pieces.", string.Concat(chunks.Select(c => c.Choices[0].DeltaContent.Content)));
        Assert.Equal("stop", chunks.Last().Choices[0].FinishReason);
    }

    [Fact]
    public async Task StreamedToolCallArrivesInPieces()
    {
        Service.Use();
        var tools = new List<Tool> { new Tool { Type = "function", Function = new Function { Name = "make_box", Description = "Makes a box.", Parameters = new Parameter { Type = "object", Properties = new Dictionary<string, Property>(), Required = new List<string>() } } } };
        var chunks = await ReadStream(await OpenAIHelper.GetChatGptStreamAsync(Ask("Please make_box width=2.5 colour=red", tools), null));
        // Keeps the first tool call of each chunk that has one. The name and the "call_" id arrive
        // in the first piece, while the arguments JSON is spread over several pieces and must be
        // joined in order.
        var calls = chunks.Where(c => c.Choices[0].DeltaContent.ToolCalls != null).Select(c => c.Choices[0].DeltaContent.ToolCalls[0]).ToList();
        Assert.True(calls.Count > 2);
        Assert.Equal("make_box", calls[0].ReturnedFunction.Name);
        Assert.StartsWith("call_", calls[0].ID);
        Assert.Equal("{\"width\":2.5,\"colour\":\"red\"}", string.Concat(calls.Select(c => c.ReturnedFunction.Arguments)));
        Assert.Equal("tool_calls", chunks.Last().Choices[0].FinishReason);
    }

    [Fact]
    public async Task RefusedKeyEndsInTheRetryLimit()
    {
        // The stream and plain calls both retry the refused key until they report the retry limit.
        // CheckOpenAIApiKey answers false for that key and true for Service.Key.
        Service.Use("not-a-key");
        Assert.Equal("Maximum retry attempts exceeded.", (await OpenAIHelper.GetChatGptStreamAsync(Ask("Hello"), "box.gh")).ErrorMessage);
        Assert.Equal("Maximum retry attempts exceeded.", OpenAIHelper.GetChatGptResponse(Ask("Hello"), "not-a-key", 5, 0).ErrorMessage);
        Assert.False(await OpenAIHelper.CheckOpenAIApiKey("not-a-key"));
        Assert.True(await OpenAIHelper.CheckOpenAIApiKey(Service.Key));
    }

    [Fact]
    public async Task TrialKeyRulesRefuseBeforeAnyRequest()
    {
        // Nothing listens at the address, so a request that were sent would fail differently.
        Service.Use(baseUrl: Service.Nowhere);
        // Loads the trial key and resets its usage count; an empty error means the reset
        // succeeded.
        OpenAIHelper.LoadTrialApiKey();
        OpenAIHelper.InitializeUsageStats(out string error);
        Assert.Equal("", error);
        // With no assistant file name (null), the trial key is refused. The plain call made here
        // is refused the same way.
        Assert.StartsWith("The trial API key is only valid when an AI assistant is provided.", (await OpenAIHelper.GetChatGptStreamAsync(Ask("Hello"), null)).ErrorMessage);
        Assert.StartsWith("The trial API key is only valid", OpenAIHelper.GetChatGptResponse(Ask("Hello"), OpenAIHelper.GetApiKey(out _), 5, 0).ErrorMessage);

        // Nine requests leave CanMakeRequest true. The tenth reaches the monthly limit, so even a
        // call naming "box.gh" is refused.
        for (int i = 0; i < 9; i++) OpenAIHelper.IncrementRequestCount();
        Assert.True(OpenAIHelper.CanMakeRequest());
        OpenAIHelper.IncrementRequestCount();
        Assert.StartsWith("Monthly usage of the trial key exceeded.", (await OpenAIHelper.GetChatGptStreamAsync(Ask("Hello"), "box.gh")).ErrorMessage);
        // Resets the count and clears the key so that neither carries into later tests in the same
        // run.
        OpenAIHelper.InitializeUsageStats(out _);
        OpenAIHelper.ClearApiKey();
    }

    [Fact]
    public void EmbeddingsOfTextsThatShareWordsAreCloser()
    {
        Service.Use();
        var key = OpenAIHelper.GetApiKey(out _);
        // Turns the first embedding of each response into doubles.
        List<double> Embed(string text) => OpenAIHelper.GetEmbeddings(text, key).Embeddings.Data[0].Embedding.Select(x => (double)x).ToList();
        var beam = Embed("steel beam");
        Assert.Equal(OpenAIStandIn.EmbeddingLength, beam.Count);
        // Cosine similarity puts "a steel beam" closer to "steel beam" than "timber roof", which
        // shares no words with it.
        Assert.True(OpenAIHelper.ComputeCosineSimilarity(beam, Embed("a steel beam")) > OpenAIHelper.ComputeCosineSimilarity(beam, Embed("timber roof")));

        // The result is a JSON list with one embedding per text, in input order, each equal to
        // embedding that text alone. With a refused key, the call throws exactly Exception.
        var stored = System.Text.Json.JsonSerializer.Deserialize<List<List<double>>>(OpenAIHelper.CalculateDocumentEmbeddings(new List<string> { "steel beam", "timber roof" }, key));
        Assert.Equal(new[] { beam, Embed("timber roof") }, stored);
        Assert.Throws<Exception>(() => OpenAIHelper.CalculateDocumentEmbeddings(new List<string> { "steel" }, "not-a-key"));
    }

    [Fact]
    public void GetEmbeddingsComponentGivesOneBranchPerText()
    {
        Service.Use();
        // Input 0 is the run flag and input 1 takes the texts. Each text's embedding becomes its
        // own branch, {0} and {1}, of GH_Number values.
        var doc = Gh.Open(Gh.Component<Component_Other_Embeddings>("embeddings", "0=true", "1=steel beam", "1=timber roof"));
        var tree = doc.Get<Component_Other_Embeddings>("embeddings").Params.Output[0].VolatileData;
        Assert.Equal(new[] { "{0}", "{1}" }, tree.Paths.Select(p => p.ToString()));
        Assert.Equal(OpenAIStandIn.Embed("timber roof").Select(x => (double)x), tree.get_Branch(tree.Paths[1]).Select(g => ((GH_Number)g).Value));
    }

    [Fact]
    public void AIPreProcessJoinsRewrittenChunksSplitsThemAndKeepsThemWhileNotRun()
    {
        Service.Use();
        // Input 2 is the rewriting prompt and input 3 the separator. The rewritten chunks
        // "one|two" and "three" are joined with nothing between them into "one|twothree", then
        // split on "|" into "one" and "twothree".
        var doc = Gh.Open(Gh.Component<Component_RAG_AIPreProcess>("process", "0=true", "1=one|two", "1=three", "2=Rewrite:", "3=|"));
        var process = doc.Get<Component_RAG_AIPreProcess>("process");
        Assert.Equal(new[] { "one", "twothree" }, process.Out(0));
        // With the run flag false, the component keeps its last outputs rather than clearing them.
        process.Set(0, false);
        Gh.Solve();
        Assert.Equal(new[] { "one", "twothree" }, process.Out(0));

        // A refused request is a warning, and none of its text is taken for a rewritten chunk.
        Service.Use("not-a-key");
        process.Set(0, true);
        Gh.Solve();
        // Each of the two chunks fails, giving two warnings and a single empty string as output.
        Assert.Equal(new[] { "" }, process.Out(0));
        Assert.Equal(new[] { "Completion request failed.", "Completion request failed." }, process.Warnings());
    }

    [Fact]
    public async Task SpeechToTextSendsTheWavAndReturnsTextOrTheErrorMessage()
    {
        Service.Use();
        // The WAV file is read from the test's output folder.
        var wav = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gpt_recording.wav");
        var audio = new AudioService();
        var bytes = await audio.ReadFileAsync(wav);
        Assert.Equal("WAV audio, 44100 Hz, 1 channel(s), 0.00 seconds.", await audio.SpeechToText(bytes));
        Service.Use("not-a-key");
        // With a refused key, SpeechToText returns the service's error message as its text instead
        // of throwing.
        Assert.Equal("Incorrect API key provided.", await audio.SpeechToText(bytes));
    }
}
