/*
 * Grasshopper component that defines an array parameter for a function. It reads the function
 * name, parameter name, description, test values and item limits, builds a GPTInputArray stored in
 * Input, and outputs the test values as strings. Debug chooses between two modes. When Debug is
 * false and Value holds JSON array text, the solve only converts that text into the output list
 * and then switches back to definition mode. In definition mode the name and limits are validated;
 * every failure clears Value, Input, InputName and Function and raises a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using ai_assistants.GPTInputs;
using System.Text.Json;
using ai_assistants_gh.Properties;
using ai_assistants.UIWidgets;

namespace ai_assistants.GUI
{
    public class Component_InputArray : InputComponent
    {
        // Properties
        public override bool Debug { get; set; }
        /// <summary>
        /// JSON array text read by the value-feed path; it is cleared once used.
        /// </summary>
        public override string Value { get; set; }
        public override string InputName { get; set; }
        public override GPTInput Input { get; set; }
        public override string Function { get; set; }

        // Constructor
        public Component_InputArray()
          : base("Input Array", "In Array",
            "Definition of an array input used by the AI assistant to execute the function.",
             "ai assistants", "2.Input")
        {
            // Starting in definition mode makes the first solve build the GPTInputArray from the
            // inputs.
            this.Debug = true;
        }

        // Methods
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Function", "Function", "Name of the function this input parameter belongs to.", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "Name", "Name of the input parameter.", GH_ParamAccess.item);
            pManager.AddTextParameter("Description", "Des", "Description of the input parameter.", GH_ParamAccess.item);
            // Test values arrive as a list of GPT input objects: only the first becomes the
            // array's Value, while all of them are turned into output strings.
            pManager.AddParameter(new Param_GPTInput(), "Value", "Val", "Test value of the input parameter.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Required", "Req", "Test value for the input parameter.", GH_ParamAccess.item);
            pManager[4].Optional = true;
            pManager.AddIntegerParameter("Min Items", "Min", "Minimum number of items of the array.", GH_ParamAccess.item);
            pManager[5].Optional = true;
            pManager.AddIntegerParameter("Max Items", "Max", "Maximum number of items of the array.", GH_ParamAccess.item);
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Plain strings are output here, not a GPT input object; the GPTInputArray is reached
            // only through the Input property.
            pManager.Register_StringParam("Array", "Array", "Directly the Array data structure because the GPTInputArray does not need to be processed in any case.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // Stays empty when no test values arrive, so the output list is then empty.
            List<string> inputListString = new List<string>();

            if (!this.Debug)
            {
                // Special case values are feed form parameter to component before solveInscene.
                inputListString = ConvertJsonArrayToStringArray(this.Value).ToList();
                // In this mode Input, InputName and Function are left as the last definition solve
                // set them.
                DA.SetDataList(0, inputListString);
                this.Debug = true;
                this.Value = "";

            }
            else
            {
                string inputName = "";
                string description = "";
                string function = "";

                // The GetData result is ignored; whatever name is read, the default included, goes
                // to the name check.
                DA.GetData(1, ref inputName);

                if (!ParameterValidator.IsParameterNameValid(inputName))
                {
                    this.Debug = true;
                    this.Value = null;
                    this.Input = null;
                    this.InputName = "";
                    this.Function = "";
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide a valid name."); // No blanks, no nummeric.

                }
                else
                {
                    // InputName is kept only after the name passes; later failures reset it to
                    // empty.
                    this.InputName = inputName; // IMPORTANT

                    DA.GetData(2, ref description);
                    // The function name is read only after the parameter name passes, so a bad
                    // name also clears Function.
                    DA.GetData(0, ref function);
                    this.Function = function;

                    try
                    {
                        // Initial empty array
                        GPTInputArray inputGH = new GPTInputArray(inputName, description, null);

                        // Add GPT input as value of the parameter.
                        List<GH_GPTInput> valueList = new List<GH_GPTInput>(); // We need to receive and test it first as GH_GPTInput
                        // A missing or empty list leaves inputGH.Value as the constructor set it
                        // and the output strings empty.
                        if (DA.GetDataList(3, valueList) && valueList.Count > 0)
                        {
                            // Only first element of the list is used for the array type. Rest is ignored.
                            List<GPTInput> valueListUnwrapped = valueList.Select(x => x.Value).ToList();
                            inputGH.Value = valueListUnwrapped[0];
                            // Each wrapped GPTInput's own Value is turned into text, so three
                            // connected items give three output strings.
                            inputListString = valueListUnwrapped.Select(x => x.Value.ToString()).ToList();
                        }

                        bool required = false;
                        if (DA.GetData(4, ref required))
                        {
                            inputGH.Required = required;
                        }

                        // Locals default to 0, so a limit that is not connected counts as no limit
                        // in the check below.
                        int minItems = 0;
                        int maxItems = 0;
                        if (DA.GetData(5, ref minItems))
                        {
                            inputGH.MinItems = minItems;
                        }
                        if (DA.GetData(6, ref maxItems))
                        {
                            inputGH.MaxItems = maxItems;
                        }

                        // The first test reads MinItems back from the object; the second uses the
                        // locals, where max 0 means unbounded. Example: min 3 and max 2 fails (2 >
                        // 0 and 2 < 3); min 3 and max 0 passes; min -1 fails.
                        if ((inputGH.MinItems < 0) || (maxItems > 0 && maxItems < minItems))
                        {
                            this.Debug = true;
                            this.Value = null;
                            this.Input = null;
                            this.InputName = "";
                            this.Function = "";
                            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Check values of min and max items.");
                            return;
                        }

                        // Set input GPTInputArray as GPT input object
                        Input = inputGH;
                    }
                    catch (Exception ex)
                    {
                        // Any exception raised while building or configuring the array lands here
                        // and is shown as a warning with no output.
                        this.Debug = true;
                        this.Value = null;
                        this.Input = null;
                        this.InputName = "";
                        this.Function = "";
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
                        return;
                    }

                    // Make it ready for later use
                    this.Debug = true;
                    // Output is set only on success; every failure path returns before setting any
                    // data.
                    this.Value = null;
                    DA.SetDataList(0, inputListString);
                }

            }

        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.icon_gpt_array; }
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
            get { return new Guid("212f0824-e493-494b-8f5e-8d0083f18aab"); }
        }

        // Utilities
        public static string[] ConvertJsonArrayToStringArray(string jsonArrayString)
        {
            // Flattens one level. For example, ["a,b", 3, [1,2]] yields "a,b", "3" and "[1,2]".
            try
            {
                List<string> stringArrayColumn = new List<string>();
                // Each element of the JSON array is one item: a string gives its text, so commas
                // inside it stay, and any other element, a nested array too, its JSON text.
                using (JsonDocument document = JsonDocument.Parse(jsonArrayString))
                {
                    foreach (JsonElement element in document.RootElement.EnumerateArray())
                    {
                        stringArrayColumn.Add(element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText());
                    }
                }

                return stringArrayColumn.ToArray();

            }
            catch (Exception ex)
            {
                // The error goes only to the console; the component raises no warning and outputs
                // an empty list.
                Console.WriteLine("An error occurred: " + ex.Message);
                // A null input or text that is not a JSON array ends up here as an empty array.
                return new string[0]; // Return an empty array in case of error
            }
        }

    }
}
