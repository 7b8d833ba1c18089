/*
 * One-way WPF value converter that turns a list of loaded functions into a label naming them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using AI.OpenAI;



namespace ai_assistants.ViewModel
{
    public class GPTFunctionNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is List<Function> functions && functions.Any())
            {
                // Functions named Move and Scale give "AI Assistant: Move, Scale"; null, non-list
                // or empty input falls through to None.
                return "AI Assistant: " + string.Join(", ", functions.Select(f => f.Name));
            }
            return "AI Assistant: None"; // Default when no functions are loaded
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; converting back throws.
            throw new NotImplementedException("This converter does not support two-way binding.");
        }
    }
}
