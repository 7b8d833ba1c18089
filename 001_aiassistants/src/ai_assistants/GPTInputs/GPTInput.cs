using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;

namespace ai_assistants.GPTInputs
{
    /// <summary>
    /// Abstract class representing a GPT input object.
    /// </summary>
    public abstract class GPTInput
    {
        #region Properties

        /// <summary>
        /// Gets or sets the value of the input.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets the type of the value.
        /// </summary>
        /// <returns>The type of the value.</returns>
        public abstract Type GetValueType();

        /// <summary>
        /// Gets or sets the name of the input.
        /// </summary>
        public abstract string Name { get; set; }

        /// <summary>
        /// Gets or sets the description of the input.
        /// </summary>
        public abstract string Description { get; set; }

        /// <summary>
        /// Gets or sets whether the input is required.
        /// </summary>
        public abstract bool Required { get; set; }
        #endregion Properties

        #region Constructor

        /// <summary>
        /// Converts the GPTInput to its string representation.
        /// </summary>
        /// <returns>A string representation of the GPTInput.</returns>
        public abstract override string ToString();

        /// <summary>
        /// Initializes a new instance of the GPTInput class.
        /// </summary>
        /// <param name="input_name">The name of the input.</param>
        /// <param name="description">The description of the input.</param>
        /// <param name="value">The value of the input.</param>
        public GPTInput(string input_name, string description, object value)
        {
            // These assignments run the subclass overrides before the subclass constructor body.
            // The subclasses only store them in their own fields.
            this.Name = input_name;
            this.Description = description;
            this.Value = value;
            // Every new input starts as not required. Callers must set Required afterwards.
            this.Required = false;
        }
        #endregion Constructor

        #region Casting

        /// <summary>
        /// Converts the GPTInput to a GH_Integer.
        /// </summary>
        /// <typeparam name="T">The target type for conversion.</typeparam>
        /// <param name="target">The converted GH_Integer.</param>
        /// <returns>A boolean indicating the success of the conversion.</returns>
        public abstract bool ToGH_Integer<T>(ref T target);

        /// <summary>
        /// Converts the GPTInput to a GH_Number.
        /// </summary>
        /// <typeparam name="T">The target type for conversion.</typeparam>
        /// <param name="target">The converted GH_Number.</param>
        /// <returns>A boolean indicating the success of the conversion.</returns>
        public abstract bool ToGH_Number<T>(ref T target);

        /// <summary>
        /// Converts the GPTInput to a GH_Point.
        /// </summary>
        /// <typeparam name="T">The target type for conversion.</typeparam>
        /// <param name="target">The converted GH_Point.</param>
        /// <returns>A boolean indicating the success of the conversion.</returns>
        public abstract bool ToGH_Point<T>(ref T target);

        /// <summary>
        /// Converts the GPTInput to a GH_Boolean.
        /// </summary>
        /// <typeparam name="T">The target type for conversion.</typeparam>
        /// <param name="target">The converted GH_Boolean.</param>
        /// <returns>A boolean indicating the success of the conversion.</returns>
        public abstract bool ToGH_Bool<T>(ref T target);
        #endregion Casting
    }

    /// <summary>
    /// Represents an array input for GPT.
    /// </summary>
    public class GPTInputArray : GPTInput
    {
        private string _name;
        private string _description;
        private bool _required;
        private int _minitems;
        private int _maxitems;

        /// <summary>
        /// Initializes a new instance of the GPTInputArray class.
        /// </summary>
        /// <param name="input_name">The name of the array input.</param>
        /// <param name="description">The description of the array input.</param>
        /// <param name="value">The value of the array input.</param>
        public GPTInputArray(string input_name, string description, GPTInput value) : base(input_name, description, value) { }

        /// <summary>
        /// Gets or sets the name of the array input.
        /// </summary>
        public override string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the array input.
        /// </summary>
        public override string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the array input.
        /// </summary>
        public GPTInput Value
        {
            // Throws InvalidCastException if the base Value was set to something that is not a
            // GPTInput.
            get { return (GPTInput)base.Value; }
            set { base.Value = value; }
        }

