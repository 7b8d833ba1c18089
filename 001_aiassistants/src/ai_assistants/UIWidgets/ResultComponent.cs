/*
 * Abstract base for result components, with settable properties for the owning function, the
 * function being called, the result text and a reset flag.
 */
using Grasshopper.Kernel;

namespace ai_assistants.UIWidgets
{
    public abstract class ResultComponent : GH_Component
    {

        // Properties
        public abstract string Function { get; set; }
        public abstract string FunctionBeingCalled { get; set; }
        public abstract string GPTResult { get; set; }
        public abstract bool ResetRecordedData { get; set; }

        // Constructor
        public ResultComponent(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory) { }
    }
}
