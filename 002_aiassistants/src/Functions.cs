/*
 * Runs an attached Grasshopper definition as a tool the model can call, using shared state in
 * ViewModel.GHDocument. ExecuteGrasshopperScript first checks that a definition is attached and
 * unchanged on disk, then splits the arguments into separate JSON objects. For each object it
 * opens the definition and writes matching values into input components. It also tags result and
 * anchor components with the function name, runs the solver and appends the chosen result
 * component's text. ResetGrasshopperScript opens the same definition, flags result components to
 * reset their recorded data, clears anchors and solves again. Both methods report problems as
 * returned text instead of throwing.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Plugin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino.DocObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace ai_assistants
{
    public static class Functions
    {

        
        public static string ExecuteGrasshopperScript(string functionName, string arguments, out string instruction)
        {

            instruction = "";
            var returnValue = "";
            try
            {
                // Without an attached definition no function can run, so an error text is returned
                // to the model.
                if (string.IsNullOrEmpty(ViewModel.GHDocument.FilePath))
                {
                    return "{'error': 'no Grasshopper script connected to the AI assistant'}";
                }
                // Any save of the file after attachment changes its write time, and the call is
                // refused until the file is attached again.
                if (ViewModel.GHDocument.LastModified != File.GetLastWriteTime(ViewModel.GHDocument.FilePath))
                {
                    return "{'error': 'Grasshopper script modified after attachment to AI assistant. Please release file and connect again.'}";
                }

                // The model may send several argument objects back to back. Counting braces splits
                // them, so "{"a":1}{"a":2}" becomes two items, each run separately. Braces inside a
                // string value are not counted, and whitespace between the objects is left out.
                List<string> jsonObjects = new List<string>();
                int braceCount = 0;
                bool inString = false;
                bool escaped = false;
                StringBuilder jsonObject = new StringBuilder();
                foreach (var c in arguments)
                {
                    if (inString)
                    {
                        if (escaped) escaped = false;
                        else if (c == '\\') escaped = true;
                        else if (c == '"') inString = false;
                    }
                    else if (c == '"') inString = true;
                    else if (c == '{') braceCount++;
                    else if (c == '}') braceCount--;
                    // Whitespace before an object starts is skipped, so separators such as
                    // newlines never become items.
                    if (braceCount == 0 && jsonObject.Length == 0 && char.IsWhiteSpace(c)) continue;

                    jsonObject.Append(c);

                    // Reaching zero depth closes an object; for "{"r":{"x":1}}" the count goes 1,
                    // 2, 1, 0 and the item is emitted only at the last brace.
                    if (braceCount == 0 && jsonObject.Length > 0)
                    {
                        jsonObjects.Add(jsonObject.ToString());
                        jsonObject.Clear();
                    }
                }


                StringBuilder concatenatedResult = new StringBuilder();
                foreach (var item in jsonObjects)
                {

                    // Values come back as JsonElement, whose ToString gives the raw number or the
                    // unquoted string, so {"radius": 5} sets an input to "5".
                    var argumentValues = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, Object>>(item);

                    // The definition is reopened for every argument object, so each run starts
                    // from the saved file.
                    var gh = Rhino.RhinoApp.GetPlugInObject("Grasshopper") as GH_RhinoScriptInterface;
                    GH_Document doc = null;
                    if (gh != null)
                    {

                        // Open definition
                        gh.OpenDocument(ViewModel.GHDocument.FilePath);
                        doc = Instances.ActiveCanvas.Document;


                    }

                    UIWidgets.ResultComponent resultComponent = null;
                    ai_assistants.GUI.Component_DefineInstruction defineInstructionComponent = null;
                    for (int i = 0; i < doc.ObjectCount; i++)
                    {

                        if (doc.Objects[i] is ai_assistants.UIWidgets.InputComponent inputComponent)
                        {
                            if (argumentValues.TryGetValue(inputComponent.InputName, out object inputValue))
                            {
                                // An input component with no Function set accepts values for every
                                // function; a name missing from the arguments leaves that input
                                // unchanged.
                                if ((inputComponent.Function == functionName) || (inputComponent.Function == null))
                                {
                                    inputComponent.Debug = false;
                                    inputComponent.Value = inputValue.ToString();
                                }
                            }
                        }

                        if (doc.Objects[i] is ai_assistants.UIWidgets.ResultComponent result)
                        {
                            // Every result component learns the current function name, but only
                            // the last matching one in object order is read.
                            result.FunctionBeingCalled = functionName;
                            if ((result.Function == functionName) || (result.Function == null))
                            {
                                resultComponent = result;
                            }
                        }

                        if (doc.Objects[i] is ai_assistants.GUI.Component_DefineInstruction instructionComponent)
                        {
                            // If several instruction components exist, the last one in object
                            // order is used.
                            defineInstructionComponent = instructionComponent;
                        }

                        if (doc.Objects[i] is ai_assistants.UIWidgets.AnchorComponent anchor)
                        {
                            anchor.FunctionBeingCalled = functionName;
                        }

                    }

                    doc.PreviewMode = ViewModel.GHDocument.PreviewMode;

                    Grasshopper.Instances.DocumentEditor.WindowState = System.Windows.Forms.FormWindowState.Minimized;

                    gh.EnableSolver();
                    // Passing true expires all objects, so the whole definition recomputes with
                    // the new input values.
                    gh.RunSolver(true);

                    // The instruction is overwritten for each argument object, so only the last
                    // run's text is returned, and it is null when no instruction component exists.
                    if (ViewModel.GHDocument.DynamicInstruction)
                    {
                        instruction = defineInstructionComponent?.InstructionText;
                    }

                    if (resultComponent != null)
                    {
                        string result = resultComponent.GPTResult;
                        // Results are appended with no separator; runs returning "A" and "B" yield
                        // "AB".
                        concatenatedResult.Append(result);
                    }

                }
            
                returnValue = concatenatedResult.ToString();

                    
            }
            catch (Exception ex)
            {
                // Any failure, including one from a Grasshopper call, is folded into the returned
                // text with a hint about the Rhino file.
                returnValue = "Did you open the referenced Rhino file? Error executing Grasshopper script: " + ex.Message;
                
            }



            return returnValue;

        }

        /// <summary>
        /// Clears what result and anchor components have accumulated across earlier calls; an empty
        /// string means success.
        /// </summary>
        public static string ResetGrasshopperScript()
        {
            try
            {
                if (string.IsNullOrEmpty(ViewModel.GHDocument.FilePath))
                {
                    return "{'error': 'no Grasshopper script connected to the AI assistant'}";
                }

                var gh = Rhino.RhinoApp.GetPlugInObject("Grasshopper") as GH_RhinoScriptInterface;
                GH_Document doc = null;
                if (gh != null)
                {

                    // Open definition
                    gh.OpenDocument(ViewModel.GHDocument.FilePath);
                    doc = Instances.ActiveCanvas.Document;


                }

                for (int i = 0; i < doc.ObjectCount; i++)
                {

                    if (doc.Objects[i] is ai_assistants.UIWidgets.ResultComponent result)
                    {
                        // The flag only marks the component; the reset takes effect when the
                        // solver runs below.
                        result.ResetRecordedData = true;
                    }

                    if (doc.Objects[i] is ai_assistants.UIWidgets.AnchorComponent anchor)
                    {
                        anchor.ClearAnchors();
                    }
                }

                doc.PreviewMode = ViewModel.GHDocument.PreviewMode;

                Grasshopper.Instances.DocumentEditor.WindowState = System.Windows.Forms.FormWindowState.Minimized;

                gh.EnableSolver();
                gh.RunSolver(true);

                return "";


            }
            catch (Exception ex)
            {
                return "Did you open the referenced Rhino file? Error executing Grasshopper script: " + ex.Message;
            }

        }

    }

}
