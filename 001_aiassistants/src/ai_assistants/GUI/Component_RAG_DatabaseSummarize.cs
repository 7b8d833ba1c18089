/*
 * Reads document titles and summaries from a database when Run is true, by calling
 * GPTDatabase.GetTitlesAndSummaries with the given path and putting its two lists on the Titles
 * and Summaries outputs. Path comes before Run here, which is the reverse of the delete component.
 * A missing input ends the solve without a message, and an exception is shown as an error with
 * both outputs left unset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using ai_assistants.GPTDocuments;

namespace ai_assistants.GUI
{
    public class Component_RAG_DatabaseSummarize : GH_Component
    {
        private string _fullpath;
        public Component_RAG_DatabaseSummarize()
            : base("Database Summarize", "DBSummarize", "Retrieves all document titles and summaries from the SQLite database",
                "ai assistants", "4.RAG")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Database Path", "Path", "The path to the database", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "Run", "Trigger to run the summarization", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Titles", "Titles", "List of document titles", GH_ParamAccess.list);
            pManager.AddTextParameter("Summaries", "Summaries", "List of document summaries", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string databasePath = string.Empty;
            bool run = false;

            // Both inputs are required; if either has no data the solve returns before the
            // database is touched.
            if (!DA.GetData(0, ref databasePath)) return;
            if (!DA.GetData(1, ref run)) return;

            if (run)
            {
                try
                {
                    // The method returns a pair of lists, which are deconstructed and passed on as
                    // given, without checking that their lengths match.
                    var (titles, summaries) = GPTDatabase.GetTitlesAndSummaries(databasePath);
                    DA.SetDataList(0, titles);
                    DA.SetDataList(1, summaries);
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error retrieving data: " + ex.Message);
                }
            }
        }

        protected override Bitmap Icon
        {
            get
            {
                return ai_assistants_gh.Properties.Resources.rag_summarize;
            }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }

        public override Guid ComponentGuid
        {
            // A fixed GUID keeps saved definitions linked to this component.
            get { return new Guid("aefde91c-cd2c-4c61-9014-2f3842ccf81d"); }
        }
    }
}
