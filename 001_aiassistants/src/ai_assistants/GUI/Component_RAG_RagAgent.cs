/*
 * Answers a prompt by retrieval from a document database in up to three chat-assisted steps, each
 * switched on by an optional instruction input. Keywords may be generated from the prompt and
 * passed to GPTDatabase.GetChunksByKeywords to get candidate chunks with their embeddings. The
 * prompt, optionally rewritten by chat, is then embedded, and the candidates are ranked by cosine
 * similarity to keep the top N. Finally, each kept chunk may be judged by a chat call whose answer
 * is embedded and compared with the embeddings of "yes" and "no". All OpenAI access goes through
 * OpenAIHelper, and each stage's result goes to its own output.
 */
#pragma warning disable CS8600

using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text.Json;
using AI.OpenAI;
using Grasshopper.Kernel.Parameters;
using System.Drawing;

namespace ai_assistants.GUI
{
    public class Component_RAG_RagAgent : GH_Component
    {
        private List<string> _processed_chunks = new List<string>() { };

        public Component_RAG_RagAgent()
            : base("RAG Agent", "RAGAgent", "Define an RAG (Retrieval Augmented Generation) agent to retrieve information from a database.",
                  "ai assistants", "4.RAG")
        {
        }
     
        public override void CreateAttributes()
        {
            base.CreateAttributes();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "Run", "Control to run the search", GH_ParamAccess.item);
            pManager.AddTextParameter("Database Path", "DB", "The path to the SQLite database", GH_ParamAccess.item);
            pManager.AddTextParameter("Prompt", "Prompt", "The prompt for searching", GH_ParamAccess.item);
            // Top N defaults to 4 when nothing is connected.
            pManager.AddIntegerParameter("Top N", "Top N", "Number of top matches to retrieve", GH_ParamAccess.item, 4);
            pManager.AddTextParameter("Prompt keywords", "PKey", "Prompt to generate keywords to find documents.", GH_ParamAccess.item);
            // Inputs 4 to 6 are optional; an unconnected one leaves its instruction empty, which
            // switches its stage off.
            pManager[4].Optional = true;
            pManager.AddTextParameter("Prompt embeddings", "PEmb", "Prompt to search text chunks based on similarities.", GH_ParamAccess.item);
            pManager[5].Optional = true;
            pManager.AddTextParameter("Prompt checks", "PChecks", "Prompt to check the retrieved text chunks.", GH_ParamAccess.item);
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Keywords", "K", "List of generated keywords.", GH_ParamAccess.item);
            pManager.AddTextParameter("Embeddings prompt", "E", "Prompt generated to get embedding matches in the database.", GH_ParamAccess.item);
            pManager.AddTextParameter("Matches", "M", "Top matching chunks.", GH_ParamAccess.list);
            pManager.AddTextParameter("Justification", "J", "Justification of relevant chunks.", GH_ParamAccess.list);
            pManager.AddTextParameter("Context", "R", "Reviewed relevant chunks.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            string dbPath = string.Empty;
            string prompt = string.Empty;
            int topN = 0;

            if (!DA.GetData(0, ref run)) return;
            if (!DA.GetData(1, ref dbPath)) return;
            if (!DA.GetData(2, ref prompt)) return;
            if (!DA.GetData(3, ref topN)) return;

            string apiKey, errorMessage;
            // The API key is checked before Run is looked at, so a missing key gives a warning and
            // no outputs even when Run is false.
            apiKey = AI.OpenAI.OpenAIHelper.GetApiKey(out errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, errorMessage);
                return;
            }
            

            string prompt_keywords = string.Empty;
            string prompt_embed = string.Empty;
            string prompt_checks = string.Empty;

            // Return values are not checked; a missing optional input keeps the empty string set
            // above.
            DA.GetData(4, ref prompt_keywords);
            DA.GetData(5, ref prompt_embed);
            DA.GetData(6, ref prompt_checks);


            // These defaults are what reaches the outputs when Run is false: empty keyword and
            // query texts and empty lists.
            string keywords = "";
            string enhanced_query = "";
            List<(string, List<double>)> top_matches = new List<(string, List<double>)>();
            List<string> justification = new List<string>();
            List<string> accepted_matches = new List<string>();


