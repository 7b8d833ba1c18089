/*
 * Loads the contents of every .txt file in a directory into a list of strings when Run is true,
 * sorted by full file path. The list is a field, so with Run false the last loaded contents are
 * output again. A directory that does not exist gives an error and no output.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ai_assistants.GUI
{
    public class Component_Other_LoadChunks : GH_Component
    {
        /// <summary>
        /// Persists between solves, so outputs stay stable while Run is false.
        /// </summary>
        private List<string> chunks = new List<string>();

        public Component_Other_LoadChunks()
          : base("Load Text Files", "Load Chunks", "Loads all .txt files from a specified directory in alphabetical order.", "ai assistants", "5.Others")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "Run", "True to load the text files", GH_ParamAccess.item);
            pManager.AddTextParameter("Directory", "Dir", "Directory to load the files from", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Chunks", "Chunks", "Contents of the text files", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            string path = "";

            if (!DA.GetData(0, ref run)) return;
            if (!DA.GetData(1, ref path)) return;

            // The directory is checked before Run, so a bad path raises an error even when Run is
            // false.
            if (!Directory.Exists(path))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Directory does not exist.");
                return;
            }

            try
            {
                if (run)
                { 
                    // Sorting compares whole path strings, so string_10.txt comes before
                    // string_2.txt. Zero-padded names such as those written by Save Chunks sort in
                    // index order.
                    var files = Directory.GetFiles(path, "*.txt").OrderBy(n => n).ToList();
                    chunks.Clear();
                    foreach (var file in files)
                    {
                        var text = File.ReadAllText(file);
                        chunks.Add(text);
                    }
                }
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error reading files: " + ex.Message);
                // A read failure drops any partly loaded list, and an empty list is output.
                chunks.Clear();
            }

            DA.SetDataList(0, chunks);
        }

        protected override System.Drawing.Bitmap Icon => ai_assistants_gh.Properties.Resources.other_lo;
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        public override Guid ComponentGuid => new Guid("c1e4ee6f-5eca-4c78-81b5-630fd018ed1c");
    }
}
