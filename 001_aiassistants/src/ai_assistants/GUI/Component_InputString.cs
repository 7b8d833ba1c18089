/*
 * Builds a GPTInputString that describes one named string parameter of a function and sends it out
 * on the single output. The Debug property picks between two modes. While it is false, a solve
 * emits a bare GPTInputString that carries only Value, then resets Debug and Value. While it is
 * true, a solve validates the Name input and reads the function, description, test value, required
 * flag and enum list. It keeps the result in the Input, InputName and Function properties before
 * outputting it. A failed solve clears those properties and raises a warning.
 */
using System;
using ai_assistants.GPTInputs;
using Grasshopper.Kernel;

namespace ai_assistants.GUI
{
    public class Component_InputString : ai_assistants.UIWidgets.InputComponent
    {
        /// <summary>
        /// These overridden properties hold state between solves and are shared through the
        /// InputComponent base; SolveInstance both reads and resets them.
        /// </summary>
        public override bool Debug { get; set; }
        public override string Value { get; set; }
        public override string InputName { get; set; }
        public override GPTInput Input { get; set; }
        public override string Function { get; set; }

        public Component_InputString()
          : base("Input String", "In String", "Definition of a string input used by the AI assistant to execute the function.", "ai assistants", "2.Input")
        {
            // Debug starts true, so the first solve reads the wired inputs instead of emitting a
            // bare value.
            Debug = true;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Function", "Function", "Name of the function this input parameter belongs to.", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "Name", "Name of the input parameter.", GH_ParamAccess.item);
            pManager.AddTextParameter("Description", "Des", "Description of the input parameter.", GH_ParamAccess.item);
            pManager.AddTextParameter("Value", "Val", "Test value of the input parameter.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Required", "Req", "Test value for the input parameter.", GH_ParamAccess.item);
            // Required may be left unconnected; then GetData at index 4 returns false and
            // input.Required keeps the constructor's value.
            pManager[4].Optional = true;
            pManager.AddTextParameter("Enummeration", "Enum", "List of values the input string may have.", GH_ParamAccess.list);
            // The enum list is optional in the same way; input.Enum is set only when a list
            // arrives.
            pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_GPTInput(), "GPT Input String", "GPT Input", "GPT Input String Object.", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // In this mode the output carries Value with an empty name and description. Debug and
            // Value are then restored, so the next solve goes back to reading the wired inputs.
            if (!Debug)
            {
                GPTInputString input = new GPTInputString("", "", Value);
                DA.SetData(0, input);
                Debug = true;
                Value = "";
                return;
            }

            string name = "";
            string description = "";
            string function = "";

            DA.GetData(1, ref name);
            // An invalid name clears all stored state, so no stale Input from an earlier solve can
            // be output.
            if (!ParameterValidator.IsParameterNameValid(name))
            {
                Debug = true;
                Value = null;
                Input = null;
                InputName = "";
                Function = "";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide a valid name.");
                return;
            }
            else
            {
                InputName = name;
            }
            DA.GetData(2, ref description);
            DA.GetData(0, ref function);
            Function = function;

            try
            {
                GPTInputString input = new GPTInputString(name, description, "");
                string value = "";
                // The test value is assigned only when the input delivers one; otherwise it stays
                // empty.
                if (DA.GetData(3, ref value))
                {
                    input.Value = value;
                }
                bool required = false;
                if (DA.GetData(4, ref required))
                {
                    input.Required = required;
                }
                System.Collections.Generic.List<string> enm = new System.Collections.Generic.List<string>();
                if (DA.GetDataList(5, enm))
                {
                    input.Enum = enm;
                }
                Input = input;
            }
            catch (Exception e)
            {
                // Any exception while building the input leaves the component with no stored input
                // and no output, and the exception message becomes the warning.
                Debug = true;
                Value = "";
                Input = null;
                InputName = "";
                Function = "";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
                return;
            }

            // On success Debug and Value are reset the same way as in the bare-value path, and the
            // stored Input is output.
            Debug = true;
            Value = "";
            DA.SetData(0, Input);
        }
        protected override System.Drawing.Bitmap Icon => ai_assistants_gh.Properties.Resources.icon_gpt_string;
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        /// <summary>
        /// Grasshopper identifies the component in saved files by this GUID, so it must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("e0d72b68-68f3-4446-bbdc-e24175cb93cd");
    }
}
