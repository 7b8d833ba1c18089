using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ai_assistants_gh.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper.Kernel.Parameters;
using ai_assistants.UIWidgets;

namespace ai_assistants.GUI
{
    /// <summary>
    /// Component for capturing and processing the results of a Grasshopper script for use with AI assistants.
    /// </summary>
    public class Component_Result : ResultComponent
    {
        /// <summary>
        /// True until the first solve. That pass only reads the function name, so Function is known
        /// before results or recorded data are handled.
        /// </summary>
        private bool _ignore_first_run;
        public override string GPTResult { get; set; }
        public override string Function { get; set; }
        public override string FunctionBeingCalled { get; set; }
        /// <summary>
        /// Set from outside to request a reset. The next solve clears the recorded data and does
        /// nothing else.
        /// </summary>
        public override bool ResetRecordedData { get; set; }
        /// <summary>
        /// Recorded data builds up across solves and is only emptied by a reset or a name/value
        /// count mismatch.
        /// </summary>
        private GH_Structure<IGH_Goo> _recordedData = new GH_Structure<IGH_Goo>();
        
        /// <summary>
        /// Initializes a new instance of the Component_Result class.
        /// </summary>
        public Component_Result() :
                      base("Function Result", "Result",
                          "Capture the function result to be sent back to the AI assistant.",
                          "ai assistants", "3.Result")
        {
            // The first solve after construction only captures the function name.
            _ignore_first_run = true;
            this.ResetRecordedData = false;
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Function", "Function", "Name of the function this result parameter belongs to.", GH_ParamAccess.item);
            pManager.AddTextParameter("Result Name", "RName", "Short name for the result of the Grasshopper script connected to the AI assistant.", GH_ParamAccess.list);
            pManager.AddTextParameter("Result Value", "RValue", "Result value of the Grasshopper script connected to the AI assistant.", GH_ParamAccess.list);
            pManager[2].Optional = true;
            pManager.AddGenericParameter("To Record", "Rec Data", "Data to be recorded so it is stored for next function calls.", GH_ParamAccess.tree);
            pManager[3].Optional = true;
            pManager.AddTextParameter("Record Context", "Rec Context", "Context to be added to the AI instruction when this function is called.", GH_ParamAccess.item);
            pManager[4].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Recorded Data", "Data", "Recorded data from previous function calls.", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Recorded Context", "Context", "Recorded context to be passed to a dynamic instruction.", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string function = "";

            // The first pass reads just the function name and sets no outputs.
            if (_ignore_first_run)
            {
                _ignore_first_run = false;
                DA.GetData(0, ref function);
                Function = function;
            }
            else
            {
                // A reset solve only clears the store and drops the flag. It produces no outputs,
                // and the recorded data is read again on the next solve.
                if(ResetRecordedData)
                {
                    _recordedData.Clear();
                    ResetRecordedData = false;
                }
                else
                {   
                    List<string> resultNames = new List<string>();
                    List<string> resultValues = new List<string>();
                    // Cleared at the start of every normal solve, so a missing Result Value input
                    // leaves an empty result rather than the previous one.
                    GPTResult = "";

                    DA.GetDataList(1, resultNames);
                    // Result Value is optional. Without it no JSON is built, and GPTResult stays
                    // empty.
                    if (DA.GetDataList(2, resultValues))
                    {
                        // Names and values pair up by index, so lists of different sizes cannot be
                        // paired. The result and all recorded data are discarded.
                        if (resultNames.Count != resultValues.Count)
                        {
                            GPTResult = "";
                            _recordedData.Clear();
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                              "The input lists must have the same number of elements.");
                            return;
                        }
                        else
                        {
                            // Numbers with a fractional part are shortened to two decimals before
                            // being sent, e.g. "3.14159" becomes "3.14".
                            resultValues = resultValues.Select(x => ProcessNummericInput(x)).ToList();
                            GPTResult = ConvertListsToDictionaryAndJson(resultNames, resultValues);
                        }
                    }

                    DA.GetData(0, ref function);
                    Function = function;

                    GH_Structure<IGH_Goo> tempTree = new GH_Structure<IGH_Goo>();

                    if (DA.GetDataTree(3, out tempTree))
                    {
                        // Data is recorded only while the function being called is the one this
                        // component belongs to. Other function calls leave the store unchanged.
                        if (FunctionBeingCalled == Function)
                        {
                            foreach (GH_Path path in tempTree.Paths)
                            {
                                // Incoming branches are appended onto matching paths, so each
                                // matching call adds to what earlier calls recorded rather than
                                // replacing it.
                                _recordedData.EnsurePath(path);
                                var branchData = tempTree.get_Branch(path).OfType<IGH_Goo>().ToList();
                                _recordedData.AppendRange(branchData, path);
                            }
                        }                      
                    }
                    // The accumulated data is output on every normal solve, even when nothing new
                    // was recorded.
                    DA.SetDataTree(0, _recordedData);

                    var additionalContext = "";
                    if (DA.GetData(4, ref additionalContext))
                    {
                        // Context is only passed on for the function being called. Otherwise the
                        // Context output is left unset.
                        if (FunctionBeingCalled == Function)
                        {
                            DA.SetData(1, additionalContext);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.icon_gpt_result;

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("39b438ee-b585-43df-a46d-047623d4319b");

        #region Helpers

        /// <summary>
        /// Rounds numbers with a fractional part to the given number of decimals.
        /// </summary>
        /// <param name="input">Original input</param>
        /// <param name="decimalPlaces">Decimals to be kept</param>
        /// <returns></returns>
        public static string ProcessNummericInput(string input, int decimalPlaces = 2)
        {
            // Try to parse the input as a decimal number
            if (decimal.TryParse(input, out decimal number))
            {
                // Check if the input doesn't contain a decimal part
                if (number == Math.Floor(number))
                {
                    // Return the input without any changes
                    return input;
                }
                else
                {
                    // Format the number with the specified number of decimal places
                    return Math.Round(number, decimalPlaces).ToString($"F{decimalPlaces}");
                }
            }
            else
            {
                // Return the input if it's not a number
                return input;
            }
        }

        /// <summary>
        /// Builds a flat JSON object in which every value is written as a JSON string, numbers
        /// included. For example {"area":"12.50"}.
        /// </summary>
        private static string SerializeDictionaryToJson(Dictionary<string, string> dictionary)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");

            bool first = true;
            foreach (var kvp in dictionary)
            {
                if (!first)
                {
                    sb.Append(",");
                }
                first = false;

                sb.Append("\"");
                sb.Append(EscapeString(kvp.Key));
                sb.Append("\":\"");
                sb.Append(EscapeString(kvp.Value));
                sb.Append("\"");

            }

            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// The backslash must be escaped first. Otherwise the backslashes added by the later
        /// replacements would be doubled again.
        /// </summary>
        private static string EscapeString(string input)
        {
            return input.Replace("\\", "\\\\").Replace("\"", "\\\"")
                        .Replace("\b", "\\b")
                        .Replace("\f", "\\f")
                        .Replace("\n", "\\n")
                        .Replace("\r", "\\r")
                        .Replace("\t", "\\t");
        }

        /// <summary>
        /// Keys must be unique. A repeated name makes Dictionary.Add throw an ArgumentException.
        /// </summary>
        public static string ConvertListsToDictionaryAndJson(List<string> keys, List<string> values)
        {   
            // Ensure both lists are of the same length
            if (keys.Count != values.Count)
            {
                // This repeats the caller's count check, so the method also holds when called on
                // its own.
                throw new ArgumentException("Lists must be of the same length.");
            }
            
            // Create a dictionary from the lists
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            for (int i = 0; i < keys.Count; i++)
            {
                dictionary.Add(keys[i], values[i]);
            }

            // Serialize the dictionary to a JSON string
            return SerializeDictionaryToJson(dictionary);
        }
        #endregion
    }
}
