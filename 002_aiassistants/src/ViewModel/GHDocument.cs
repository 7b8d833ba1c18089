/*
 * Holds the loaded Grasshopper definition's state in static properties shared across the
 * application, and each setter raises the static StaticPropertyChanged event so bindings to those
 * properties refresh. ReadGrasshopperScript walks the document's objects and collects several
 * things: the single AI instruction, the declared function names and descriptions, and the input
 * components grouped by function. It then hands these to GenerateGHFunctions. That method
 * validates the groups and builds one Function schema per name, using GetProperty and GetJsonType
 * to describe each input as a JSON-schema property. Most validation failures show a Rhino message
 * box and return null, but a function with no inputs is only skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using AI.OpenAI;
using ai_assistants.GPTInputs;
using Grasshopper.Kernel;
using System.Reflection;
using Rhino.Commands;


namespace ai_assistants.ViewModel
{
    /// <summary>
    /// Implements INotifyPropertyChanged for instances, but the document state lives in static
    /// members and is reported through the separate static event below.
    /// </summary>
    public class GHDocument : INotifyPropertyChanged
    {
        // static event and method for notifying property changes in static properties
        private static string _fileName;
        private static DateTime _lastModified;
        private static string _filePath;
        private static List<Function> _gptFunctions;
        private static GH_PreviewMode _previewMode;
        private static string _aiInstruction;
        private static bool _dynamicInstruction;

        /// <summary>
        /// Also assigned by the FilePath setter, which derives it from the path.
        /// </summary>
        public static string FileName 
        {
            get => _fileName;
            set
            {
                _fileName = value;
                NotifyStaticPropertyChanged(nameof(FileName));
            }
        }

        public static string FilePath 
        { 
            get => _filePath;
            set
            {
                // The guard skips all work, including notifications, when the same path is
                // assigned again.
                if (_filePath != value)
                {
                    _filePath = value;
                    // Assigning through the FileName property rather than the field also raises
                    // FileName's notification from its own setter; a path ending in
                    // folder\tower.gh gives tower.gh, and a null path gives a null name.
                    FileName = Path.GetFileName(_filePath);
                    NotifyStaticPropertyChanged(nameof(FilePath));
                    NotifyStaticPropertyChanged(nameof(FileName));
                }
            }
        }

        public static DateTime LastModified 
        {
            get => _lastModified;
            set
            {
                _lastModified = value;
                NotifyStaticPropertyChanged(nameof(LastModified));
            }
        }

        public static List<Function> GPTFunctions
        {
            get => _gptFunctions;
            set
            {
                _gptFunctions = value;
                NotifyStaticPropertyChanged(nameof(GPTFunctions));
            }
        }

        public static GH_PreviewMode PreviewMode
        { 
            get => _previewMode;
            set 
            {
                _previewMode = value;
                NotifyStaticPropertyChanged(nameof(PreviewMode));
            }
        }

        /// <summary>
        /// ReadGrasshopperScript clears and reassigns this while scanning, and it treats a
        /// non-empty value as the sign that an instruction component was already found.
        /// </summary>
        public static string AIInstruction 
        { 
            get => _aiInstruction;
            set
            {
                _aiInstruction = value;
                NotifyStaticPropertyChanged(nameof(AIInstruction));
            }
        }

        /// <summary>
        /// Set to false for the obsolete instruction component and copied from the
        /// define-instruction component otherwise.
        /// </summary>
        public static bool DynamicInstruction
        {
            get => _dynamicInstruction;
            set
            {
                _dynamicInstruction = value;
                NotifyStaticPropertyChanged(nameof(DynamicInstruction));
            }
        }

        /// <summary>
        /// WPF binds to static properties by looking for a static event with this name and
        /// signature; it is raised with a null sender because no instance is involved.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        private static void NotifyStaticPropertyChanged(string propertyName)
        {
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Instance-level notification, independent of the static event; raising it does not
        /// refresh bindings to the static properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // End of NotifyPropertyChanged
        public static List<Function> ReadGrasshopperScript(GH_Document gh_document)
        {
            // Makes two passes over the document's objects. The first handles only obsolete
            // instruction components, each of which declares a function and carries the
            // instruction. The second handles the current instruction, function, input and result
            // components in document order. Every rejection shows a dialog and returns null, and
            // any exception is reported the same way by the catch.
            try
            {
                List<string> FunctionNames = new List<string>();

                string FunctionName = "";
                string Description = "";

                // Keyed by function name with the description as value; FunctionNames keeps the
                // same names in discovery order, and its first entry is the default function for
                // inputs and results that name none.
                Dictionary<string, List<GPTInput>> FunctionNamesToParameters = new Dictionary<string, List<GPTInput>>();
                Dictionary<string, string> DescriptionsToFunctionNames = new Dictionary<string, string>();
                // Function names already claimed by a result component.
                List<string> result_seen_functionnames = new List<string>();

                // Cleared first so the non-empty checks below only detect a second instruction
                // within this scan. Because this and DynamicInstruction are static and written
                // during the loops, an early return leaves them at whatever was assigned so far.
                AIInstruction = "";

                for (int i = 0; i < gh_document.ObjectCount; i++)
                {
                    var component = gh_document.Objects[i] as Deprecated.Component_Instruction_OBSOLETE;

                    if (component != null)
                    {
                        string instructionText = component.InstructionText; // Get the custom instruction text from the first component
                        FunctionName = component.FunctionName;
                        Description = component.FunctionDescription;

                        if (DescriptionsToFunctionNames.ContainsKey(FunctionName))
                        {
                            Rhino.UI.Dialogs.ShowMessage("Check that function names are unique for each function in the Grasshopper script.", GPTRhinocerosPlugIn.PluginTitle);
                            return null;
                        }

                        if (FunctionNames.Contains(FunctionName))
                        {
                            Rhino.UI.Dialogs.ShowMessage("Check that function names are unique for each function in the Grasshopper script.", GPTRhinocerosPlugIn.PluginTitle);
                            return null;
                        }

                        // A second obsolete component is rejected here even when its function name
                        // is distinct, since each one also carries an instruction.
                        if (!string.IsNullOrEmpty(AIInstruction)) // It was already assigned
                        {
                            Rhino.UI.Dialogs.ShowMessage("There can only be one AI Instruction component in the Grasshopper script.", GPTRhinocerosPlugIn.PluginTitle);
                            return null;
                        }

                        AIInstruction = instructionText;
                        DynamicInstruction = false;

                        DescriptionsToFunctionNames[FunctionName] = Description;
                        FunctionNames.Add(FunctionName);
                    }
                }

                // Single pass, so inputs and results are resolved against the function names
                // registered up to their position in the object list.
                for (int i = 0; i < gh_document.ObjectCount; i++)
                {
                    var component = gh_document.Objects[i] as GUI.Component_DefineInstruction;

                    if (component != null)
                    {
                        string instructionText = component.InstructionText; // Get the custom instruction text from the first component
                        bool dynamic_instruction = component.DynamicInstruction;

                        // Rejects a define-instruction component when an obsolete one or an
                        // earlier define-instruction component already supplied the text; an empty
                        // instructionText leaves AIInstruction empty, so a later component would
                        // not be rejected.
                        if (!string.IsNullOrEmpty(AIInstruction)) // It was already assigned
                        {
                            Rhino.UI.Dialogs.ShowMessage("There can only be one AI Instruction component in the Grasshopper script.", GPTRhinocerosPlugIn.PluginTitle);
                            return null;
                        }

                        AIInstruction = instructionText;
                        DynamicInstruction = dynamic_instruction;
                    }
                    // Not in an else branch, so the same object is also tested against each
                    // component type below.
                    var function_component = gh_document.Objects[i] as GUI.Component_DefineFunction;

                    if (function_component != null)
                    {
                        FunctionName = function_component.FunctionName;
                        Description = function_component.FunctionDescription;

                        // Uniqueness is checked against the descriptions of every function
                        // registered so far, including obsolete ones; a null description skips the
                        // check.
                        if (Description != null)
                        {
                            if (DescriptionsToFunctionNames.ContainsValue(Description))
                            {
                                Rhino.UI.Dialogs.ShowMessage("Check that function function_descriptions are unique for each function in the Grasshopper script.", GPTRhinocerosPlugIn.PluginTitle);
                                return null;
                            }

                        }

                        // A null name skips the duplicate-name check.
                        if (FunctionName != null)
                        {
                            if (FunctionNames.Contains(FunctionName))
                            {
                                Rhino.UI.Dialogs.ShowMessage("Check that function names are unique for each function in the Grasshopper script.", GPTRhinocerosPlugIn.PluginTitle);
                                return null;
                            }
                        }

                        DescriptionsToFunctionNames[FunctionName] = Description;
                        FunctionNames.Add(FunctionName);

                    }

                    var gpt_input = gh_document.Objects[i] as UIWidgets.InputComponent;
                    if (gpt_input != null)
                    {
                        var input = gpt_input.Input;
                        // An input with no function name is attached to the first registered
                        // function; for example, with functions A then B registered, an unnamed
                        // input goes to A. If no function has been registered by this point in the
                        // scan, indexing the empty list throws and the catch reports the error.
                        string key_function = gpt_input.Function == null ? FunctionNames[0] : gpt_input.Function;
                        if (!FunctionNamesToParameters.ContainsKey(key_function)) 
                        {
                            FunctionNamesToParameters[key_function] = new List<GPTInputs.GPTInput> { input };
                        }
                        else 
                        {
                            FunctionNamesToParameters[key_function].Add(input);
                        }
                    }

                    var result_input = gh_document.Objects[i] as UIWidgets.ResultComponent;
                    if (result_input != null)
                    {
                        // Each function may have at most one result component. Unnamed results
                        // count against the first function, so two unnamed results, or an unnamed
                        // one plus one naming that first function, are rejected.
                        string key_function = result_input.Function == null ? FunctionNames[0] : result_input.Function;
                        if (result_seen_functionnames.Contains(key_function))
                        {
                            Rhino.UI.Dialogs.ShowMessage("Check that function names are unique for each result component in the Grasshopper script.", GPTRhinocerosPlugIn.PluginTitle);
                            return null;
                        }

                        result_seen_functionnames.Add(key_function);
                    }
                }

                // Input groups filed under a name that no function declared are not built there,
                // since only names in FunctionNames are turned into functions.
                return GenerateGHFunctions(FunctionNames, DescriptionsToFunctionNames, FunctionNamesToParameters);

            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Error reading Grasshopper script: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
                return null;
            }
        }

        /// <summary>
        /// Creates a one-element list for the input's function only when that function has no entry
        /// yet; an existing entry is left unchanged, so later inputs are not appended.
        /// </summary>
        private void update_gpts_dict(UIWidgets.InputComponent gpt_input, ref Dictionary<string, List<GPTInput>> dict)
        {
            string function_name = gpt_input.Function;
            if (!dict.ContainsKey(function_name))
            {
                dict[function_name] = new List<GPTInput> { gpt_input.Input };
            }
        }

        // Method to map types to JSON strings
        private static string GetJsonType(Type type)
        {
            // Maps the CLR value type to a JSON Schema type name: int and double both become
            // number, the GPTInput type itself becomes array, and any other type falls back to
            // string.
            if (type == typeof(string)) return "string";
            if (type == typeof(int) || type == typeof(double)) return "number";
            if (type == typeof(bool)) return "boolean";
            if (type == typeof(GPTInputs.GPTInput)) return "array";
            return "string";
        }


        public static List<Function> GenerateGHFunctions(List<string> functionNames, Dictionary<string, string> descriptions, Dictionary<string, List<GPTInput>> parameters)
        {
            // This local list shadows the static GPTFunctions property; the method returns it and
            // never assigns the static property.
            List<Function> GPTFunctions = new List<Function>();

            // Nothing can be built without at least one function name and one input group; a
            // script with function components but no input components stops here.
            if (functionNames == null || functionNames.Count == 0 || parameters == null || parameters.Count == 0)
            {
                Rhino.UI.Dialogs.ShowMessage("GPT elements not available in the Grasshopper script", GPTRhinocerosPlugIn.PluginTitle);
                return null;
            }

            foreach (var name in functionNames)
            {
                // A function lacking a description entry or any input is skipped with a message
                // while the others are still built; names A and B with inputs only under A yield a
                // list holding A alone. Names coming from ReadGrasshopperScript always have a
                // description entry, though its value may be null.
                if (!descriptions.ContainsKey(name) || !parameters.ContainsKey(name))
                {
                    Rhino.UI.Dialogs.ShowMessage("Missing description or parameters for function: " + name, GPTRhinocerosPlugIn.PluginTitle);
                    continue;
                }

                HashSet<string> seenNames = new HashSet<string>(); // Reset for each function
                List<GPTInput> functionParams = parameters[name];

                // The duplicate check runs before building so properties.Add below cannot hit a
                // repeated key; a duplicate aborts the whole result, not only this function.
                foreach (var param in functionParams)
                {
                    if (!seenNames.Add(param.Name))
                    {
                        Rhino.UI.Dialogs.ShowMessage("Duplicate parameter name found: " + param.Name + " in function: " + name, GPTRhinocerosPlugIn.PluginTitle);
                        return null;
                    }
                }

                Dictionary<string, Property> properties = new Dictionary<string, Property>();
                // Names of inputs flagged Required, in input order, become the schema's required
                // list.
                List<string> required = new List<string>();

                foreach (var param in functionParams)
                {
                    Property property = GetProperty(param);

                    if (param.Required)
                    {
                        required.Add(param.Name);
                    }

                        properties.Add(param.Name, property);
                }



                // Each function's parameters form a JSON-schema object whose properties are keyed
                // by input name.
                var function = new Function
                {
                    Name = name,
                    Description = descriptions[name],
                    Parameters = new Parameter
                    {
                        Type = "object",
                        Properties = properties,
                        Required = required
                    }
                };

                GPTFunctions.Add(function);
            }

            // Reached when every function was skipped at the missing description or parameters
            // check.
            if (GPTFunctions.Count == 0)
            {
                Rhino.UI.Dialogs.ShowMessage("No valid functions were generated due to input errors.", GPTRhinocerosPlugIn.PluginTitle);
                return null;
            }

            return GPTFunctions;

        }

        public static Property GetProperty(GPTInputs.GPTInput param)
        {

            // Builds the schema for one input: type and description always, then extra keywords
            // chosen by the input's concrete class.
            Property property = new Property();
            property.Type = GetJsonType(param.GetValueType());
            property.Description = param.Description;

            var enum_wrapper = param as GPTInputs.GPTInputString;
            // Enum is emitted only for a string input with at least one allowed value, so an empty
            // list adds no enum constraint.
            if (enum_wrapper != null && enum_wrapper.Enum != null && enum_wrapper.Enum.Count > 0)
            {
                property.Enum = enum_wrapper.Enum;
            }

            var number_wrapper = param as GPTInputs.GPTInputNumber;
            if (number_wrapper != null)
            {
                // Range is emitted unless both bounds are zero: min 0 and max 10 gives minimum 0
                // and maximum 10, while 0 and 0 is treated as no range.
                if (number_wrapper.MinValue != 0 || number_wrapper.MaxValue != 0)
                {
                    Dictionary<string, double> range = new Dictionary<string, double>
                    {
                        { "minimum", number_wrapper.MinValue },
                        { "maximum", number_wrapper.MaxValue }
                    };
                    property.Range = range;
                }
            }

            var array_wrapper = param as GPTInputs.GPTInputArray;
            if (array_wrapper != null)
            {
                // Recurses on the array's element input, so nested arrays produce nested items
                // schemas; the element count bounds are copied as set.
                property.Items = GetProperty(array_wrapper.Value);
                property.MaxItems = array_wrapper.MaxItems;
                property.MinItems = array_wrapper.MinItems;
            }

            return property;
        }


    }
}
