/*
 * Rewrites a list of text chunks with gpt-4o-mini and splits the combined replies on a chosen
 * separator. When Run is true, each chunk is sent to ProcessChunk with the prompt as the system
 * message, followed by the start of the previous chunk. All replies are joined into one string and
 * split into the output list. ProcessChunk fetches the API key, builds the request and passes the
 * result to ProcessCompletionResponse. ProcessCompletionResponse returns the first choice's text,
 * or an empty string after a warning. The result list is a field, so with Run false the last
 * result is output again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using AI.OpenAI;

namespace ai_assistants.GUI
{
    public class Component_RAG_AIPreProcess : GH_Component
    {
        /// <summary>
        /// Persists between solves, so Run false re-emits the last processed chunks.
        /// </summary>
        private List<string> _processed_chunks = new List<string>();

        public Component_RAG_AIPreProcess()
          : base("AI PreProcess", "AIPreProcess", "Processes text chunks using GPT4o-mini and splits the result based on a specified character", "ai assistants", "4.RAG")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "Run", "Set to true to process the text", GH_ParamAccess.item);
            pManager.AddTextParameter("Chunks", "Chunks", "List of text chunks to be processed", GH_ParamAccess.list);
            pManager.AddTextParameter("Prompt", "Prompt", "AI prompt to guide the text processing", GH_ParamAccess.item);
            pManager.AddTextParameter("Split Character", "Split", "Character to split the processed text", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Output Chunks", "OutChunks", "Processed and split text chunks", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            List<string> chunks = new List<string>();
            // Local to the solve, so each run starts joining from an empty string.
            string allChunks = "";
            string prompt = "";
            string splitChar = "";

            if (!DA.GetData(0, ref run)) return;
            if (!DA.GetDataList(1, chunks)) return;
            if (!DA.GetData(2, ref prompt)) return;
            if (!DA.GetData(3, ref splitChar)) return;

            if (run)
            {
                try
                {
                    // A new list replaces the earlier result instead of adding to it.
                    _processed_chunks = new List<string>();
                    for (int i = 0; i < chunks.Count; i++)
                    {
                        // The system prompt is the prompt followed directly by up to 20 characters
                        // of the previous chunk, with no separator. With prompt "Clean:" and
                        // previous chunk "Hello world, this is chunk one", the result is
                        // "Clean:Hello world, this is". Math.Min handles chunks shorter than 20
                        // characters, and the first chunk gets the prompt alone.
                        string context = i > 0 ? prompt + chunks[i - 1].Substring(0, Math.Min(chunks[i - 1].Length, 20)) : prompt;
                        string processedText = ProcessChunk(chunks[i], context);
                        // Replies are joined with nothing between them. Only the split character
                        // inside the replies separates output items, so a reply without it merges
                        // with the next one.
                        allChunks += processedText;
                    }
                    // StringSplitOptions.None keeps empty items, so "a|b|" split on "|" gives "a",
                    // "b" and "". If the separator is an empty string, .NET splits on white space
                    // instead.
                    _processed_chunks.AddRange(allChunks.Split(new string[] { splitChar }, StringSplitOptions.None));
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
                    // Any exception discards the whole run. The return below skips SetDataList, so
                    // this solve outputs nothing.
                    _processed_chunks.Clear();
                    return;
                }
            }
            DA.SetDataList(0, _processed_chunks);
        }

        /// <summary>
        /// Returns the model's reply; on an error it reports a warning and returns an empty text,
        /// so nothing of the error is joined into the output.
        /// </summary>
        private string ProcessChunk(string chunk, string prompt)
        {
            // The chunk is the user message under the system prompt, and MaxTokens caps the length
            // of each reply.
            var completionRequest = new CompletionRequest
            {
                Model = "gpt-4o-mini",
                Messages = new List<Message>
                {
                    new Message
                    {
                        Content = prompt,
                        Role = "system"
                    },
                    new Message
                    {
                        Content = chunk,
                        Role = "user"
                    }
                },
                MaxTokens = 5000
            };

            // The key is fetched once per chunk, so a missing key raises one warning per chunk and
            // adds empty text for each.
            string apiKey = OpenAIHelper.GetApiKey(out string keyRetrievalMessage);
            if (!string.IsNullOrEmpty(keyRetrievalMessage))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, keyRetrievalMessage);
                return "";
            }

            OpenAIHelper.CompletionResult res = OpenAIHelper.GetChatGptResponse(completionRequest, apiKey, 5, 0);

            return ProcessCompletionResponse(res);
        }
        /// <summary>
        /// Each failure case reports a distinct warning and returns an empty text instead of
        /// throwing, so one bad chunk does not abort the loop.
        /// </summary>
        public string ProcessCompletionResponse(AI.OpenAI.OpenAIHelper.CompletionResult result)
        {
            if (!result.IsSuccess || result.Response == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Completion request failed.");
                return "";
            }

            CompletionResponse completionResponse = result.Response; // Direct access to Response
            if (completionResponse == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No response data available.");
                return "";
            }

            // A response with no choices would make Choices[0] throw, so it is caught here and
            // returns empty text.
            if (completionResponse.Choices == null || !completionResponse.Choices.Any())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Response contains no choices.");
                return "";
            }

            // Assuming the first choice is what we want to process
            return completionResponse.Choices[0].Message.Content.ToString();
        }
        protected override System.Drawing.Bitmap Icon => ai_assistants_gh.Properties.Resources.rag_prep;
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid => new Guid("e9b61862-e6c7-4bcb-8dbb-8b249f3a0aca");
    }
}
