using System;
using Grasshopper.Kernel.Types;

namespace ai_assistants.GPTDocuments
{
    /// <summary>
    /// Goo wrapper that lets a GPTDocument travel through Grasshopper wires. It has no casts to
    /// other types.
    /// </summary>
    public class GH_GPTDocument : GH_Goo<GPTDocument>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the GH_GPTDocument class.
        /// </summary>
        public GH_GPTDocument() { }

        /// <summary>
        /// Initializes a new instance of the GH_GPTDocument class with the given GPT Document object.
        /// </summary>
        /// <param name="Inputobject">The GPT Document object.</param>
        public GH_GPTDocument(GPTDocument Inputobject)
          : base(Inputobject)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GH_GPTDocument class by duplicating another GH_GPTDocument.
        /// </summary>
        /// <param name="other">The GH_GPTDocument to duplicate.</param>
        public GH_GPTDocument(GH_GPTDocument other)
          : base(other.Value)
        {
        }

        #endregion Constructors

        #region Methods, Properties & Indexers

        /// <summary>
        /// Duplicates the GH_GPTDocument object.
        /// </summary>
        /// <returns>A duplicate of the current GH_GPTDocument.</returns>
        public override IGH_Goo Duplicate()
        {
            // The duplicate wraps the same GPTDocument instance, so changes made through either
            // wrapper are seen by both.
            return new GH_GPTDocument(this);
        }

        /// <summary>
        /// Indicates whether the GH_GPTDocument is valid.
        /// </summary>
        public override bool IsValid
        {
            // Every wrapper reports valid, including one whose Value is null.
            get { return true; }
        }

        /// <summary>
        /// Gets the type name of the GH_GPTDocument.
        /// </summary>
        public override string TypeName
        {
            get
            {
                if (Value != null)
                {
                    // Reports the concrete document class name rather than a fixed label.
                    return this.Value.GetType().Name;
                }
                return "GPT Document";
            }
        }

        /// <summary>
        /// Gets the type description of the GH_GPTDocument.
        /// </summary>
        public override string TypeDescription
        {
            get { return "GPT Document Object"; }
        }

        /// <summary>
        /// Converts the GH_GPTDocument to its string representation.
        /// </summary>
        /// <returns>A string representation of the GH_GPTDocument.</returns>
        public override string ToString() => Value?.ToString() ?? "";
        #endregion Methods, Properties & Indexers
    }
}
