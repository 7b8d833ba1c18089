/*
 * Holds one document's title, summary, keywords and text chunks, as written to the database by
 * GPTDatabase.AddOrReplaceDocument. The constructor stores the given list references as they are,
 * and leaves Embeddings null.
 */
using System.Collections.Generic;

namespace ai_assistants.GPTDocuments
{
    public class GPTDocument
    {
        public GPTDocument(string title, string summary, List<string> keywords, List<string> chunks)
        {
            Title = title;
            Summary = summary;
            Keywords = keywords;
            Chunks = chunks;
        }
        public string Title { get; set; }
        public string Summary { get; set; }
        public List<string> Keywords { get; set; }
        public List<string> Chunks { get; set; }
        /// <summary>
        /// The constructor does not set this, and AddOrReplaceDocument computes embeddings from
        /// Chunks instead of reading it.
        /// </summary>
        public List<List<float>> Embeddings { get; set; }
        public override string ToString()
        {
            return "GPTDocument Document: " + Title;
        }
    }
}
