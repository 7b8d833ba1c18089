using System.IO;
using System.Linq;
using ai_assistants.GUI;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

/// <summary>The RAG components: PDF import, the SQLite store and the agent, with the OpenAI stand-in.</summary>
public class RagTests
{
    private static string Pdf(params string[] pages)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        foreach (var text in pages) builder.AddPage(PageSize.A4).AddText(text, 12, new PdfPoint(25, 700), font);
        var path = Path.Combine(Gh.TempDir(), "document.pdf");
        File.WriteAllBytes(path, builder.Build());
        return path;
    }

    /// <summary>Two documents in a new store: Steel (steel, beam) and Timber (timber, beam).</summary>
    private static string[] Store(string dir) => new[]
    {
        Gh.Component<Component_RAG_CreateDocument>("steel", "0=Steel", "1=steel beams carry the floor", "1=steel columns carry the beams", "2=About steel.", "3=steel", "3=beam"),
        Gh.Component<Component_RAG_CreateDocument>("timber", "0=Timber", "1=timber beams carry the roof", "2=About timber.", "3=timber", "3=beam"),
        Gh.Component<Component_RAG_DatabaseAdd>("add", "0=true", "1=" + dir, "2=store", "3<-steel:0", "3<-timber:0"),
    };

    [Fact]
    public void ImportPdfGivesThePagesTextAndWritesTheTxtFile()
    {
        var pdf = Pdf("First page.", "Second page.");
        var txt = Path.Combine(Path.GetDirectoryName(pdf), "document.txt");
        var doc = Gh.Open(
            Gh.Component<Component_RAG_ImportPDF>("import", "0=true", "1=" + pdf, "2=" + txt),
            Gh.Component<Component_RAG_ImportPDF>("notpdf", "0=true", "1=" + txt),
            Gh.Component<Component_RAG_ImportPDF>("nottxt", "0=true", "1=" + pdf, "2=" + pdf));
        Assert.Equal(new[] { "First page.Second page." }, doc.Get<Component_RAG_ImportPDF>("import").Out(0));
        Assert.Equal("First page.Second page.", File.ReadAllText(txt));
        Assert.Equal(new[] { "Input file must be a PDF." }, doc.Get<Component_RAG_ImportPDF>("notpdf").Warnings());
        Assert.Equal(new[] { "Output file must be a TXT." }, doc.Get<Component_RAG_ImportPDF>("nottxt").Errors());
    }

    [Fact]
    public void StoreAddsOrReplacesByTitleSummarizesAndDeletesByExactTitle()
    {
        Service.Use();
        var dir = Gh.TempDir();
        var doc = Gh.Open(Store(dir).Concat(new[] { Gh.Component<Component_RAG_DatabaseSummarize>("summary", "0<-add:0", "1=true") }).ToArray());
        var file = Path.Combine(dir, "store.db");
        Assert.Equal(new[] { file }, doc.Get<Component_RAG_DatabaseAdd>("add").Out(0));
        var summary = doc.Get<Component_RAG_DatabaseSummarize>("summary");
        Assert.Equal(new[] { "Steel", "Timber" }, summary.Out(0));

        doc.Get<Component_RAG_CreateDocument>("steel").Set(2, "Steel, again.");
        Gh.Solve();
        Assert.Equal(new[] { "Steel", "Timber" }, summary.Out(0));
        Assert.Equal(new[] { "Steel, again.", "About timber." }, summary.Out(1));

        var delete = Gh.Open(Gh.Component<Component_RAG_DatabaseDelete>("delete", "0=true", "1=" + file, "2=steel")).Get<Component_RAG_DatabaseDelete>("delete");
        Assert.Equal(new[] { "No document found with the specified title." }, delete.Out(0));
        delete.Set(2, "Steel");
        Gh.Solve();
        Assert.Equal(new[] { "Document deleted successfully." }, delete.Out(0));
        Assert.Equal(new[] { "Timber" }, ai_assistants.GPTDocuments.GPTDatabase.GetTitlesAndSummaries(file).titles);
    }

    [Fact]
    public void AgentSelectsDocumentsByEveryKeywordAndRanksTheTopChunks()
    {
        Service.Use();
        var doc = Gh.Open(Store(Gh.TempDir()).Concat(new[]
        {
            // The stand-in answers with the user's prompt, so the keywords are the prompt itself.
            Gh.Component<Component_RAG_RagAgent>("keywords", "0=true", "1<-add:0", "2=steel, beam", "3=5", "4=List keywords:"),
            Gh.Component<Component_RAG_RagAgent>("all", "0=true", "1<-add:0", "2=timber roof", "3=5"),
            Gh.Component<Component_RAG_RagAgent>("top", "0=true", "1<-add:0", "2=timber roof", "3=1", "5=Rewrite for a search:"),
        }).ToArray());
        var keywords = doc.Get<Component_RAG_RagAgent>("keywords");
        Assert.Equal(new[] { "steel, beam" }, keywords.Out(0));
        Assert.Equal(new[] { "steel beams carry the floor", "steel columns carry the beams" }, keywords.Out(2).OrderBy(c => c));
        Assert.Equal(3, doc.Get<Component_RAG_RagAgent>("all").Out(2).Count);
        var top = doc.Get<Component_RAG_RagAgent>("top");
        Assert.Equal(new[] { "timber roof" }, top.Out(1));
        Assert.Equal(new[] { "timber beams carry the roof" }, top.Out(2));
        Assert.Equal(top.Out(2), top.Out(4));
    }

    [Fact]
    public void AgentCheckStepKeepsTheChunksJudgedYes()
    {
        Service.Use();
        var doc = Gh.Open(Store(Gh.TempDir()).Concat(new[]
        {
            // Each justification is the stand-in's answer: the prompt, closer to "yes" or to "no".
            Gh.Component<Component_RAG_RagAgent>("yes", "0=true", "1<-add:0", "2=yes timber", "3=2", "6=Relevant? "),
            Gh.Component<Component_RAG_RagAgent>("no", "0=true", "1<-add:0", "2=no timber", "3=2", "6=Relevant? "),
        }).ToArray());
        var yes = doc.Get<Component_RAG_RagAgent>("yes");
        Assert.Equal(new[] { "yes timber", "yes timber" }, yes.Out(3));
        Assert.Equal(yes.Out(2), yes.Out(4));
        Assert.Equal(new[] { "" }, doc.Get<Component_RAG_RagAgent>("no").Out(4));
    }
}
