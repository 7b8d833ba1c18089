/*
 * Grasshopper component that defines a number parameter for a function. It builds a GPTInputNumber
 * from the name, description, test value, required flag and optional limits, stores it in Input
 * and outputs it. Debug chooses the path. When it is false, Value is parsed as invariant-culture
 * number text, wrapped in a GPTInputNumber with empty name and description, and output before
 * Debug returns to true. In the definition path the test value must lie within the limits that are
 * given; failures clear Input, Value and Function, raise a warning and output nothing.
 */
using System;
using System.Globalization;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using ai_assistants.GPTInputs;
using ai_assistants.UIWidgets;

namespace ai_assistants.GUI
{
    public class Component_InputNumber : InputComponent
    {
        // Properties
        public override bool Debug { get; set; }
        public override string Value { get; set; }
        public override string InputName { get; set; }
        public override GPTInput Input { get; set; }
        public override string Function { get; set; }

        // Constructor
        public Component_InputNumber()
          : base("Input Number", "In Number",
            "Definition of a number input used by the AI assistant to execute the function.",
             "ai assistants", "2.Input")
        {
            // Starting in definition mode makes the first solve build the GPTInputNumber from the
            // inputs.
            this.Debug = true;
        }

        // Methods
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Function", "Function", "Name of the function this input parameter belongs to.", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "Name", "Name of the input parameter.", GH_ParamAccess.item);
            pManager.AddTextParameter("Description", "Des", "Description of the input parameter.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Value", "Val", "Test value of the input parameter.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Required", "Req", "Test value for the input parameter.", GH_ParamAccess.item);
            pManager[4].Optional = true;
            pManager.AddNumberParameter("Min Value", "Min", "Minimum value the input parameter may have.", GH_ParamAccess.item);
            pManager[5].Optional = true;
            pManager.AddNumberParameter("Max Value", "Max", "Maximum value the input parameter may have.", GH_ParamAccess.item);
            pManager[6].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Outputs the built GPTInputNumber, wrapped by the custom parameter type.
            pManager.RegisterParam(new Param_GPTInput(), "GPT Input Number", "GPT Input", "GPT Input Number Object.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            try
            {

                if (!this.Debug)
                {
                    // Special case values are feed form parameter to component before solveInscene.
                    var inputValue = new GPTInputNumber("", "", ConvertStringToDouble(this.Value));
                    // For example, Value "2.5" outputs 2.5, while text that does not parse outputs
                    // 0.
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
                    return;
                }

                // InputName is kept only after the name passes the check.
                this.InputName = inputName; // IMPORTANT

                DA.GetData(2, ref description);
                DA.GetData(0, ref function);
                this.Function = function;

                // Initial number input with zero value
                GPTInputNumber input = new GPTInputNumber(inputName, description, 0.0);

                // This local, not the object, is what the interval check tests; it stays 0 if
                // GetData fails.
                double value = 0;
                if (DA.GetData(3, ref value))
                {
                    input.Value = value;
                }

                bool required = false;
                if (DA.GetData(4, ref required))
                {
                    input.Required = required;
                }

                // An unconnected limit leaves the input's 0, while its local is unbounded, so the
                // interval check below applies only the limits that are given.
                double minValue = double.NegativeInfinity;
                if (DA.GetData(5, ref minValue))
                {
                    input.MinValue = minValue;
                }

                double maxValue = double.PositiveInfinity;
                // Example: min 0 and max 10 given with test value 12. MaxValue 10 is nonzero and
                // 12 is greater than 10, so the check below fails.
                if (DA.GetData(6, ref maxValue))
                {
                    input.MaxValue = maxValue;
                }

                // Runs only when either limit is nonzero; both 0 means unlimited. With only min 5
                // given, any value of 5 or more passes.
                if ((input.MinValue != 0 || input.MaxValue != 0) && (value < minValue || value > maxValue))
                {

                    this.Debug = true;
                    this.Value = "";
                    this.Input = null;
                    this.Function = "";
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Check that test value belongs to the intended interval of the parameter.");
                    return;

                }

                // Input is assigned only after the interval check passes.
                this.Input = input;

            }
            catch (Exception ex)
            {
                this.Debug = true;
                this.Value = "";
                this.InputName = "";
                this.Input = null;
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
                return ai_assistants_gh.Properties.Resources.icon_gpt_number;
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
            get { return new Guid("425936e1-2d34-43f3-96ed-7fe2602932ee"); }
        }

        // Utilities
        public static double ConvertStringToDouble(string input)
        {
            double result;
            // The value is JSON number text, so it is read with the invariant culture whatever the
            // machine's decimal separator.
            bool success = Double.TryParse(input, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);

            // Float plus AllowThousands accepts "1,234.5" as 1234.5 and "1e3" as 1000. A failure,
            // null included, returns 0.
            if (success)
            {
                // The value is now a double.
                return result;
            }
            else
            {
                Console.WriteLine("The input is not a valid double.");
                return 0;
            }
        }
    }
}
