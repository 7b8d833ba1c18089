/*
 * Grasshopper component that reads an instruction text and a dynamic flag and stores them in
 * InstructionText and DynamicInstruction. It has no outputs, so other code reads the values from
 * the component object. A missing instruction clears the text, resets the flag to false and raises
 * a warning. Otherwise the text is stored together with the flag from the second input.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace ai_assistants.GUI
{
    public class Component_DefineInstruction : GH_Component
    {
        // Properties
        public string InstructionText { get; set; }
        public bool DynamicInstruction { get; set; }

        // Constructor
        public Component_DefineInstruction()
          : base("Define AI Instruction", "Instr AI",
            "Instruction for AI assistant containing a general instruction how it should behave and optinally containing updated context information.",
            "ai assistants", "1.Instruction")
        { }

        // Methods
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Instruction", "Instr", "Instruction for AI assistant containing the description of the task it is supposed to accomplish and the knowhow for it if required.", GH_ParamAccess.item);
            pManager[0].Optional = true;
            // The false default means GetData on this input normally succeeds even when nothing is
            // connected.
            pManager.AddBooleanParameter("Dynamic Instruction", "Dyna", "Set to true if the instruction should be updated each time the function is called.", GH_ParamAccess.item, false);
            pManager[1].Optional = true;
        }

        /// <summary>
        /// No output parameters: the two properties carry the result.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string functionInstruction = "";
            bool dynamicInstruction = false;

            // The flag is read only once an instruction exists, so on failure it is forced back to
            // false rather than read.
            if (!DA.GetData(0, ref functionInstruction))
            {
                this.InstructionText = "";
                this.DynamicInstruction = false;
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Instruction required.");
            }
            else
            {
                // Is optional parameter
                DA.GetData(1, ref dynamicInstruction);

                // The flag's GetData result is ignored; if it yields nothing, the local keeps its
                // false initialiser.
                this.InstructionText = functionInstruction;
                this.DynamicInstruction = dynamicInstruction;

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
            // This GUID identifies the component type in saved definitions, so it must stay fixed.
            get { return new Guid("29a033fa-edf2-4e04-8720-0ce0cc804098"); }
        }
    }

}
