/*
 * Collects named results from a Grasshopper script and turns them into a JSON object string kept
 * in GPTResult, in a hidden component with no outputs. SolveInstance clears GPTResult and reads
 * the name and value lists; when values are wired, both lists must match in length. Each value
 * passes through ProcessNummericInput, which rounds fractional numbers to two places.
 * ConvertListsToDictionaryAndJson then pairs names with values and serializes them with quotes and
 * control characters escaped. Every value ends up as a JSON string, numbers included.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Grasshopper.Kernel;
using ai_assistants.UIWidgets;
using ai_assistants_gh.Properties;


namespace ai_assistants_gh.Deprecated
{
    public class Component_Result_OBSOLETE : ResultComponent
    {
        public override string GPTResult { get; set; }
        public override string Function { get; set; }
        public override bool ResetRecordedData { get; set; }
        public override string FunctionBeingCalled { get; set; }

        public Component_Result_OBSOLETE()
          : base("Function Result", "Result", "Capture the function result to be sent back to the AI assistant.", "ai assistants", "3.Result")
        {
            
        }
        protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Result Name", "RName", "Short name for the result of the Grasshopper script connected to the AI assistant.", GH_ParamAccess.list);
            pManager.AddTextParameter("Result Value", "RValue", "Result value of the Grasshopper script connected to the AI assistant.", GH_ParamAccess.list);
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var ResultName = new List<string>();
            var ResultValue = new List<string>();
            // Cleared first so a failed or value-less solve leaves no earlier result behind; with
            // RValue unwired, GPTResult stays empty.
            GPTResult = "";
            DA.GetDataList(0, ResultName);
            if(DA.GetDataList(1, ResultValue))
            {
                // Checked here so a mismatch, such as names a and b with one value, becomes a
                // runtime error rather than the ArgumentException thrown by
                // ConvertListsToDictionaryAndJson.
                if(ResultName.Count != ResultValue.Count)
                {
                    GPTResult = "";
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The input lists must have the same number of elements.");
                    return;
                }
                ResultValue = ResultValue.Select(x => ProcessNummericInput(x)).ToList();
                // Duplicate names make Dictionary.Add throw ArgumentException, which propagates
                // out of SolveInstance.
                GPTResult = ConvertListsToDictionaryAndJson(ResultName, ResultValue);
            }
        }
        protected override System.Drawing.Bitmap Icon => Resources.icon_gpt_result;
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new Guid("63f80b7b-80d9-42bc-95a3-57c34aba531e");

        public static string ProcessNummericInput(string input, int decimalPlaces = 2)
        {

            // decimal.TryParse reads with the current culture, so the decimal separator follows
            // machine settings. Text that is not a number is returned unchanged.
            if (decimal.TryParse(input, out decimal result))
            {
                // Check if the number is an integer
                if (result == Math.Floor(result))
                {
                    // Whole numbers return the original text, so 5.0 stays "5.0" rather than
                    // becoming 5.
                    return input;
                }
                else
                {
                    // Round the number and format it with the specified number of decimal places
                    decimal roundedValue = Math.Round(result, decimalPlaces);
                    // Math.Round on decimal rounds halves to even. For example, 3.14159 gives
                    // "3.14", 2.5 gives "2.50" and 2.345 gives "2.34".
                    return roundedValue.ToString($"F{decimalPlaces}");
                }
            }
            else
            {
                // If it's not a number, simply return the original string.
                return input;
            }

        }

        private static string SerializeDictionaryToJson(Dictionary<string, string> dictionary)
        {
            // Construct the JSON string manually
            var json = new StringBuilder();
            json.Append("{");

            // The flag suppresses the comma before the first pair, so commas fall only between
            // pairs.
            bool first = true;
            foreach (var kvp in dictionary)
            {
                if (!first)
                {
                    json.Append(",");
                }

                // Keys and values are both wrapped in quotes, so a value of 3.14 serializes as a
                // string, as in {"area":"3.14","name":"box"}.
                json.Append("\"");
                json.Append(EscapeString(kvp.Key));
                json.Append("\":");
                json.Append("\"");
                json.Append(EscapeString(kvp.Value));
                json.Append("\"");

                first = false;
            }

            json.Append("}");
            return json.ToString();
        }

        /// <summary>
        /// Backslash is replaced first, so the backslashes added for the other characters are not
        /// doubled; a"b becomes a\"b. A null input throws NullReferenceException from Replace.
        /// </summary>
        private static string EscapeString(string input)
        {
            // Escape necessary characters in strings, such as quotes
            return input.Replace("\\", "\\\\")
                        .Replace("\"", "\\\"")
                        .Replace("\b", "\\b")
                        .Replace("\f", "\\f")
                        .Replace("\n", "\\n")
                        .Replace("\r", "\\r")
                        .Replace("\t", "\\t");
        }



        // Method to convert two lists to a dictionary and to a JSON string
        public static string ConvertListsToDictionaryAndJson(List<string> keys, List<string> values)
        {
            // Throws before building anything when the lengths differ.
            if (keys.Count != values.Count)
                throw new ArgumentException("Lists must be of the same length.");

            var dictionary = new Dictionary<string, string>();
            for (int i = 0; i < keys.Count; i++)
            {
                // Add is used rather than the indexer, so a repeated key, such as two results
                // named area, throws ArgumentException instead of overwriting.
                dictionary.Add(keys[i], values[i]);
            }

            return SerializeDictionaryToJson(dictionary);
        }
    }

}
