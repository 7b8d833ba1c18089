/*
 * Contract for document objects that only requires a string form.
 */
namespace ai_assistants.GPTDocuments
{
    public interface IGrassGPTDocument
    {
        string ToString();
    }
}
