/*
 * Packs a title, a list of text chunks and an optional summary and keyword list into a GPTDocument
 * and outputs it. Title and chunks are required, and the component outputs nothing without them.
 * Any exception from the GPTDocument constructor becomes a warning, and no document is output.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using ai_assistants.GPTDocuments;

namespace ai_assistants.GUI
{
    public class Component_RAG_CreateDocument : GH_Component
    {


        public Component_RAG_CreateDocument()
          : base("Create Document", "Create Doc", 
                "Compiles a list of chunks into a document object.", 
                "ai assistants", "4.RAG")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Title", "Title", "Set to true to process the text", GH_ParamAccess.item);
            pManager.AddTextParameter("Chunks", "Chunks", "List of text chunks to be processed", GH_ParamAccess.list);
            pManager.AddTextParameter("Summary", "Sum", "Summary of the document to find it in the database", GH_ParamAccess.item);
            // Summary may be left unconnected; it then stays an empty string.
            pManager[2].Optional = true;
            pManager.AddTextParameter("Keywords", "Key", "List of keywords to label the document", GH_ParamAccess.list);
            // Keywords may be left unconnected; the list then stays empty.
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_GPTDocument(), "GPT Document", "GPT Document", "Compiled GPT Document.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Declare input variables
            string title = string.Empty;
            string summary = string.Empty;
            List<string> keywords = new List<string>();
            List<string> chunks = new List<string>();

            // Attempt to retrieve inputs; return early on failure
            if (!DA.GetData(0, ref title)) return;
            // Optional inputs are read without checking the result, so missing ones keep their
            // empty defaults.
            DA.GetData(2, ref summary);
            DA.GetDataList(3, keywords);
            // Chunks are required. If they are missing, the solve ends before any document is
            // built.
            if (!DA.GetDataList(1, chunks)) return;

            GPTDocument document;

            try
            {

                // Whatever the constructor throws is reported as a warning below, and the output
                // stays empty.
                document = new GPTDocument(title, summary, keywords, chunks);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
                return;
            }


            // Set the output
            DA.SetData(0, document);
        }
        protected override System.Drawing.Bitmap Icon => ai_assistants_gh.Properties.Resources.rag_create;
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("7928b746-06ec-4300-a0f8-78284fbf51a4");
    }
}
