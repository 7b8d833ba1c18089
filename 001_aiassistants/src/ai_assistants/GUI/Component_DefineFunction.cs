/*
 * Grasshopper component that reads a function name and a description from two optional text inputs
 * and keeps them in public properties. It has no outputs, so other code reads the values from the
 * component object after a solve. The two properties are always set together: either both hold the
 * given text or both are cleared to empty. A warning is raised when the name is missing, fails the
 * name check, or the description is missing. The name is checked before the description is read.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace ai_assistants.GUI
{
    public class Component_DefineFunction : GH_Component
    {
        // Properties
        public string FunctionName { get; set; }
        public string FunctionDescription { get; set; }


        // Constructor
        public Component_DefineFunction()
          : base("Define AI Function", "Func AI",
            "Instruction for AI assistant containing the name and description of the function or task it is supposed to accomplish.",
            "ai assistants", "1.Instruction")
        { }

        // Methods
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Both inputs are optional, so a missing value reaches SolveInstance as a failed
            // GetData and gets its own warning instead of blocking the solve.
            pManager.AddTextParameter("Function Name", "FName", "Short name for the task of the Grasshopper script connected to the AI assistant.", GH_ParamAccess.item);
            pManager[0].Optional = true;
            pManager.AddTextParameter("Function Description", "FDesc", "Description for the task of the Grasshopper script connected to the AI assistant.", GH_ParamAccess.item);
            pManager[1].Optional = true;
        }

        /// <summary>
        /// No output parameters: FunctionName and FunctionDescription are the only results.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string functionName = "";
            string functionDescription = "";

            // Each failure branch clears both properties, so a name is never left paired with a
            // description from an earlier solve.
            if (!DA.GetData(0, ref functionName))
            {
                this.FunctionName = "";
                this.FunctionDescription = "";
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Name required.");
            }
            else
            {
                // The description is read only after the name passes, so a bad name gives one
                // warning even when the description is also missing.
                if (!ParameterValidator.IsParameterNameValid(functionName))
                {
                    this.FunctionName = "";
                    this.FunctionDescription = "";
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide a valid name."); // No blanks, no nummeric.
                }
                else
                {
                    if (!DA.GetData(1, ref functionDescription))
                    {
                        this.FunctionName = "";
                        this.FunctionDescription = "";
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Description required.");
                    }
                    else
                    {
                        // Reached only when both inputs gave data and the name passed the check.
                        this.FunctionName = functionName;
                        this.FunctionDescription = functionDescription;
                    }
                }
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ai_assistants_gh.Properties.Resources.icon_gpt_instruction;
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        public override Guid ComponentGuid
        {
            // This GUID identifies the component type in saved definitions, so it must stay fixed
            // for those files to find this component.
            get { return new Guid("7d8bd669-7ec6-474f-b697-9f3c97f0bf29"); }
        }
    }
}
