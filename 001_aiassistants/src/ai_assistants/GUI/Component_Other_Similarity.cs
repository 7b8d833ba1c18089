/*
 * Reads two lists of numbers and outputs one cosine similarity value computed by
 * OpenAIHelper.ComputeCosineSimilarity. There is no run trigger, so the value is recomputed on
 * every solve.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using AI.OpenAI;
using System;
using System.Collections.Generic;

namespace ai_assistants.GUI
{
    public class Component_Other_Similarity : GH_Component
    {

        private DataTree<double> _embeddingsTree = new DataTree<double>();

        public Component_Other_Similarity()
          : base("Embeddings Similarity", "Similarity", "Calculates the cosine similarity between two sets of embeddings", "ai assistants", "5.Others")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Embeddings 1", "E1", "First list of embeddings", GH_ParamAccess.list);
            pManager.AddGenericParameter("Embeddings 2", "E2", "Second list of embeddings", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Similarity", "S", "Cosine similarity between the two embeddings", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<double> embedding1 = new List<double>();
            List<double> embedding2 = new List<double>();

            // Both lists must arrive; if either one fails, the component warns and outputs
            // nothing.
            if (!DA.GetDataList(0, embedding1) || !DA.GetDataList(1, embedding2))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid input data.");
                return;
            }

            // For cosine similarity, vectors [1, 0] and [1, 1] give 1/√2 ≈ 0.707, and identical
            // directions give 1.
            double similarity = OpenAIHelper.ComputeCosineSimilarity(embedding1, embedding2);

            DA.SetData(0, similarity);
        }
        protected override System.Drawing.Bitmap Icon => ai_assistants_gh.Properties.Resources.other_sim;
        public override GH_Exposure Exposure => GH_Exposure.quinary;
        public override Guid ComponentGuid => new Guid("32b9f52c-ca3e-492d-9f56-3d68edcc872d");
    }




}
