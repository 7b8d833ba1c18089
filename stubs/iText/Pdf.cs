// Stand-in for iText 7 (not served here): only the members that Component_RAG_ImportPDF calls. The
// text extraction is handed on to PdfPig.
using System;

namespace iText.Kernel.Pdf
{
    public class PdfReader : IDisposable
    {
        public PdfReader(string filename) { Document = UglyToad.PdfPig.PdfDocument.Open(filename); }
        internal UglyToad.PdfPig.PdfDocument Document { get; }
        public void Dispose() => Document.Dispose();
    }

    public class PdfDocument : IDisposable
    {
        private readonly PdfReader _reader;
        public PdfDocument(PdfReader reader) { _reader = reader; }

        public int GetNumberOfPages() => _reader.Document.NumberOfPages;

        /// <summary>Pages are numbered from 1.</summary>
        public PdfPage GetPage(int pageNumber) => new PdfPage(_reader.Document.GetPage(pageNumber));

        public void Dispose() => _reader.Dispose();
    }

    public class PdfPage
    {
        internal PdfPage(UglyToad.PdfPig.Content.Page page) { Page = page; }
        internal UglyToad.PdfPig.Content.Page Page { get; }
    }
}

namespace iText.Kernel.Pdf.Canvas.Parser.Listener
{
    public interface ITextExtractionStrategy { }

    /// <summary>
    /// Collects the text of the pages it is given, in content order; like iText's listener, it
    /// keeps what it has collected.
    /// </summary>
    public class SimpleTextExtractionStrategy : ITextExtractionStrategy
    {
        internal System.Text.StringBuilder Text { get; } = new System.Text.StringBuilder();
    }
}

namespace iText.Kernel.Pdf.Canvas.Parser
{
    public static class PdfTextExtractor
    {
        /// <summary>Adds the page's text to the strategy and returns all that it holds.</summary>
        public static string GetTextFromPage(PdfPage page, Listener.ITextExtractionStrategy strategy)
        {
            var collected = ((Listener.SimpleTextExtractionStrategy)strategy).Text.Append(page.Page.Text);
            return collected.ToString();
        }
    }
}
