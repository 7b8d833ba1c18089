/*
 * Hidden Grasshopper component that reads result names and optional values, turns them into a flat
 * JSON object of string pairs and keeps it in GPTResult with the function name. It has no outputs.
 * Each solve first empties GPTResult, which stays empty when no values arrive or the two lists
 * differ in length. Non-integer numeric values are rounded to two decimals, and the JSON is built
 * by hand with escaping of quotes, backslashes and some control characters.
 */
using ai_assistants.UIWidgets;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ai_assistants_gh.Deprecated
{
    public class Component_Result_OBSOLETE_2 : ai_assistants.UIWidgets.ResultComponent
    {
        public override string GPTResult { get; set; }

        public override string Function { get; set; }

        public override bool ResetRecordedData { get; set; }

        public override string FunctionBeingCalled { get; set; }

        public Component_Result_OBSOLETE_2()
          : base("Function Result", "Result",
            "Capture the function result to be sent back to the AI assistant.",
            "ai assistants", "3.Result")
        {

        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Function", "Function", "Name of the function this result parameter belongs to.", GH_ParamAccess.item);
            pManager.AddTextParameter("Result Name", "RName", "Short name for the result of the Grasshopper script connected to the AI assistant.", GH_ParamAccess.list);
            pManager.AddTextParameter("Result Value", "RValue", "Result value of the Grasshopper script connected to the AI assistant.", GH_ParamAccess.list);
            pManager[2].Optional = true;
        }

        /// <summary>
        /// No output parameters: GPTResult and Function carry the result.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> keys = new List<string>();
            List<string> values = new List<string>();
            this.GPTResult = ""; // Reset JSON output.

            // Names are required. Values are optional.
            DA.GetDataList(1, keys);

            // GetDataList is false when nothing is connected; GPTResult then stays empty, but
            // Function is still saved below.
            if (DA.GetDataList(2, values))
            {
                // If values are provided, they must be same length as names.
                if (keys.Count != values.Count)
                {
                    this.GPTResult = "";
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The input lists must have the same number of elements.");
                    // Returning here also skips saving Function, so it keeps the value from an
                    // earlier solve.
                    return;
                }

                // Round values to two decimal points.
                values = values.Select(x => ProcessNummericInput(x)).ToList();

                // GPTParameter values is a JSON dictionary. Generate it here.
                this.GPTResult = ConvertListsToDictionaryAndJson(keys, values);
            }

            // Save function name.
            string function = "";
            DA.GetData(0, ref function);
            this.Function = function;

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ai_assistants_gh.Properties.Resources.icon_gpt_result;
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden keeps the component off the toolbar while saved definitions using its
                // GUID still load.
                return GH_Exposure.hidden;
            }
        }

        public override Guid ComponentGuid
        {
            // This GUID identifies the component type in saved definitions, so it must stay fixed.
            get { return new Guid("6a961468-bd60-420c-ab9d-548991c4ce7f"); }
        }

        public static string ProcessNummericInput(string input, int decimalPlaces = 2)
        {
            // Parsing and the F format both follow the current culture. With a '.' separator,
            // "3.14159" gives "3.14", "2.0" equals its floor and comes back untouched, and
            // non-numeric text is returned as is. Math.Round on decimal rounds halves to even, so
            // 2.345 gives "2.34".
            if (decimal.TryParse(input, out decimal decimalValue))
            {
                // The value is now a decimal type.
                if (decimalValue != Math.Floor(decimalValue))
                {
                    // Returns input rounded to the specified dedimal points. Necessary to avoid infinite decimals.
                    return Math.Round(decimalValue, decimalPlaces).ToString(string.Format("F{0}", decimalPlaces));
                }
                else
                {
                    return input;
                }
            }
            else
            {
                return input;
            }
        }

        static string SerializeDictionaryToJson(Dictionary<string, string> dictionary)
        {
            // Builds {"k1":"v1","k2":"v2"} with every value quoted as a string, numbers included;
            // the first flag puts commas only between pairs.
            var jsonBuilder = new StringBuilder();
            jsonBuilder.Append("{");

            bool first = true;
            foreach (var kvp in dictionary)
            {
                if (!first)
                {
                    jsonBuilder.Append(",");
                }
                first = false;

                jsonBuilder.Append("\"");
                jsonBuilder.Append(EscapeString(kvp.Key));
                jsonBuilder.Append("\":\"");
                jsonBuilder.Append(EscapeString(kvp.Value));
                jsonBuilder.Append("\"");
            }

            jsonBuilder.Append("}");
            return jsonBuilder.ToString();
        }

        static string EscapeString(string input)
        {
            // Backslashes are replaced first, so the backslashes added for quotes and control
            // characters are not doubled again.
            return input
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\b", "\\b")
                .Replace("\f", "\\f")
                .Replace("\n", "\\n")
                .Replace("\r", "\\r")
                .Replace("\t", "\\t");
        }

        public static string ConvertListsToDictionaryAndJson(List<string> keys, List<string> values)
        {
            // Throws instead of warning; SolveInstance checks the lengths first, so this does not
            // fire from there.
            if (keys.Count != values.Count)
                throw new ArgumentException("Lists must be of the same length.");

            var dictionary = new Dictionary<string, string>();
            for (int i = 0; i < keys.Count; i++)
            {
                // A repeated name such as a, a makes Dictionary.Add throw ArgumentException, which
                // SolveInstance does not catch.
                dictionary.Add(keys[i], values[i]);
            }

            return SerializeDictionaryToJson(dictionary);
        }
    }
}
