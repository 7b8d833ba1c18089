/*
 * Defines a number input for the AI assistant as a hidden Grasshopper component driven by the
 * Debug flag. In wired mode it validates the name and builds a GPTInputNumber from the Name,
 * Description, Value, Required and optional Min and Max inputs. It then checks the test value
 * against the limits, stores the object in Input and outputs it. In replay mode, when Debug is
 * false, it reads the Value string as a number and outputs a GPTInputNumber with an empty name and
 * description. Both modes end with Debug true, so the next solve reads the wires.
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
    public class Component_InputNumber_OBSOLETE : InputComponent
    {
        public override bool Debug { get; set; }
        public override string Value { get; set; }
        public override string InputName { get; set; }
        public override GPTInput Input { get; set; }
        public override string Function { get; set; }


        public Component_InputNumber_OBSOLETE()
          : base("Input Number", "In Number", "Definition of a number input used by the AI assistant to execute the function.", "ai assistants", "2.Input")
        {
            this.Debug = true;
        }
        protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Name of the input parameter.", GH_ParamAccess.item);
            pManager.AddTextParameter("Description", "Des", "Description of the input parameter.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Value", "Val", "Test value of the input parameter.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Required", "Req", "Test value for the input parameter.", GH_ParamAccess.item);
            pManager[3].Optional = true;
            pManager.AddNumberParameter("Min Value", "Min", "Minimum value the input parameter may have.", GH_ParamAccess.item);
            pManager[4].Optional = true;
            pManager.AddNumberParameter("Max Value", "Max", "Maximum value the input parameter may have.", GH_ParamAccess.item);
            pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_GPTInput(), "GPT Input Number", "GPT Input", "GPT Input Number Object.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                // Replay takes the number from ConvertStringToDouble; any exception on this path
                // goes to the catch below.
                if (!Debug)
                {
                    // Deserializar el string local Value
                    var numberValue = ConvertStringToDouble(this.Value);
                    var GPTInputNumberObj = new GPTInputNumber("", "", numberValue);
                    // Asignar GPTInputNumberObj al output parameter
                    DA.SetData(0, GPTInputNumberObj);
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


                    // An empty or unwired name fails here, as do names like 2x or a-b. The reset
                    // clears Input and InputName.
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
                    var GPTInputNumberObj = new GPTInputNumber(Name, Des, 0);
                    // Obtener datos del input Value
                    var GH_Value = 0.0;
                    if (DA.GetData(2, ref GH_Value))
                    {
                        GPTInputNumberObj.Value = GH_Value;
                    }
                    // Obtener datos del input Required
                    var GH_Required = false;
                    if (DA.GetData(3, ref GH_Required))
                    {
                        GPTInputNumberObj.Required = GH_Required;
                    }
                    // Obtener datos del input MinValue
                    // An unwired limit leaves the input's 0, while its local is unbounded.
                    var GH_MinValue = double.NegativeInfinity;
                    if (DA.GetData(4, ref GH_MinValue))
                    {
                        // Only a wired limit is copied onto the object.
                        GPTInputNumberObj.MinValue = GH_MinValue;
                    }
                    var GH_MaxValue = double.PositiveInfinity;
                    if (DA.GetData(5, ref GH_MaxValue))
                    {
                        GPTInputNumberObj.MaxValue = GH_MaxValue;
                    }
                    // The range check runs only when min or max is nonzero; with both left at 0
                    // any test value passes. With only Min 5 given, any value of 5 or more passes.
                    if (GPTInputNumberObj.MinValue != 0.0 || GPTInputNumberObj.MaxValue != 0.0)
                    {
                        // The comparison uses the locals, not the object's limits, so an unwired
                        // side is infinite. With only Max 10 given, 12 fails and -1000 passes.
                        if (GH_Value < GH_MinValue || GH_Value > GH_MaxValue)
                        {
                            Debug = true;
                            Value = "";
                            Input = null;
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Check that test value belongs to the intended interval of the parameter.");
                            return;
                        }
                    }
                    Input = GPTInputNumberObj;
                }
            }
            catch (Exception e)
            {
                // Catches exceptions from both modes and shows the message as an error. Input is
                // cleared and no output is set.
                Debug = true;
                Value = "";
                InputName = "";
                Input = null;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                return;
            }

            // Only a successful wired solve reaches this point; its output is the object in Input.
            Debug = true;
            Value = "";
            // Asignar Input al output parameter
            DA.SetData(0, Input);
        }
        protected override System.Drawing.Bitmap Icon => Resources.icon_gpt_number;
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, and the fixed GUID below lets saved
        /// documents that use it still load.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new Guid("bbba56d8-90a6-463b-8282-49fd270d99f6");
        /// <summary>
        /// Reads JSON number text as the current number component does, so "1.5" is 1.5 on every
        /// machine.
        /// </summary>
        public static double ConvertStringToDouble(string input)
        {
            return Component_InputNumber.ConvertStringToDouble(input);
        }
    }

}
