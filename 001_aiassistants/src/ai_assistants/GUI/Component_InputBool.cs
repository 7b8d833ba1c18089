/*
 * Grasshopper component that defines a boolean parameter for a function. It builds a GPTInputBool
 * from the name, description, test value and required flag, stores it in Input and outputs it.
 * Debug chooses the path. When it is false, Value is parsed as a bool, wrapped in a GPTInputBool
 * with empty name and description, and output for that one solve before Debug returns to true. In
 * the definition path, a name that fails the check or any exception clears Value, Input, InputName
 * and Function and outputs nothing.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using ai_assistants.GPTInputs;
using ai_assistants.UIWidgets;

namespace ai_assistants.GUI
{
    public class Component_InputBool : InputComponent
    {
        // Properties
        public override bool Debug {get; set; }
        public override string Value { get; set; }
        public override string InputName { get; set; }
        public override GPTInput Input { get; set; }
        public override string Function { get; set; }

        // Constructor
        public Component_InputBool()
          : base("Input Bool", "In Bool",
            "Definition of a boolean input used by the AI assistant to execute the function.",
             "ai assistants", "2.Input")
        {
            // Starting in definition mode makes the first solve build the GPTInputBool from the
            // inputs.
            this.Debug = true;
        }

        // Methods
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Function", "Function", "Name of the function this input parameter belongs to.", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "Name", "Name of the input parameter.", GH_ParamAccess.item);
            pManager.AddTextParameter("Description", "Des", "Description of the input parameter.", GH_ParamAccess.item);
            // The false default means GetData on Value normally succeeds even when nothing is
            // connected.
            pManager.AddBooleanParameter("Value", "Val", "Test value of the input parameter.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Required", "Req", "Test value for the input parameter.", GH_ParamAccess.item);
            pManager[4].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Outputs the built GPTInputBool, wrapped by the custom parameter type.
            pManager.RegisterParam(new Param_GPTInput(), "GPT Input Boolean", "GPT Input", "GPT Input Boolean Object.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            try
            {

                if (!this.Debug)
                {
                    // Special case values are feed form parameter to component before solveInscene.
                    var inputValue = new GPTInputBool("", "", ConvertStringToBool(this.Value));
                    // "True" or "false" in any case is output as that value; any other text
                    // outputs false.
                    DA.SetData(0, inputValue);
                    this.Debug = true;
                    this.Value = "";
                    // Returns before the shared ending, so Input is not output over the fed value.
                    return;
                }

                string inputName = "";
                string description = "";
                string function = "";

                DA.GetData(1, ref inputName);

                if (!ParameterValidator.IsParameterNameValid(inputName))
                {
                    this.Debug = true;
                    this.Value = null;
                    this.Input = null;
                    this.InputName = "";
                    this.Function = "";
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide a valid name."); // No blanks, no nummeric.
                    // Returning inside the try skips the ending below, so no output is set.
                    return;
                }

                // InputName is kept only after the name passes the check.
                this.InputName = inputName; // IMPORTANT

                DA.GetData(2, ref description);
                DA.GetData(0, ref function);
                this.Function = function;

                // Starts false; the test value read next normally replaces it.
                GPTInputBool input = new GPTInputBool(inputName, description, false);

                bool value = false;
                if (DA.GetData(3, ref value))
                {
                    input.Value = value;
                }

                bool required = false;
                if (DA.GetData(4, ref required))
                {
                    input.Required = required;
                }

                // Input is assigned only once all reads succeeded.
                this.Input = input;

            }
            catch (Exception ex)
            {
                this.Debug = true;
                this.Value = "";
                this.Input = null;
                this.InputName = "";
                this.Function = "";
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
                return;

            }

            // Make it ready for later use
            this.Debug = true;
            this.Value = "";
            // Reached only on success, so the output is always the freshly built Input.
            DA.SetData(0, Input);

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ai_assistants_gh.Properties.Resources.icon_gpt_bool;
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
            get { return new Guid("e226934d-2fa2-4dd7-bd70-02353256d7d4"); }
        }

        // Utilities
        public static bool ConvertStringToBool(string input)
        {
            bool result;
            // Boolean.TryParse accepts "true" or "false" in any case, ignoring surrounding
            // whitespace; anything else, null included, fails and falls through to false.
            bool success = Boolean.TryParse(input, out result);

            if (success)
            {
                // The value is now a boolean.
                return result;
            }
            else
            {
                Console.WriteLine("The input is not a valid bool.");
                return false;
            }
        }
    }
}
