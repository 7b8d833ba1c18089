/*
 * Removes a document from a database when Run is true: it passes the database path and document
 * title to GPTDatabase.DeleteDocument and puts the text that call returns on the Result output.
 * The three inputs are read in registration order, and a missing one ends the solve before
 * anything runs. An exception from the call becomes an error message on the component and leaves
 * Result unset.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using ai_assistants.GPTDocuments;

namespace ai_assistants.GUI
{
    public class Component_RAG_DatabaseDelete : GH_Component
    {
        private string _fullpath;
        public Component_RAG_DatabaseDelete()
            : base("Delete Document", "DBDelete", "Deletes a document from the SQLite database based on its title",
                "ai assistants", "4.RAG")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "Run", "Trigger to run the database operations", GH_ParamAccess.item);
            pManager.AddTextParameter("Database Path", "Path", "The directory path to the database", GH_ParamAccess.item);
            pManager.AddTextParameter("Document Title", "Title", "The title of the document to delete", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Result", "Result", "Result of the deletion operation", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            string databasePath = string.Empty;
            string documentTitle = string.Empty;

            // Each GetData returning false ends the solve with no output, so Run, Path and Title
            // are all required.
            if (!DA.GetData(0, ref run)) return;
            if (!DA.GetData(1, ref databasePath)) return;
            if (!DA.GetData(2, ref documentTitle)) return;

            // With Run false nothing is called and Result stays empty, so the deletion only
            // happens on a true trigger.
            if (run)
            {
                try
                {
                    string result = GPTDatabase.DeleteDocument(databasePath, documentTitle);
                    DA.SetData(0, result);
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error managing the database: " + ex.Message);
                }
            }
        }

        protected override Bitmap Icon
        {
            get
            {
                return ai_assistants_gh.Properties.Resources.rag_delete;
            }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this GUID in saved definitions, so it must
            // stay fixed.
            get { return new Guid("f1e1593c-0247-4da0-9fd9-1b268ff24282"); }
        }
    }
}
