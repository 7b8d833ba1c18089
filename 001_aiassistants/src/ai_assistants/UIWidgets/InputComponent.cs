/*
 * Abstract base that lets other code reach any input component through one type. In the shown
 * subclasses, Debug and Value form the value-feed switch, while InputName, Function and Input hold
 * the parameter definition.
 */
using Grasshopper.Kernel;
using ai_assistants.GPTInputs;

namespace ai_assistants.UIWidgets
{
    public abstract class InputComponent : GH_Component
    {
       // Properties
       public abstract bool Debug { get; set; }
       public abstract string Value { get; set; }
       public abstract string InputName { get; set; }
       public abstract string Function { get; set; }
       public abstract GPTInput Input { get; set; }

       // Constructor
       public InputComponent(string name, string nickname, string description, string category, string subcategory)
           : base(name, nickname, description, category, subcategory) { }
    }
}