            if (run)
            {
                //create keywords
                if (!string.IsNullOrEmpty(prompt_keywords))
                {
                    keywords = GetResponse(prompt, prompt_keywords);
                }

                // The lookup runs even without a keyword instruction, in which case it gets an
                // empty keyword string.
                List<(string, List<double>)> keywordMatches = ai_assistants.GPTDocuments.GPTDatabase.GetChunksByKeywords(dbPath, keywords);

                //create the embeddings question
                if (!string.IsNullOrEmpty(prompt_embed))
                {
                    enhanced_query = GetResponse(prompt, prompt_embed);
                }
                else
                {
                    // With no rewrite instruction the raw prompt is embedded unchanged.
                    enhanced_query = prompt;
                }

                //top N chunks found
                top_matches = GetTopMatches(keywordMatches, enhanced_query, topN, apiKey);

                // accepted_matches is filled only from top_matches, so a chunk outside the top N
                // can never reach the Context output.
                accepted_matches = new List<string>();

                // For each kept chunk, the check instruction and the chunk text are concatenated
                // with no separator and sent as the system message, with the original prompt as
                // the user message; the chat answer becomes that chunk's justification.
                if (!string.IsNullOrEmpty(prompt_checks))
                {
                    //get answers from the checks prompts
                    justification = top_matches.Select(x => GetResponse(prompt, prompt_checks + x.Item1)).ToList();


                    // accept a match when its justification is closer to "yes" than to "no"
                    OpenAIHelper.CompletionResult embedCheck_y = OpenAIHelper.GetEmbeddings("yes", apiKey);
                    // If an embedding call fails the reference vector stays empty; the yes and no
                    // vectors are computed once and reused for every justification.
                    List<double> vector_check_y = new List<double>();

                    if (embedCheck_y.IsSuccess && embedCheck_y.Embeddings != null && embedCheck_y.Embeddings.Data != null && embedCheck_y.Embeddings.Data.Count > 0)
                    {
                        vector_check_y = embedCheck_y.Embeddings.Data[0].Embedding.Select(x => (double)x).ToList();
                    }

                    OpenAIHelper.CompletionResult embedCheck_n = OpenAIHelper.GetEmbeddings("no", apiKey);
                    List<double> vector_check_n = new List<double>();

                    if (embedCheck_n.IsSuccess && embedCheck_n.Embeddings != null && embedCheck_n.Embeddings.Data != null && embedCheck_n.Embeddings.Data.Count > 0)
                    {
                        vector_check_n = embedCheck_n.Embeddings.Data[0].Embedding.Select(x => (double)x).ToList();
                    }

                    // justification was built by a Select over top_matches in order, so index i
                    // names the same chunk in both lists.
                    for (int i = 0; i < justification.Count; i++)
                    {
                        OpenAIHelper.CompletionResult embed = OpenAIHelper.GetEmbeddings(justification[i], apiKey);
                        List<double> vector = new List<double>();

                        // A failed embedding of a justification leaves vector empty, and the chunk
                        // is still scored against both references.
                        if (embed.IsSuccess && embed.Embeddings != null && embed.Embeddings.Data != null && embed.Embeddings.Data.Count > 0)
                        {
                            vector = embed.Embeddings.Data[0].Embedding.Select(x => (double)x).ToList();
                        }
                        
                        double cosine_y = OpenAIHelper.ComputeCosineSimilarity(vector_check_y, vector);
                        double cosine_n = OpenAIHelper.ComputeCosineSimilarity(vector_check_n, vector);

                        // Acceptance needs a strictly higher yes score: with cosine_y 0.82 and
                        // cosine_n 0.79 the chunk is kept, and a tie rejects it.
                        if (cosine_y > cosine_n)
                        {
                            accepted_matches.Add(top_matches[i].Item1);
                        }
                    }
                }
                else
                {
                    // Without a check instruction every top match is accepted and justification
                    // stays empty.
                    accepted_matches = top_matches.Select(x => x.Item1).ToList();
                }
            }

            DA.SetData(0, keywords);
            DA.SetData(1, enhanced_query);
            // Matches lists the top chunks' text without their embeddings.
            DA.SetDataList(2, top_matches.Select(x => x.Item1).ToList());
            DA.SetDataList(3, justification);

            // An empty acceptance list is replaced by a single empty string, so Context always
            // carries one item.
            DA.SetDataList(4, accepted_matches.Count>0 ? accepted_matches : new List<string> { "" });
        }

        /// <summary>
        /// Sends the instruction as the system message and the prompt as the user message; a
        /// failure is reported as a warning and gives an empty text, not an exception.
        /// </summary>
        private string GetResponse(string prompt, string instruction, string model = "gpt-4o-mini")
        {
            // MaxTokens caps the completion length at 5000 tokens; the model defaults to
            // gpt-4o-mini unless a caller passes another.
            CompletionRequest req = new CompletionRequest
            {
                Model = model,
                Messages = new List<Message>
                {
                    new Message { Content = instruction, Role = "system" },
                    new Message { Content = prompt, Role = "user" }
                },
                MaxTokens = 5000
            };

            string apiKey, errorMessage;
            // The key is read again on every call, so each chat request checks it independently of
            // SolveInstance.
            apiKey = AI.OpenAI.OpenAIHelper.GetApiKey(out errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, errorMessage);
                return "";
            }

            OpenAIHelper.CompletionResult result = AI.OpenAI.OpenAIHelper.GetChatGptResponse(req, apiKey, 5, 0);

