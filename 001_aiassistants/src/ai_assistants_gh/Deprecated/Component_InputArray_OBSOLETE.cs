/*
 * Defines an array input for the AI assistant as a hidden Grasshopper component with two modes
 * chosen by the Debug flag. With Debug true, SolveInstance reads the wired name, description,
 * values, Required flag and item limits, and validates them. It then stores a GPTInputArray in
 * Input and outputs the values as text. With Debug false, it splits the JSON array held in Value
 * into strings and outputs those instead. Either way it ends with Debug set back to true, so later
 * solves read the wires again until Debug is cleared and Value is filled once more.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using ai_assistants_gh.Properties;
using ai_assistants.UIWidgets;
using ai_assistants.GUI;
using ai_assistants.GPTInputs;

namespace ai_assistants_gh.Deprecated
{
    public class Component_InputArray_OBSOLETE : InputComponent
    {
        public override bool Debug { get; set; }
        public override string Value { get; set; }
        public override string InputName { get; set; }
        public override GPTInput Input { get; set; }
        public override string Function { get; set; }


        /// <summary>
        /// Starts in wired mode, so a newly placed component reads its inputs.
        /// </summary>
        public Component_InputArray_OBSOLETE()
          : base("Input Array", "In Array", "Definition of an array input used by the AI assistant to execute the function.", "ai assistants", "2.Input")
        {
            this.Debug = true;
        }

        protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Name of the input parameter.", GH_ParamAccess.item);
            pManager.AddTextParameter("Description", "Des", "Description of the input parameter.", GH_ParamAccess.item);
            // List access lets several values arrive at once, each wrapped as GH_GPTInput by
            // Param_GPTInput.
            pManager.AddParameter(new Param_GPTInput(), "Value", "Val", "Test value of the input parameter.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Required", "Req", "Test value for the input parameter.", GH_ParamAccess.item);
            // Required, Min Items and Max Items are optional. When one is unwired, GetData returns
            // false and the object keeps what its constructor set.
            pManager[3].Optional = true;
            pManager.AddIntegerParameter("Min Items", "Min", "Minimum number of items of the array.", GH_ParamAccess.item);
            pManager[4].Optional = true;
            pManager.AddIntegerParameter("Max Items", "Max", "Maximum number of items of the array.", GH_ParamAccess.item);
            pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            // Unlike the other input components, the output is a text list rather than a GPTInput
            // object; the object itself is kept in Input.
            pManager.Register_StringParam("Array", "Array", "Directly the Array data structure because the GPTInputArray does not need to be processed in any case.", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var GH_Param = new List<string>();
            // Replay mode outputs the strings parsed from Value without reading any wire, then
            // returns to wired mode with Value emptied.
            if (!Debug)
            {
                // Deserializar el string local Value
                GH_Param = ConvertJsonArrayToStringArray(Value).ToList();
                DA.SetDataList(0, GH_Param);
                Debug = true;
                Value = "";
            }
            else
            {
                // Obtener datos del input Name y validar
                string Name = "";
                string Des = "";
                DA.GetData(0, ref Name);



                // An unwired name stays "" and fails the pattern, as do names like 2d or my-name.
                // The error path clears Value, Input and InputName so no earlier definition is
                // left behind.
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
                    // Built with a null value; the value is filled in below only when the Value
                    // input has at least one item.
                    var GPTInputArrayObj = new GPTInputArray(Name, Des, null);
                    // Obtener datos del input Value
                    var GH_Value = new List<GH_GPTInput>();
                    if (DA.GetDataList(2, GH_Value) && GH_Value.Count > 0)
                    {
                        // Only the first value becomes the object's Value, but the text of every
                        // value goes to the output list, so three wired values give one Value and
                        // three output strings.
                        var GPTValues = GH_Value.Select(x => x.Value).ToList();
                        GPTInputArrayObj.Value = GPTValues[0];
                        GH_Param = GPTValues.Select(x => x.Value.ToString()).ToList();
                    }
                    // Obtener datos del input Required
                    var GH_Required = false;
                    if (DA.GetData(3, ref GH_Required))
                    {
                        GPTInputArrayObj.Required = GH_Required;
                    }
                    // Obtener datos de los inputs Min Items y Max Items
                    var GH_MinItems = 0;
                    var GH_MaxItems = 0;
                    if (DA.GetData(4, ref GH_MinItems))
                    {
                        GPTInputArrayObj.MinItems = GH_MinItems;
                    }
                    if (DA.GetData(5, ref GH_MaxItems))
                    {
                        GPTInputArrayObj.MaxItems = GH_MaxItems;
                    }
                    // Check if min and max are valid
                    if (GPTInputArrayObj.MinItems < 0 || (GPTInputArrayObj.MaxItems > 0 && GPTInputArrayObj.MaxItems < GPTInputArrayObj.MinItems))
                    {
                        Debug = true;
                        Value = null;
                        Input = null;
                        InputName = "";
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Check values of min and max items.");
                        return;
                    }

                    // Asignar GPTInputArrayObj al output parameter
                    Input = GPTInputArrayObj;
                }
                catch (Exception e)
                {
                    // Any exception thrown while building or filling the object gets the same
                    // reset as the other failures, and its message is shown as the runtime error.
                    Debug = true;
                    Value = null;
                    Input = null;
                    InputName = "";
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                    return;
                }

                // On success it stays in wired mode and outputs the value strings, which form an
                // empty list when no value was wired.
                Debug = true;
                Value = null;
                // Set output
                DA.SetDataList(0, GH_Param);

            }
        }
        protected override System.Drawing.Bitmap Icon => Resources.icon_gpt_array;
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, while documents that already
        /// contain it still load.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// The fixed GUID ties saved documents to this class, so it must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("bf020338-05bb-4d1d-b26e-d3e173e97838");
        /// <summary>
        /// Reads each element of the JSON array as the current array component does, e.g.
        /// "[\"a\", \"b, c\"]" gives a and b, c.
        /// </summary>
        public static string[] ConvertJsonArrayToStringArray(string jsonArrayString)
        {
            return Component_InputArray.ConvertJsonArrayToStringArray(jsonArrayString);
        }
    }
}
