/*
 * Extracts the text of a PDF with iText and, if an output path is given, also writes that text to
 * a .txt file. SolveInstance checks the file extensions first, then calls ConvertPDFtoText only
 * while Run is true. The result is kept in a field, so when Run is false the last extracted text
 * is still output. A failed conversion shows a warning, clears the stored text and leaves the
 * output unset.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using System.IO;

namespace ai_assistants.GUI
{
    public class Component_RAG_ImportPDF : GH_Component
    {
        /// <summary>
        /// Holds the text of the last successful conversion between solves; it is output even on
        /// runs where no conversion happens.
        /// </summary>
        private string _exported_txt = "";
        public Component_RAG_ImportPDF()
            : base("Import PDF Document", "ImportPDF", "Imports a PDF document and saves it as a text file.",
                "ai assistants", "4.RAG")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "Run", "Set to true to run the conversion", GH_ParamAccess.item);
            pManager.AddTextParameter("Input PDF File", "InPDFFile", "The file path to the input PDF", GH_ParamAccess.item);
            pManager.AddTextParameter("Output Text", "OutTXTFile", "The file path to the output text file", GH_ParamAccess.item);
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Output Text", "OutTXT", "Imported text from the PDF document.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            string inputPDF = "";
            string outputTXT = "";

            if (!DA.GetData(0, ref run)) return;
            if (!DA.GetData(1, ref inputPDF)) return;

            // The check ignores case, so "Report.PDF" passes, but a missing input file is only
            // found when iText opens it.
            if (!inputPDF.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input file must be a PDF.");
                return;
            }
            // The output path is optional: when it has no data the extension check is skipped and
            // outputTXT stays empty, which tells ConvertPDFtoText not to write a file.
            if (DA.GetData(2, ref outputTXT) && !outputTXT.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Output file must be a TXT.");
                return;
            }

            try
            {
                if (run)
                {
                    // Extensions are checked before this point, so a wrong extension stops the
                    // solve even when Run is false.
                    _exported_txt = ConvertPDFtoText(inputPDF, outputTXT);
                }
            }
            catch (Exception ex)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
                _exported_txt = "";
                return;
            }

            DA.SetData(0, _exported_txt);
        }

        // Converts the PDF to TXT using iText
        private string ConvertPDFtoText(string inputPath, string outputPath)
        {
            string text = "";
            // Both the reader and the document are disposed at the end of the block, which closes
            // the PDF file even when extraction throws.
            using (iText.Kernel.Pdf.PdfReader reader = new iText.Kernel.Pdf.PdfReader(inputPath))
            using (iText.Kernel.Pdf.PdfDocument pdfDoc = new iText.Kernel.Pdf.PdfDocument(reader))
            {
                if (!string.IsNullOrEmpty(outputPath))
                {
                    // This StreamWriter replaces any existing file at the path rather than
                    // appending to it.
                    using (StreamWriter writer = new StreamWriter(outputPath))
                    {
                        // iText numbers pages from 1, so the loop runs from 1 to the page count
                        // inclusive; a 3-page file reads pages 1, 2 and 3.
                        for (int page = 1; page <= pdfDoc.GetNumberOfPages(); page++)
                        {
                            // A strategy collects the text of every page it is given, so each
                            // page gets its own.
                            string pageText = iText.Kernel.Pdf.Canvas.Parser.PdfTextExtractor.GetTextFromPage(pdfDoc.GetPage(page), new iText.Kernel.Pdf.Canvas.Parser.Listener.SimpleTextExtractionStrategy());
                            writer.Write(pageText);
                            // Page texts are joined with no separator, and the file receives
                            // exactly the same text that is returned.
                            text += pageText;
                        }
                    }
                }
                else
                {
                    // Without an output path the same extraction runs and only the returned string
                    // is built.
                    for (int page = 1; page <= pdfDoc.GetNumberOfPages(); page++)
                    {
                        string pageText = iText.Kernel.Pdf.Canvas.Parser.PdfTextExtractor.GetTextFromPage(pdfDoc.GetPage(page), new iText.Kernel.Pdf.Canvas.Parser.Listener.SimpleTextExtractionStrategy());
                        text += pageText;
                    }
                }
            }
            return text;
        }

        protected override Bitmap Icon
        {
            get
            {
                return ai_assistants_gh.Properties.Resources.rag_import;
            }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("1ef7a6cb-6fd5-43a8-af5f-6489da14f2e3"); }
        }
    }
}
