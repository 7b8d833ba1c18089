/*
 * A hidden Grasshopper component that reads three optional text inputs: an instruction, a function
 * name and a function description. Because it registers no output parameters, it exposes the
 * values only through its public properties. SolveInstance checks the inputs in a fixed order. On
 * the first missing or invalid one it clears all three properties and posts a warning. Only when
 * every check passes are the three properties set together.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using ai_assistants.GPTInputs;
using System.Data;

namespace ai_assistants.Deprecated
{
    public class Component_Instruction_OBSOLETE : GH_Component
    {
        #region Properties
        /// <summary>
        /// The three properties are either all set from valid input or all reset to empty strings,
        /// never a mix, after each solve.
        /// </summary>
        public string InstructionText { get; set; }
        public string FunctionName { get; set; }
        public string FunctionDescription { get; set; }
        #endregion

        #region Constructors
        public Component_Instruction_OBSOLETE()
        : base("Instruction for AI assistant", "Instr AI",
            "Instruction for AI assistant containing the description of the task it is supposed to accomplish and the knowhow for it if required.",
            "ai assistants", "1.Instruction")
        { }
        #endregion

        #region Override methods
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Instruction", "Instr", "Instruction for AI assistant containing the description of the task it is supposed to accomplish and the knowhow for it if required.", GH_ParamAccess.item);
            // Each input is optional so that a missing value still reaches SolveInstance, which
            // then reports its own specific warning instead of the solver skipping the component.
            pManager[0].Optional = true;
            pManager.AddTextParameter("Function Name", "FName", "Short name for the task of the Grasshopper script connected to the AI assistant.", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager.AddTextParameter("Function Description", "FDesc", "Description for the task of the Grasshopper script connected to the AI assistant.", GH_ParamAccess.item);
            pManager[2].Optional = true;
        }

        /// <summary>
        /// No outputs are registered, so downstream wires get nothing; the values are reachable
        /// only through the public properties.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //init local input variables
            string textInstruction = "";
            string name = "";
            string description = "";

            //read input variables from Grasshopper
            if (DA.GetData(0, ref textInstruction) == false)
            {
                InstructionText = "";
                FunctionName = "";
                FunctionDescription = "";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Instruction required.");
            }
            else if (DA.GetData(1, ref name) == false)
            {
                InstructionText = "";
                FunctionName = "";
                FunctionDescription = "";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Name required.");
            }
            else if(ParameterValidator.IsParameterNameValid(name) == false)
            {
                InstructionText = "";
                FunctionName = "";
                FunctionDescription = "";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide a valid name.");
            }
            else if (DA.GetData(2, ref description) == false)
            {
                InstructionText = "";
                FunctionName = "";
                FunctionDescription = "";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Description required.");
            }
            else
            {
                // This is the only branch that stores values, reached only after all four checks
                // pass.
                InstructionText = textInstruction;
                FunctionName = name;
                FunctionDescription = description;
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
            // Hidden keeps the component off the toolbar, while saved definitions can still find
            // it by its GUID.
            get { return GH_Exposure.hidden; }
        }
        public override Guid ComponentGuid
        {
            // Grasshopper matches saved components by this GUID, so changing it would stop
            // existing files from loading this component.
            get { return new Guid("7457279c-8f27-447d-9f3f-6aa20c0f6633"); }
        }
        #endregion
    }
}
