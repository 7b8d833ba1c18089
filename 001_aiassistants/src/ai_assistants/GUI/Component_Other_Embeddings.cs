/*
 * Sends each input text to OpenAI's embeddings endpoint through OpenAIHelper and outputs every
 * returned vector as its own tree branch. Requests run only while Run is true. The tree is a
 * field, so with Run false the last result is output again. A missing API key aborts the solve
 * without output. A failed request for one text only adds a warning, and the loop goes on with the
 * next text.
 */
using System;
using Grasshopper.Kernel;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using AI.OpenAI;


namespace ai_assistants.GUI
{
    public class Component_Other_Embeddings : GH_Component
    {
        /// <summary>
        /// Kept across solves; it is cleared only at the start of a run.
        /// </summary>
        private DataTree<double> _embeddingsTree = new DataTree<double>();

        public Component_Other_Embeddings()
          : base("Get Embeddings", "Embeddings", "Fetches text embeddings from OpenAI's API using the text-embedding-ada-002 model.", "ai assistants", "5.Others")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "Run", "Set to true to fetch embeddings", GH_ParamAccess.item);
            pManager.AddTextParameter("Texts", "Texts", "List of texts to process", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Embeddings", "Emb", "The fetched embeddings", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            List<string> texts = new List<string>();

            // Both inputs are required; if either is missing, nothing is output.
            if (!DA.GetData(0, ref run)) return;
            if (!DA.GetDataList(1, texts)) return;

            try
            {
                if (run)
                {
                    // Clearing first stops branches from an earlier run mixing with the new ones.
                    _embeddingsTree.Clear();
                    // index counts vectors, not texts. If two texts each return one vector, the
                    // branches are {0} and {1}.
                    int index = 0;



                    foreach (var text in texts)
                    {

                        // The key is fetched again for each text. On a key error, return skips
                        // SetDataTree, so this solve outputs nothing even if earlier texts
                        // succeeded.
                        string key = OpenAIHelper.GetApiKey(out string errorMessage);
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, errorMessage);
                            return;
                        }

                        var requestResult = OpenAIHelper.GetEmbeddings(text, key);

                        // First check the success flag, then check for null
                        EmbeddingsResponse embeddings = requestResult.IsSuccess ? requestResult.Embeddings : null;
                        if (embeddings != null)
                        {
                            foreach (var embeddingData in embeddings.Data)
                            {
                                // Create a new path for each inner list to keep embeddings separated in the tree
                                var innerPath = new GH_Path(index);
                                for (int j = 0; j < embeddingData.Embedding.Count; j++)
                                {
                                    _embeddingsTree.Add(embeddingData.Embedding[j], innerPath);
                                }
                                index++;
                            }
                        }
                        else
                        {
                            // A failed text adds no branch, so branch numbers stop matching text
                            // positions. With texts A, B and C where B fails, A is at {0} and C is
                            // at {1}.
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, requestResult.ErrorMessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, but the tree still holds the branches added so far,
                // and they are output below.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error processing text: " + ex.Message);

            }

            DA.SetDataTree(0, _embeddingsTree);
        }
    
        protected override System.Drawing.Bitmap Icon => ai_assistants_gh.Properties.Resources.other_em;
        public override GH_Exposure Exposure => GH_Exposure.quinary;
        public override Guid ComponentGuid => new Guid("6c6c2506-7d60-4a0d-99be-ac01fb7d46a3");
    }

}