        /// <summary>
        /// Gets or sets whether the array input is required.
        /// </summary>
        public override bool Required
        {
            get
            {
                return _required;
            }
            set
            {
                _required = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimum number of items in the array input.
        /// </summary>
        public int MinItems
        {
            get { return _minitems; }
            set { _minitems = value; }
        }

        /// <summary>
        /// Gets or sets the maximum number of items in the array input.
        /// </summary>
        public int MaxItems
        {
            get { return _maxitems; }
            set { _maxitems = value; }
        }

        /// <summary>
        /// Converts the GPTInputArray to its string representation.
        /// </summary>
        /// <returns>A string representation of the GPTInputArray.</returns>
        public override string ToString()
        {
            return "GPT Input array";
        }

        /// <summary>
        /// Gets the type of the value in the array input.
        /// </summary>
        /// <returns>The type of the value in the array input.</returns>
        public override Type GetValueType()
        {
            // The reported type is the element description type, not an array type.
            return typeof(GPTInput);
        }

        /// <summary>
        /// An array input cannot be converted to a GH_Integer.
        /// </summary>
        public override bool ToGH_Integer<T>(ref T target)
        {
            return false;
        }

        /// <summary>
        /// An array input cannot be converted to a GH_Number.
        /// </summary>
        public override bool ToGH_Number<T>(ref T target)
        {
            return false;
        }

        /// <summary>
        /// An array input cannot be converted to a GH_Point.
        /// </summary>
        public override bool ToGH_Point<T>(ref T target)
        {
            return false;
        }

        /// <summary>
        /// An array input cannot be converted to a GH_Boolean.
        /// </summary>
        public override bool ToGH_Bool<T>(ref T target)
        {
            return false;
        }
    }

    /// <summary>
    /// Represents a boolean input for GPT.
    /// </summary>
    public class GPTInputBool : GPTInput
    {
        private string _name;
        private string _description;
        private bool _required;

        /// <summary>
        /// Initializes a new instance of the GPTInputBool class.
        /// </summary>
        /// <param name="input_name">The name of the boolean input.</param>
        /// <param name="description">The description of the boolean input.</param>
        /// <param name="value">The value of the boolean input.</param>
        public GPTInputBool(string input_name, string description, bool value) : base(input_name, description, value) { }

        /// <summary>
        /// Gets or sets the name of the boolean input.
        /// </summary>
        public override string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the boolean input.
        /// </summary>
        public override string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the boolean input.
        /// </summary>
        public bool Value
        {
            // Unboxes the stored object, so it throws if Value holds null or a non-bool.
            get { return (bool)base.Value; }
            set { base.Value = value; }
        }

        /// <summary>
        /// Gets or sets whether the boolean input is required.
        /// </summary>
        public override bool Required
        {
            get
            {
                return _required;
            }
            set
            {
                _required = value;
            }
        }

        /// <summary>
        /// Converts the GPTInputBool to its string representation.
        /// </summary>
        /// <returns>A string representation of the GPTInputBool.</returns>
        public override string ToString()
        {
            // Formats as "True" or "False".
            return String.Format("{0}", this.Value);
        }

        /// <summary>
        /// Gets the type of the value in the boolean input.
        /// </summary>
        /// <returns>The type of the value in the boolean input.</returns>
        public override Type GetValueType()
        {
            return typeof(bool);
        }

        /// <summary>
        /// A boolean input cannot be converted to a GH_Integer.
        /// </summary>
        public override bool ToGH_Integer<T>(ref T target)
        {
            return false;
        }

        /// <summary>
        /// A boolean input cannot be converted to a GH_Number.
        /// </summary>
        public override bool ToGH_Number<T>(ref T target)
        {
            return false;
        }

        /// <summary>
        /// A boolean input cannot be converted to a GH_Point.
        /// </summary>
        public override bool ToGH_Point<T>(ref T target)
        {
            return false;
        }

        /// <summary>
        /// Converts the GPTInputBool to a GH_Boolean.
        /// </summary>
        public override bool ToGH_Bool<T>(ref T target)
        {
            // The box is cast to T. That cast succeeds only because CastTo calls this just when
            // the target is a GH_Boolean.
            object result = new GH_Boolean(this.Value);
            target = (T)result;
            return true;
        }
    }

    /// <summary>
    /// Represents a number input for GPT.
    /// </summary>
    public class GPTInputNumber : GPTInput
    {
        private string _name;
        private string _description;
        /// <summary>
        /// Min and max stay 0 unless set. Nothing here checks Value against them.
        /// </summary>
        private double _min_value;
        private double _max_value;
        private bool _required;


        /// <summary>
        /// Initializes a new instance of the GPTInputNumber class.
        /// </summary>
        /// <param name="input_name">The name of the number input.</param>
        /// <param name="description">The description of the number input.</param>
        /// <param name="value">The value of the number input.</param>
        public GPTInputNumber(string input_name, string description, double value) : base(input_name, description, value) { }

        /// <summary>
        /// Gets or sets the name of the number input.
        /// </summary>
        public override string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the number input.
        /// </summary>
        public override string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the number input.
        /// </summary>
        public double Value
        {
            // Unboxes the stored object, so it throws if Value holds null or a non-double.
            get { return (double)base.Value; }
            set { base.Value = value; }
        }


        /// <summary>
        /// Gets or sets the minimum value of the number input.
        /// </summary>
        public double MinValue
        {
            get { return _min_value; }
            set { _min_value = value; }
        }

        /// <summary>
        /// Gets or sets the maximum value of the number input.
        /// </summary>
        public double MaxValue
        {
            get { return _max_value; }
            set { _max_value = value; }
        }

        /// <summary>
        /// Gets or sets whether the number input is required.
        /// </summary>
        public override bool Required
        {
            get
            {
                return _required;
            }
            set
            {
                _required = value;
            }
        }

        /// <summary>
        /// Gets the type of the value in the number input.
        /// </summary>
        /// <returns>The type of the value in the number input.</returns>
        public override Type GetValueType()
        {
            return typeof(double);
        }

        /// <summary>
        /// Converts the GPTInputNumber to its string representation.
        /// </summary>
        /// <returns>A string representation of the GPTInputNumber.</returns>
        public override string ToString()
        {
            // Formatting uses the current culture, so the decimal separator may vary.
            return String.Format("{0}", this.Value);
        }

        /// <summary>
        /// Converts the GPTInputNumber to a GH_Integer.
        /// </summary>
        public override bool ToGH_Integer<T>(ref T target)
        {
            // The cast to int truncates toward zero, e.g. 3.7 gives 3 and -3.7 gives -3. A value
            // outside the int range gives an unspecified result, since the conversion is
            // unchecked.
            object result = new GH_Integer((int)this.Value);
            target = (T)result;
            return true;
        }

        /// <summary>
        /// Converts the GPTInputNumber to a GH_Number.
        /// </summary>
        public override bool ToGH_Number<T>(ref T target)
        {
            // The full double is kept, with no rounding.
            object result = new GH_Number(this.Value);
            target = (T)result;
            return true;
        }

        /// <summary>
        /// A number input cannot be converted to a GH_Point.
        /// </summary>
        public override bool ToGH_Point<T>(ref T target)
        {
            return false;
        }

        /// <summary>
        /// A number input cannot be converted to a GH_Boolean.
        /// </summary>
        public override bool ToGH_Bool<T>(ref T target)
        {
            return false;
        }
    }

    /// <summary>
    /// Represents a string input for GPT.
    /// </summary>
    public class GPTInputString : GPTInput
    {
        private string _name;
        private string _description;
        /// <summary>
        /// Optional list of allowed values. It stays null unless set.
        /// </summary>
        private List<string> _enum;
        private bool _required;

        /// <summary>
        /// Initializes a new instance of the GPTInputString class.
        /// </summary>
        /// <param name="input_name">The name of the string input.</param>
        /// <param name="description">The description of the string input.</param>
        /// <param name="value">The value of the string input.</param>
        public GPTInputString(string input_name, string description, string value) : base(input_name, description, value) { }

        /// <summary>
        /// Gets or sets the name of the string input.
        /// </summary>
        public override string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the string input.
        /// </summary>
        public override string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the string input.
        /// </summary>
        public string Value
        {
            // The cast allows null, so an unset string reads back as null.
            get { return (string)base.Value; }
            set { base.Value = value; }
        }
        /// <summary>
        /// Gets or sets the enumeration of the string input.
        /// </summary>
        public List<string> Enum
        {
            get
            {
                return _enum;
            }
            set
            {
                _enum = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the string input is required.
        /// </summary>
        public override bool Required
        {
            get
            {
                return _required;
            }
            set
            {
                _required = value;
            }
        }

        /// <summary>
        /// Converts the GPTInputString to its string representation.
        /// </summary>
        /// <returns>The string value, or an empty string if none is set.</returns>
        public override string ToString()
        {
            // A null value shows as an empty string.
            return Value ?? "";
        }

        /// <summary>
        /// Gets the type of the value in the string input.
        /// </summary>
        /// <returns>The type of the value in the string input.</returns>
        public override Type GetValueType()
        {
            return typeof(string);
        }

        /// <summary>
        /// A string input cannot be converted to a GH_Integer.
        /// </summary>
        public override bool ToGH_Integer<T>(ref T target)
        {
            return false;
        }

        /// <summary>
        /// A string input cannot be converted to a GH_Number.
        /// </summary>
        public override bool ToGH_Number<T>(ref T target)
        {
            return false;
        }

        /// <summary>
        /// A string input cannot be converted to a GH_Point.
        /// </summary>
        public override bool ToGH_Point<T>(ref T target)
        {
            return false;
        }

        /// <summary>
        /// A string input cannot be converted to a GH_Boolean.
        /// </summary>
        public override bool ToGH_Bool<T>(ref T target)
        {
            return false;
        }
    }
}
