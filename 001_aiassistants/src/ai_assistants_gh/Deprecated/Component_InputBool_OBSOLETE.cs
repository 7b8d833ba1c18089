/*
 * Defines a boolean input for the AI assistant as a hidden Grasshopper component that switches on
 * the Debug flag. In wired mode it checks the name, builds a GPTInputBool from the Name,
 * Description, Value and Required inputs, stores it in Input and outputs it. In replay mode,
 * entered when Debug is false, it parses the Value string with ConvertStringToBool. It then
 * outputs a GPTInputBool with an empty name and description. Every path finishes with Debug true,
 * so replay lasts for one solve only.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using ai_assistants_gh.Properties;
using ai_assistants.GUI;
using ai_assistants.GPTInputs;
using ai_assistants.UIWidgets;

namespace ai_assistants_gh.Deprecated
{
    public class Component_InputBool_OBSOLETE : InputComponent
    {
        public override bool Debug { get; set; }
        public override string Value { get; set; }
        public override string InputName { get; set; }
        public override GPTInput Input { get; set; }
        public override string Function { get; set; }

        public Component_InputBool_OBSOLETE()
          : base("Input Bool", "In Bool", "Definition of a boolean input used by the AI assistant to execute the function.", "ai assistants", "2.Input")
        {
            this.Debug = true;
        }
        protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Name of the input parameter.", GH_ParamAccess.item);
            pManager.AddTextParameter("Description", "Des", "Description of the input parameter.", GH_ParamAccess.item);
            // Value defaults to false, so an unwired Value still yields a false test value.
            pManager.AddBooleanParameter("Value", "Val", "Test value of the input parameter.", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Required", "Req", "Test value for the input parameter.", GH_ParamAccess.item);
            pManager[3].Optional = true;
        }
        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            // The output is the GPTInput object itself, carried by Param_GPTInput.
            pManager.RegisterParam(new Param_GPTInput(), "GPT Input Boolean", "GPT Input", "GPT Input Boolean Object.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                // Replay parses the string without validating it, so text that is not a boolean
                // gives false. Input and InputName are left untouched in this branch.
                if (!Debug)
                {
                    // Deserializar el string local Value
                    var boolValue = ConvertStringToBool(this.Value);
                    var GPTInputBoolObj = new GPTInputBool("", "", boolValue);
                    // Asignar GPTInputBoolObj al output parameter
                    DA.SetData(0, GPTInputBoolObj);
                    Debug = true;
                    Value = "";
                    return;
                }
                else
                {
                    // Obtener datos del input Name
                    var Name = "";
                    var Des = "";
                    DA.GetData(0, ref Name);
                    // An unwired name stays "" and fails the pattern. That clears Value, Input and
                    // InputName before the error is shown.
                    if (!ParameterValidator.IsParameterNameValid(Name))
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
                    var GPTInputBoolObj = new GPTInputBool(Name, Des, false);
                    // Obtener datos del input Value
                    var GH_Value = false;
                    // GetData returns false when no data arrives, leaving the false given to the
                    // constructor.
                    if (DA.GetData(2, ref GH_Value))
                    {
                        GPTInputBoolObj.Value = GH_Value;
                    }
                    // Obtener datos del input Required
                    var GH_Required = false;
                    if (DA.GetData(3, ref GH_Required))
                    {
                        GPTInputBoolObj.Required = GH_Required;
                    }
                    Input = GPTInputBoolObj;
                }
            }
            catch (Exception e)
            {
                // Exceptions from either mode land here. The reset leaves Debug true and no output
                // is set.
                Debug = true;
                Value = "";
                Input = null;
                InputName = "";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                return;
            }

            // Only the wired path reaches this point, since replay and every error return earlier.
            // The output is the object stored in Input.
            Debug = true;
            Value = "";

            // Asignar Input al output parameter
            DA.SetData(0, Input);
        }
        protected override System.Drawing.Bitmap Icon => Resources.icon_gpt_bool;
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new Guid("a15dcc66-3a69-4a2f-a40f-92e4c481e899");

        public static bool ConvertStringToBool(string input)
        {
            bool result;
            // bool.TryParse accepts True or False in any letter case, with surrounding spaces.
            // Anything else, null included, logs a console line and gives false, so "TRUE" is true
            // and "yes" is false.
            bool success = bool.TryParse(input, out result);
            
            if (success)
            {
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
