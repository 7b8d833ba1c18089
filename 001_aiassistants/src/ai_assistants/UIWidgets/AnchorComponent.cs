/*
 * Abstract Grasshopper component base that makes subclasses expose the function being called, a
 * list of recorded anchor GUIDs and a way to clear that list.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;

namespace ai_assistants.UIWidgets
{
    public abstract class AnchorComponent : GH_Component
    {
        // Properties
        public abstract string FunctionBeingCalled { get; set; }
        public abstract List<Guid> RecordedAnchors { get; set; }

        // Constructor
        public AnchorComponent(string name, string nickname, string description, string category, string subcategory)
           : base(name, nickname, description, category, subcategory) { }

        //Methods
        public abstract void ClearAnchors();

    }
}
