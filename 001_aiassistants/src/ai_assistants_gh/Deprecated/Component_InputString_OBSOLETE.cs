/*
 * Defines a string input for the AI assistant as a hidden Grasshopper component with a wired mode
 * and a replay mode chosen by Debug. In wired mode it validates the name and builds a
 * GPTInputString from the Name, Description, Value, Required and optional enumeration inputs. It
 * then stores that object in Input and outputs it. In replay mode, when Debug is false, it outputs
 * a GPTInputString whose value is the Value string exactly as given, with no parsing. Each mode
 * ends with Debug true and Value emptied.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using ai_assistants_gh.Properties;
using ai_assistants.GUI;
using ai_assistants.GPTInputs;
using ai_assistants.UIWidgets;

namespace ai_assistants_gh.Deprecated
{
    public class Component_InputString_OBSOLETE : InputComponent
    {
        public override bool Debug { get; set; }
        public override string Value { get; set; }
        public override string InputName { get; set; }
        public override GPTInput Input { get; set; }
        public override string Function { get; set; }


        public Component_InputString_OBSOLETE()
          : base("Input String", "In String", "Definition of a string input used by the AI assistant to execute the function.", "ai assistants", "2.Input")
        {
            this.Debug = true;
        }
        protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Name of the input parameter.", GH_ParamAccess.item);
            pManager.AddTextParameter("Description", "Des", "Description of the input parameter.", GH_ParamAccess.item);
            pManager.AddTextParameter("Value", "Val", "Test value of the input parameter.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Required", "Req", "Test value for the input parameter.", GH_ParamAccess.item);
            pManager[3].Optional = true;
            // The enumeration is a list. When it is unwired, GetDataList returns false and the
            // object's Enum stays as the constructor left it.
            pManager.AddTextParameter("Enummeration", "Enum", "List of values the input string may have.", GH_ParamAccess.list);
            pManager[4].Optional = true;
        }
        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_GPTInput(), "GPT Input String", "GPT Input", "GPT Input String Object.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Replay passes Value straight through, so any text, even an empty one, becomes the
            // test value. Name, description and the wires are ignored.
            if (!Debug)
            {
                // Deserializar el string local Value
                var GPTInputStringObj = new GPTInputString("", "", Value);
                // Asignar GPTInputStringObj al output parameter
                DA.SetData(0, GPTInputStringObj);
                Debug = true;
                Value = "";
            }
            else
            {
                // Obtener datos del input Name
                var Name = "";
                var Des = "";
                DA.GetData(0, ref Name);

                // Validation runs before the try, so a name failure returns with its own reset and
                // message.
                if(!ParameterValidator.IsParameterNameValid(Name))
                {
                    Debug = true;
                    Value = null;
                    Input = null;
                    InputName = "";
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Provide a valid name.");
                    return;
                }
                
                InputName = Name; 
                // Obtener datos del input Description
                DA.GetData(1, ref Des);
                // Asignar datos al objeto Input
                try
                {
                    // Starts with an empty value, which an unwired Value input keeps.
                    var GPTInputStringObj = new GPTInputString(Name, Des, "");
                    // Obtener datos del input Value
                    var GH_Value = "";
                    if (DA.GetData(2, ref GH_Value))
                    {
                        GPTInputStringObj.Value = GH_Value;
                    }
                    // Obtener datos del input Required
                    var GH_Required = false;
                    if (DA.GetData(3, ref GH_Required))
                    {
                        GPTInputStringObj.Required = GH_Required;
                    }
                    // Obtener datos del input Enum
                    var GH_Enum = new List<string>();
                    // A wired list such as small, medium, large is handed to Enum in that order.
                    if (DA.GetDataList(4, GH_Enum))
                    {
                        GPTInputStringObj.Enum = GH_Enum;
                    }
                    // Asignar GPTInputStringObj al output parameter
                    Input = GPTInputStringObj;
                }
                catch (Exception e)
                {
                    // Any exception while building the object gets the same reset as a bad name,
                    // and no output is set.
                    Debug = true;
                    Value = "";
                    Input = null;
                    InputName = "";
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                    return;
                }

                // On success it returns to wired mode with Value emptied, then outputs the stored
                // object.
                Debug = true;
                Value = "";
                // Asignar Input al output parameter
                DA.SetData(0, Input);
            }
        }
        protected override System.Drawing.Bitmap Icon => Resources.icon_gpt_string;
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// The fixed GUID ties saved documents to this hidden component, so it must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("95af6fd0-bc32-4585-9db2-1888c2793914");
    }
}
