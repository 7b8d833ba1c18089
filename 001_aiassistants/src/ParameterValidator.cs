/*
 * Accepts names that start with an ASCII letter or underscore and hold only letters, digits or
 * underscores.
 */
using Grasshopper.Kernel;
using ai_assistants_gh.Properties;
using System.Text.RegularExpressions;

public class ParameterValidator
{
    public static bool IsParameterNameValid(string paramName)
    {
        return Regex.IsMatch(paramName, "^[a-zA-Z_][a-zA-Z0-9_]*$");
    }
}
