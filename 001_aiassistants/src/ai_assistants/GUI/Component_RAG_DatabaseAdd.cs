/*
 * Stores GPT documents in a SQLite database file through GPTDatabase.AddOrReplaceDocument and
 * outputs the database file path. Work happens only while Run is true. The API key is fetched
 * first, and each document is passed with the directory, database name and key. The path is kept
 * in a field, so with Run false the last path is output again; before any run it is null. A key
 * error warns and ends the solve with no output, and an exception outputs an empty path.
 */
using Grasshopper.Kernel;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using AI.OpenAI;
using ai_assistants.GPTDocuments;

namespace ai_assistants.GUI
{
    public class Component_RAG_DatabaseAdd : GH_Component
    {
        // String to save the path to the database
        private string _fullpath;

        public Component_RAG_DatabaseAdd()
          : base("Add Document", "DBAdd", "Manages a SQLite database for storing documents", "ai assistants", "4.RAG")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "Run", "Trigger to run the database operations", GH_ParamAccess.item);
            pManager.AddTextParameter("Database Path", "Directory", "The directory path to the database", GH_ParamAccess.item);
            pManager.AddTextParameter("Database Name", "Name", "The name of the database", GH_ParamAccess.item);
            pManager.AddParameter(new Param_GPTDocument(), "Documents", "Docs", "List of GPTDocument objects to store", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Database File", "File", "Full path to the SQLite database file", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            string dbPath = string.Empty;
            string dbName = string.Empty;
            // Documents arrive wrapped as GH_GPTDocument and are unwrapped through Value before
            // storing.
            List<GH_GPTDocument> documents = new List<GH_GPTDocument>();

            if (!DA.GetData(0, ref run)) return;
            if (!DA.GetData(1, ref dbPath)) return;
            if (!DA.GetData(2, ref dbName)) return;
            // All four inputs are required; if any one is missing, nothing is output.
            if (!DA.GetDataList(3, documents)) return;

            try
            {
                if (run)
                {
                    string apiKey = OpenAIHelper.GetApiKey(out string keyRetrievalMessage);
                    if (!string.IsNullOrEmpty(keyRetrievalMessage))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, keyRetrievalMessage);
                        return; // Stop execution of the component if there is an error
                    }

                    // For directory C:\data and name docs, the path is C:\data\docs.db. It is
                    // built only for the output; AddOrReplaceDocument gets the directory and name
                    // separately.
                    _fullpath = Path.Combine(dbPath, dbName + ".db");


                    // Add or update documents in the database
                    List<GPTDocument> gptDocuments = documents.Select(x => x.Value).ToList();
                    foreach (var doc in gptDocuments)
                    {
                        // Documents are stored one at a time. If one throws, the rest are skipped,
                        // and calls already made for earlier documents are not undone here.
                        GPTDatabase.AddOrReplaceDocument(dbPath, dbName, doc, apiKey);
                        
                    }
                }
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error managing the database: " + ex.Message);
                // Clearing the path keeps a failed run from reporting a database file downstream.
                _fullpath = "";
            }

            // Return the full path to the database file
            DA.SetData(0, _fullpath);
        }

        
        protected override System.Drawing.Bitmap Icon => ai_assistants_gh.Properties.Resources.rag_add;
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        public override Guid ComponentGuid => new Guid("2e1066d7-9bbd-459e-a3cc-b4c6fcbeca6b");
    }
}
