/*
 * A Grasshopper component with three optional text inputs and no outputs that checks an
 * instruction, a function name and a function description. It stores them in public properties for
 * other code to read. SolveInstance reads the inputs in a fixed order and checks the name with
 * ParameterValidator. On the first failure it empties all three properties and raises a warning,
 * so the properties hold either a full validated set or three empty strings.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace ai_assistants.GUI
{
    public class Component_Instruction : GH_Component
    {
        /// <summary>
        /// Holds the instruction from the last solve that passed every check.
        /// </summary>
        public string InstructionText { get; set; }
        public string FunctionName { get; set; }
        public string FunctionDescription { get; set; }

        public Component_Instruction()
          : base("Instruction for AI assistant", "Instr AI",
              "Instruction for AI assistant containing the description of the task it is supposed to accomplish and the knowhow for it if required.",
              "ai assistants", "1.Instruction")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Instruction", "Instr", "Instruction for AI assistant containing the description of the task it is supposed to accomplish and the knowhow for it if required.", GH_ParamAccess.item);
            // Marking each input optional lets SolveInstance still run when an input is
            // unconnected, so the component can issue its own warning.
            pManager[0].Optional = true;
            pManager.AddTextParameter("Function Name", "FName", "Short name for the task of the Grasshopper script connected to the AI assistant.", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager.AddTextParameter("Function Description", "FDesc", "Description for the task of the Grasshopper script connected to the AI assistant.", GH_ParamAccess.item);
            pManager[2].Optional = true;
        }

        /// <summary>
        /// No outputs are registered; the values are exposed only through the three properties.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string instructionText = "";
            string functionName = "";
            string functionDescription = "";
            // The checks run in the order instruction, name, name validity, description, and only
            // the first failure is reported. For example, with neither instruction nor name
            // connected, only "Instruction required." appears.
            if (!DA.GetData(0, ref instructionText))
            {
                this.InstructionText = "";
                this.FunctionName = "";
                this.FunctionDescription = "";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Instruction required.");
                return;
            }
            if (!DA.GetData(1, ref functionName))
            {
                this.InstructionText = "";
                this.FunctionName = "";
                this.FunctionDescription = "";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Name required.");
                return;
            }
            // A name that ParameterValidator rejects also discards the instruction already read,
            // because all three properties are reset together.
            if (!ParameterValidator.IsParameterNameValid(functionName))
            {                
                this.InstructionText = "";
                this.FunctionName = "";
                this.FunctionDescription = "";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide a valid name.");
                return;
            }
            if (!DA.GetData(2, ref functionDescription)){
                this.InstructionText = "";
                this.FunctionName = "";
                this.FunctionDescription = "";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Description required.");
                return;
            }
            // These assignments run only after all four checks succeed.
            this.InstructionText = instructionText;
            this.FunctionName = functionName;
            this.FunctionDescription = functionDescription;
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => ai_assistants_gh.Properties.Resources.icon_gpt_instruction;

        /// <summary>
        /// Gets the Exposure property.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("7457279c-8f27-447d-9f3f-6aa20c0f6633"); }
        }
    }
}
