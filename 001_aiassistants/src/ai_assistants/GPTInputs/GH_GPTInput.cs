using Grasshopper.Kernel.Types;
using System;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace ai_assistants.GPTInputs
{
    /// <summary>
    /// Custom Grasshopper Goo type for holding a GPT Input.
    /// </summary>
    public class GH_GPTInput : GH_Goo<GPTInput>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the GH_GPTInput class.
        /// </summary>
        public GH_GPTInput() { }

        /// <summary>
        /// Initializes a new instance of the GH_GPTInput class with the given GPT Input object.
        /// </summary>
        /// <param name="Inputobject">The GPT Input object.</param>
        public GH_GPTInput(GPTInput Inputobject)
          : base(Inputobject)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GH_GPTInput class by duplicating another GH_GPTInput.
        /// </summary>
        /// <param name="other">The GH_GPTInput to duplicate.</param>
        public GH_GPTInput(GH_GPTInput other)
          : base(other.Value)
        {
        }
        #endregion Constructors

        #region Methods, Properties & Indexers

        /// <summary>
        /// Duplicates the GH_GPTInput object.
        /// </summary>
        /// <returns>A duplicate of the current GH_GPTInput.</returns>
        public override IGH_Goo Duplicate()
        {
            // The duplicate wraps the same GPTInput instance, so changes made through either
            // wrapper are seen by both.
            return new GH_GPTInput(this);
        }

        /// <summary>
        /// Indicates whether the GH_GPTInput is valid.
        /// </summary>
        public override bool IsValid
        {
            // Every wrapper reports valid, including one whose Value is null.
            get { return true; }
        }

        /// <summary>
        /// Gets the type name of the GH_GPTInput.
        /// </summary>
        public override string TypeName
        {
            get
            {
                if (Value != null)
                {
                    // Reports the concrete input class name, such as GPTInputNumber, rather than a
                    // fixed label.
                    return this.Value.GetType().Name;
                }
                return "GPT Input";
            }
        }

        /// <summary>
        /// Gets the type description of the GH_GPTInput.
        /// </summary>
        public override string TypeDescription
        {
            get { return "GPT Input Object"; }
        }

        /// <summary>
        /// Converts the GH_GPTInput to its string representation.
        /// </summary>
        /// <returns>A string representation of the GH_GPTInput.</returns>
        public override string ToString() => Value?.ToString() ?? "";

        /// <summary>
        /// Casts the GH_GPTInput to a different object type.
        /// </summary>
        /// <typeparam name="Q">The target type for the casting operation.</typeparam>
        /// <param name="target">The target object for the casting operation.</param>
        /// <returns>A boolean indicating the success of the casting operation.</returns>
        public override bool CastTo<Q>(ref Q target)
        {
            // Dispatch depends on the requested type, since Grasshopper passes a default (null)
            // target.
            if (typeof(Q) == typeof(GH_Point))
            {
                return Value.ToGH_Point(ref target);
            }

            if (typeof(Q) == typeof(GH_Integer))
            {
                return Value.ToGH_Integer(ref target);
            }

            if (typeof(Q) == typeof(GH_Number))
            {
                return Value.ToGH_Number(ref target);
            }

            if (typeof(Q) == typeof(GH_Boolean))
            {
                return Value.ToGH_Bool(ref target);
            }

            // Any other target type, or a conversion the input does not support, leaves the cast
            // unsuccessful.
            return false;
        }
        #endregion Methods, Properties & Indexers
    }
}
