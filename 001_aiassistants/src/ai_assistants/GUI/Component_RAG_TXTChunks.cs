using System;
using System.Collections.Generic;
using System.Drawing;
using ai_assistants_gh.Properties;
using Grasshopper.Kernel;

namespace ai_assistants.GUI
{   
    /// <summary>
    /// Component for converting text files into chunks for language model processing.
    /// </summary>
    public class Component_RAG_TXTChunks : GH_Component
    {
        /// <summary>
        /// Holds the last produced chunks, so a later solve with Run set to false outputs them
        /// again instead of an empty list.
        /// </summary>
        private List<string> _chunks = new List<string>();

        /// <summary>
        /// Initializes a new instance of the Component_RAG_TXTChunks class.
        /// </summary>
        public Component_RAG_TXTChunks() :
                      base("Txt file to chunks", "TXT2Chunks",
                          "Divides an imported txt file into chunks so they can be sequentially preprocessed by an AI.",
                          "ai assistants", "4.RAG")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Run gates the chunking. While it is false the component still emits whatever _chunks
            // already holds.
            pManager.AddBooleanParameter("Run", "Run", "Set to true to divide the text", GH_ParamAccess.item);
            pManager.AddTextParameter("Input Text", "InTXT", "Text to be chunked", GH_ParamAccess.item);
            // Each chunk is at most this many characters long. Only the last chunk may be shorter.
            pManager.AddIntegerParameter("Characters per Chunk", "Length", "Number of characters per chunk", GH_ParamAccess.item, 1024);
            // This many trailing characters of each full chunk are repeated at the start of the
            // next one. That overlap keeps text near a boundary available in both chunks.
            pManager.AddIntegerParameter("Repeated Characters", "Repeat", "Number of repeated characters allowed per chunk", GH_ParamAccess.item, 20);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Chunks", "Chunks", "List of text chunks", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            string inputText = "";
            int length = 0;
            int repeat = 0;
            // Each input must come through, or the solve ends without touching the output.
            if (!DA.GetData(0, ref run)) return;
            if (!DA.GetData(1, ref inputText)) return;
            if (!DA.GetData(2, ref length)) return;
            if (!DA.GetData(3, ref repeat)) return;

            // The scan moves forward by length minus repeat characters per chunk. With repeat
            // equal to or greater than length it would never reach the end of the text, so such
            // settings are stopped here.
            if (repeat >= length)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Check length of chunks");
                return;
            }

            // Any exception from chunking clears the stored chunks, so stale results from an
            // earlier run are not emitted alongside the warning.
            try
            {
                if (run)
                {
                    _chunks = ChunkText(inputText, length, repeat);
                }
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
                _chunks.Clear();
                return;
            }

            // Runs whether or not Run was true, so it outputs either fresh chunks or the
            // previously stored ones.
            DA.SetDataList(0, _chunks);
        }

        /// <summary>
        /// Splits text into chunks of exactly length characters, each starting repeat characters
        /// before the end of the previous one. Example: text "abcdefghij", length 5, repeat 2 gives
        /// "abcde", "defgh", "ghij". Empty text gives an empty list.
        /// </summary>
        private List<string> ChunkText(string text, int length, int repeat)
        {
            List<string> chunks = new List<string>();
            string startingChunk = "";

            for (int i=0; i<text.Length; i++)
            {
                char c = text[i];

                // A character is only appended while the current chunk has room. The character at
                // i is not consumed when the chunk is full.
                if (startingChunk.Length < length)
                {
                    startingChunk += c.ToString();
                }
                else
                {
                    chunks.Add(startingChunk);
                    startingChunk = "";
                    // Moves i back by repeat + 1. The loop's i++ then lands the scan exactly
                    // repeat characters before where the closed chunk ended. In the example above
                    // the chunk closes at i = 5, i becomes 2, and the next chunk starts at index 3
                    // ('d').
                    i -= repeat + 1;
                }
            }

            // Keeps the shorter tail chunk. Without this line any text after the last full chunk
            // would be dropped.
            if (startingChunk.Length > 0) chunks.Add(startingChunk);
            return chunks;
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override Bitmap Icon => Resources.rag_chunks;

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("56d3b07b-c867-4534-b7be-c11dc3c3ff2a");
    }
}
