using ai_assistants.GPTInputs;
using ai_assistants_gh.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ai_assistants.GUI
{
    /// <summary>
    /// This class represents a custom Grasshopper parameter for a GPT Input.
    /// </summary>
    public class Param_GPTInput : GH_PersistentParam<GH_GPTInput>
    {

        /// <summary>
        /// Public constructor.
        /// </summary>
        public Param_GPTInput()
          : base("GPT Input Object", "GPT Input", "GPT Input Object (Striong, Number, Boolean, Arrays...)", "ai assistants", "2.Input")
        {
        }

        /// <summary>
        /// Documentation keywords pre-defined for this parameter.
        /// </summary>
        public override IEnumerable<string> Keywords => new string[] { "GPT", "Input" };

        /// <summary>
        /// Guid of this component. Must never change after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("88d1f091-6eb8-4daa-951d-686226bbbe7b");

        /// <summary>
        /// Hidden keeps the parameter out of the toolbar while still letting components use it.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// This is the method that converts unwrapped data to wrapped data.
        /// </summary>
        /// <param name="data">The unwrapped data that needs to be converted.</param>
        /// <returns>A new instance of GH_GPTInput wrapping the GPTInput object.</returns>
        protected override GH_GPTInput PreferredCast(object data)
        {
            // A bare GPTInput is wrapped directly.
            if (data is GPTInput)
            {
                return new GH_GPTInput((GPTInput)data);
            }
            else if (data is IGH_Goo)
            {
                // Other goo is unwrapped and its value cast to GPTInput. A value of any other type
                // makes that cast throw.
                IGH_Goo tempData = (IGH_Goo)data;
                return new GH_GPTInput((GPTInput)tempData.ScriptVariable());
            }
            else
                throw new Exception("Cast to IGrassGPTInput impossible.");
        }

        /// <summary>
        /// Creating a value directly from user input is not supported.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref GH_GPTInput value)
        {
            // Values cannot be typed in by hand. They only arrive through wires.
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Creating a collection of values directly from user input is not supported.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_GPTInput> values)
        {
            // Lists cannot be entered by hand either.
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override Bitmap Icon => Resources.icon_gpt_parameter;
    }
}
