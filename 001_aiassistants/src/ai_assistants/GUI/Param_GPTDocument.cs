using ai_assistants.GPTDocuments;
using ai_assistants_gh.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ai_assistants.GUI
{
    /// <summary>
    /// GH_GPTDocument parameter (much like a Grasshopper number parameter).
    /// </summary>
    public class Param_GPTDocument : GH_PersistentParam<GH_GPTDocument>
    {

        /// <summary>
        /// Initializes a new instance of the Param_GPTDocument class.
        /// </summary>
        public Param_GPTDocument()
          : base("GPT Document Object", "GPT Document", "GPT Document Object", "ai assistants", "4.RAG")
        {
        }

        /// <summary>
        /// Documentation keywords pre-defined for this parameter.
        /// </summary>
        public override IEnumerable<string> Keywords => new string[] { "GPT", "Document" };

        /// <summary>
        /// Guid of this component. Must never change after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("831a1802-c4a0-4017-8b76-7e255c4d9797");

        /// <summary>
        /// Hidden keeps the parameter out of the toolbar while still letting components use it.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// This is the method that converts unwrapped data to wrapped data.
        /// </summary>
        /// <param name="data">The unwrapped data that needs to be converted.</param>
        /// <returns>A new instance of GH_GPTDocument wrapping the GPTDocument object.</returns>
        protected override GH_GPTDocument PreferredCast(object data)
        {
            // A bare GPTDocument is wrapped directly.
            if (data is GPTDocument)
            {
                return new GH_GPTDocument((GPTDocument)data);
            }
            else if (data is IGH_Goo)
            {
                // Other goo is unwrapped and its value cast to GPTDocument. A value of any other
                // type makes that cast throw.
                IGH_Goo tempData = (IGH_Goo)data;
                return new GH_GPTDocument((GPTDocument)tempData.ScriptVariable());
            }
            else
                throw new Exception("Cast to IGrassGPTDocument impossible.");
        }

        /// <summary>
        /// Creating a value directly from user input is not supported.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref GH_GPTDocument value)
        {
            // Values cannot be typed in by hand. They only arrive through wires.
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Creating a collection of values directly from user input is not supported.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_GPTDocument> values)
        {
            // Lists cannot be entered by hand either.
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override Bitmap Icon => Resources.icon_doc_parameter;
    }
}
