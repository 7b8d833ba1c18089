/*
 * Contract for inputs that have a string form and can convert to Grasshopper integer, number or
 * point targets.
 */
namespace ai_assistants.GPTInputs
{
    public interface IGrassGPTInput
    {
        string ToString();
        bool ToGH_Integer<T>(ref T target);
        bool ToGH_Number<T>(ref T target);
        bool ToGH_Point<T>(ref T target);
    }
}