            return ProcessCompletionResponse(result);
        }

        public string ProcessCompletionResponse(OpenAIHelper.CompletionResult result)
        {
            // Each failure case reports its own warning and returns an empty text, so no error
            // text is taken for keywords or a verdict.
            if (!result.IsSuccess || result.Response == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Completion request failed.");
                return "";
            }

            CompletionResponse completionResponse = result.Response;

            if (completionResponse == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No response data available.");
                return "";
            }

            if (completionResponse.Choices == null || !completionResponse.Choices.Any())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Response contains no choices.");
                return "";
            }

            // Only the first choice's message content is used; any further choices are ignored.
            return completionResponse.Choices[0].Message.Content.ToString();
        }

        /// <summary>
        /// Scores every chunk stored in the Documents table against the prompt embedding and
        /// returns the best topN as text of the form "chunk (Score: 0.87)". Each row holds its
        /// chunks and their embeddings as JSON arrays: the chunks as a list of strings and the
        /// embeddings as a list of float lists, paired by index.
        /// </summary>
        private List<string> GetTopMatches(string dbPath, string prompt, int topN, string apiKey)
        {
            OpenAIHelper.CompletionResult result = AI.OpenAI.OpenAIHelper.GetEmbeddings(prompt, apiKey);
            List<double> promptEmbedding = new List<double>();

            // When the prompt embedding fails, promptEmbedding stays empty and the chunks are
            // still scored against it.
            if (result.IsSuccess && result.Embeddings != null && result.Embeddings.Data != null && result.Embeddings.Data.Count > 0)
            {
                promptEmbedding = result.Embeddings.Data[0].Embedding.Select(x => (double)x).ToList();
            }

            var matches = new List<Tuple<string, double>>();

            using (SQLiteConnection connection = new SQLiteConnection($"Data Source={dbPath};Version=3;"))
            {
                connection.Open();
                SQLiteCommand command = new SQLiteCommand("SELECT Chunks, Embeddings FROM Documents", connection);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string chunksJson = reader["Chunks"].ToString();
                        var chunksList = JsonSerializer.Deserialize<List<string>>(chunksJson);
                        string json = reader["Embeddings"].ToString();
                        var embeddings = JsonSerializer.Deserialize<List<List<float>>>(json);
                        // Chunks and embeddings are paired by position, so a row's embedding list
                        // must have at least as many entries as its chunk list.
                        for (int i = 0; i < chunksList.Count; i++)
                        {
                            double cosine = OpenAIHelper.ComputeCosineSimilarity(promptEmbedding, embeddings[i].Select(x => (double)x).ToList());
                            matches.Add(new Tuple<string, double>(chunksList[i], cosine));
                        }
                    }
                }
                connection.Close();
            }

            // Return the top N matches
            return matches.OrderByDescending(m => m.Item2).Take(topN).Select(m => $"{m.Item1} (Score: {m.Item2})").ToList();

        }

        /// <summary>
        /// Ranks chunks that already carry embeddings, such as those from the keyword lookup, by
        /// cosine similarity to the prompt's embedding and returns the best topN with their
        /// embeddings; the database is not read here.
        /// </summary>
        public static List<(string, List<double>)> GetTopMatches(List<(string, List<double>)> chunkData, string prompt, int topN, string apiKey)
        {
            OpenAIHelper.CompletionResult result = OpenAIHelper.GetEmbeddings(prompt, apiKey);
            List<double> promptEmbedding = result.IsSuccess && result.Embeddings != null
                ? result.Embeddings.Data[0].Embedding.Select(x => (double)x).ToList()
                : new List<double>();

            var matches = new List<(string chunk, List<double> embedding, double similarity)>();

            foreach (var item in chunkData)
            {
                double cosine = OpenAIHelper.ComputeCosineSimilarity(promptEmbedding, item.Item2);
                matches.Add((item.Item1, item.Item2, cosine));
            }

            // OrderByDescending is stable, so equal scores keep input order; with similarities
            // 0.9, 0.7 and 0.8 and topN 2, the first and third chunks come back. A topN above the
            // count returns all of them, and zero or less returns none.
            var topMatches = matches
                .OrderByDescending(m => m.similarity)
                .Take(topN)
                .Select(m => (m.chunk, m.embedding))
                .ToList();

            return topMatches;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ai_assistants_gh.Properties.Resources.rag_ag;
            }
        }

        public override GH_Exposure Exposure
        {
            // Senary places the component in the sixth group of the tab's panel.
            get { return GH_Exposure.senary; }
        }

        public override Guid ComponentGuid
        {
            // The GUID must stay fixed so saved definitions find this component.
            get { return new Guid("501feae5-3aa8-4188-9d6a-b66e22a98f49"); }
        }
    }
}
