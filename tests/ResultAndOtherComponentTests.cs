using System.IO;
using System.Linq;
using ai_assistants.GPTDocuments;
using ai_assistants.GUI;
using Rhino;
using Xunit;

/// <summary>Function Result, Create Handle and the chunk, similarity and document components.</summary>
public class ResultAndOtherComponentTests
{
    [Fact]
    public void FunctionResultWritesRoundedJsonAndRecordsOnlyForTheCalledFunction()
    {
        var doc = Gh.Open(
            Gh.Component<Component_Result>("result", "0=make_box", "1=volume", "1=name", "2=3.14159", "2=box \"A\"", "3=p1", "4=a context"),
            Gh.Component<Component_Result>("mismatch", "0=make_box", "1=volume", "1=name", "2=3"));
        var result = doc.Get<Component_Result>("result");
        // The first solution only reads the function's name.
        Assert.Equal(("make_box", null), (result.Function, result.GPTResult));

        result.FunctionBeingCalled = "other";
        Gh.Solve();
        Assert.Equal("{\"volume\":\"3.14\",\"name\":\"box \\\"A\\\"\"}", result.GPTResult);
        Assert.Empty(result.Out(0));
        Assert.Empty(result.Out(1));

        result.FunctionBeingCalled = "make_box";
        Gh.Solve();
        Gh.Solve();
        Assert.Equal(new[] { "p1", "p1" }, result.Out(0));
        Assert.Equal(new[] { "a context" }, result.Out(1));

        result.ResetRecordedData = true;
        Gh.Solve();
        Assert.False(result.ResetRecordedData);
        Gh.Solve();
        Assert.Equal(new[] { "p1" }, result.Out(0));

        var mismatch = doc.Get<Component_Result>("mismatch");
        Assert.Equal("", mismatch.GPTResult);
        Assert.Equal(new[] { "The input lists must have the same number of elements." }, mismatch.Warnings());
    }

    [Fact]
    public void CreateHandleBakesPointsOnlyForTheCalledFunctionAndClearsThem()
    {
        var objects = RhinoDoc.ActiveDoc.Objects;
        var doc = Gh.Open(Gh.Component<Component_Other_CreateHandle>("handle", "0=make_box", "1=1,2,3", "1=4,5,6"));
        var handle = doc.Get<Component_Other_CreateHandle>("handle");
        int before = objects.Count;
        handle.FunctionBeingCalled = "other";
        Gh.Solve();
        Assert.Equal(before, objects.Count);

        handle.FunctionBeingCalled = "make_box";
        Gh.Solve();
        Assert.Equal(before + 2, objects.Count);
        Assert.Equal(handle.RecordedAnchors.Select(id => id.ToString()), handle.Out(0));
        Gh.Solve();
        Assert.Equal(before + 2, objects.Count);

        handle.ClearAnchors();
        Assert.Equal(before, objects.Count);
        Assert.Empty(handle.RecordedAnchors);
    }

    [Fact]
    public void EmbeddingsSimilarityIsTheCosineOfTwoLists()
    {
        var doc = Gh.Open(
            Gh.Component<Component_Other_Similarity>("same", "0=1", "0=0", "0=2", "1=2", "1=0", "1=4"),
            Gh.Component<Component_Other_Similarity>("orthogonal", "0=1", "0=0", "1=0", "1=1"),
            Gh.Component<Component_Other_Similarity>("lengths", "0=1", "0=1", "1=1"),
            Gh.Component<Component_Other_Similarity>("zero", "0=1", "0=2", "1=0", "1=0"));
        Assert.Equal(1.0, double.Parse(doc.Get<Component_Other_Similarity>("same").Out(0).Single()), 6);
        Assert.Equal(new[] { "0" }, doc.Get<Component_Other_Similarity>("orthogonal").Out(0));
        Assert.Equal(new[] { "0" }, doc.Get<Component_Other_Similarity>("lengths").Out(0));
        Assert.Equal(new[] { "0" }, doc.Get<Component_Other_Similarity>("zero").Out(0));
    }

    [Fact]
    public void SavedChunksLoadBackInTheirOrder()
    {
        var dir = Gh.TempDir();
        var chunks = Enumerable.Range(0, 11).Select(i => "chunk " + i).ToArray();
        Gh.Open(Gh.Component<Component_Other_SaveChunks>("save", new[] { "0=true", "2=" + dir }.Concat(chunks.Select(c => "1=" + c)).ToArray()));
        Assert.Equal(new[] { "string_00.txt", "string_10.txt" }, new[] { 0, 10 }.Select(i => Path.GetFileName(Directory.GetFiles(dir).OrderBy(f => f).ElementAt(i))));

        var doc = Gh.Open(
            Gh.Component<Component_Other_LoadChunks>("load", "0=true", "1=" + dir),
            Gh.Component<Component_Other_LoadChunks>("missing", "0=true", "1=" + Path.Combine(dir, "missing")));
        Assert.Equal(chunks, doc.Get<Component_Other_LoadChunks>("load").Out(0));
        Assert.Equal(new[] { "Directory does not exist." }, doc.Get<Component_Other_LoadChunks>("missing").Errors());
    }

    [Fact]
    public void TxtToChunksRepeatsCharactersAndKeepsItsChunksWhileNotRun()
    {
        var doc = Gh.Open(
            Gh.Component<Component_RAG_TXTChunks>("chunks", "0=true", "1=abcdefghij", "2=5", "3=2"),
            Gh.Component<Component_RAG_TXTChunks>("loop", "0=true", "1=abcdefghij", "2=5", "3=5"));
        var chunks = doc.Get<Component_RAG_TXTChunks>("chunks");
        Assert.Equal(new[] { "abcde", "defgh", "ghij" }, chunks.Out(0));
        Assert.Equal(new[] { "Check length of chunks" }, doc.Get<Component_RAG_TXTChunks>("loop").Warnings());

        chunks.Set(0, false);
        chunks.Set(1, "other text");
        Gh.Solve();
        Assert.Equal(new[] { "abcde", "defgh", "ghij" }, chunks.Out(0));
    }

    [Fact]
    public void CreateDocumentCompilesTitleChunksSummaryAndKeywords()
    {
        var doc = Gh.Open(Gh.Component<Component_RAG_CreateDocument>("doc", "0=Steel", "1=first", "1=second", "2=About steel.", "3=steel", "3=beam"));
        var document = ((GH_GPTDocument)doc.Get<Component_RAG_CreateDocument>("doc").Params.Output[0].VolatileData.AllData(true).Single()).Value;
        Assert.Equal(("Steel", "About steel."), (document.Title, document.Summary));
        Assert.Equal(new[] { "first", "second" }, document.Chunks);
        Assert.Equal(new[] { "steel", "beam" }, document.Keywords);
    }
}
