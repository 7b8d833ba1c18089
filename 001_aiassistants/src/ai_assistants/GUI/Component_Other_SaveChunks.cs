/*
 * Writes each input string to its own file, string_{i}.txt, in a directory when Run is true. The
 * index is zero-padded to the width of the largest index, so sorting file names by text matches
 * their numeric order. The component has no outputs; a failure shows only as an error message.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.IO;

namespace ai_assistants.GUI
{
    public class Component_Other_SaveChunks : GH_Component
    {
        public Component_Other_SaveChunks()
          : base("Save Chunks", "SaveChunks", "Saves a list of strings to files in a specified directory with sequential indices.", "ai assistants", "5.Others")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "Run", "True to save the strings to files", GH_ParamAccess.item);
            pManager.AddTextParameter("Chunks", "Chunks", "List of strings to save", GH_ParamAccess.list);
            pManager.AddTextParameter("Directory", "Dir", "Directory to save the files", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // No output needed
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            List<string> chunks = new List<string>();
            string path = "";

            // Get input data
            if (!DA.GetData(0, ref run) || !run) return;
            if (!DA.GetDataList(1, chunks)) return;
            if (!DA.GetData(2, ref path)) return;

            try
            {
                // Creates the directory and any missing parents, and does nothing if it already
                // exists.
                Directory.CreateDirectory(path);
                // Width is the number of digits in the largest index, Count - 1. With 10 chunks,
                // Log10(9) ≈ 0.95 gives 1 digit (string_0 to string_9). With 11 chunks, Log10(10)
                // = 1 gives 2 digits (string_00 to string_10).
                int maxDigits = chunks.Count < 10 ? 1 : (int)Math.Log10(chunks.Count - 1) + 1;
                string indexFormat = "D" + maxDigits;
                for (int i = 0; i < chunks.Count; i++)
                {
                    string filePath = Path.Combine(path, $"string_{i.ToString(indexFormat)}.txt");
                    // An existing file with the same name is overwritten. Files left from an
                    // earlier save with another count or padding are not removed.
                    File.WriteAllText(filePath, chunks[i]);
                }
            }
            catch (Exception ex)
            {
                // A failed write stops the loop, and files written before it stay on disk.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error writing files: " + ex.Message);
            }
        }

        protected override System.Drawing.Bitmap Icon => ai_assistants_gh.Properties.Resources.other_sa;
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        public override Guid ComponentGuid => new Guid("5d3562fa-e649-4684-90bc-fb90495e20fd");
    }
}
