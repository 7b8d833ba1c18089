/*
 * Defines the JSON shapes of chat completion and embeddings requests and replies, mapped by
 * System.Text.Json property names, and a static helper that sends them over HTTP. OpenAIHelper
 * holds shared static state: the cached API key, plus a request count and last request date that
 * limit trial key use per month and persist in a user environment variable. Streamed chat goes
 * through GetChatGptStreamAsync, which hands back an open reader, while whole replies go through
 * Post, used by GetChatGptResponse and GetEmbeddings. Both paths ask StatusError whether a failed
 * status ends the call or is retried by recursion. InitializeUsageStats should run before
 * CanMakeRequest, or the count starts at zero.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AI.OpenAI
{
    #region ChatGPT

    /// <summary>
    /// Body of a chat completion request. Null properties are left out of the JSON, because both
    /// senders serialize with null values ignored, so only fields that are set reach the service.
    /// </summary>
    public class CompletionRequest
    {
        [JsonPropertyName("model")] public string Model { get; set; }
        [JsonPropertyName("messages")] public List<Message> Messages { get; set; }
        [JsonPropertyName("max_tokens")] public int? MaxTokens { get; set; }
        [JsonPropertyName("tools")] public List<Tool> Tools { get; set; }
        [JsonPropertyName("tool_choice")] public string ToolChoice { get; set; }
        [JsonPropertyName("stream")] public bool? Stream { get; set; }
    }

    /// <summary>
    /// One chat message, raising PropertyChanged when Role or Content changes so bound views can
    /// refresh.
    /// </summary>
    public class Message : INotifyPropertyChanged
    {
        #region Private fields

        private string _role;
        private object _content;

        #endregion

        [JsonPropertyName("role")]
        public string Role
        {
            get { return _role; }
            set
            {
                // The ordinal comparison treats "User" and "user" as different, so changing only
                // the case still raises the event.
                if (String.Equals(_role, value, StringComparison.Ordinal)) return;
                _role = value;
                OnPropertyChanged(nameof(Role));
            }

        }
        /// <summary>
        /// This holds a string, or a list of ImageContentItem for a user message with an image.
        /// </summary>
        [JsonPropertyName("content")]
        public object Content
        {
            get { return _content; }
            set
            {
                // The static Equals compares strings by value but lists by reference, so assigning
                // a new list with the same items still raises the event.
                if (Equals(_content, value)) return;
                _content = value; OnPropertyChanged(nameof(Content));
            }
        }
        /// <summary>
        /// Serialized under the JSON field "name".
        /// </summary>
        [JsonPropertyName("name")] public string FunctionName { get; set; }
        /// <summary>
        /// Pairs a tool reply message with the id of the call it answers, while ToolCalls carries
        /// the calls in a model message.
        /// </summary>
        [JsonPropertyName("tool_call_id")] public string ToolCallID { get; set; }
        [JsonPropertyName("tool_calls")] public List<ToolCall> ToolCalls { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    /// <summary>
    /// One item of a content list, where Type says whether Text or ImageURL holds the payload.
    /// </summary>
    public class ImageContentItem
    {
        [JsonPropertyName("type")] public string Type { get; set; }
        [JsonPropertyName("text")] public string Text { get; set; }
        [JsonPropertyName("image_url")] public ImageURL ImageURL { get; set; }
    }

    public class ImageURL
    {
        [JsonPropertyName("url")] public string URL { get; set; }
    }

    /// <summary>
    /// A call the model asks for, found in a whole reply's message or in a streamed delta.
    /// </summary>
    public class ToolCall
    {
        [JsonPropertyName("id")] public string ID { get; set; }
        [JsonPropertyName("type")] public string Type { get; set; }
        [JsonPropertyName("function")] public ReturnedFunction ReturnedFunction { get; set; }
    }

    public class ReturnedFunction
    {
        [JsonPropertyName("name")] public string Name { get; set; }
        /// <summary>
        /// Holds the arguments as a string of JSON text, so the caller parses it a second time.
        /// </summary>
        [JsonPropertyName("arguments")] public string Arguments { get; set; }
    }

    /// <summary>
    /// Describes one callable function offered to the model in CompletionRequest.Tools.
    /// </summary>
    public class Tool
    {
        [JsonPropertyName("type")] public string Type { get; set; }
        [JsonPropertyName("function")] public Function Function { get; set; }
    }

    public class Function
    {
        [JsonPropertyName("name")] public string Name { get; set; }
        [JsonPropertyName("description")] public string Description { get; set; }
        [JsonPropertyName("parameters")] public Parameter Parameters { get; set; }
    }

    /// <summary>
    /// Schema of the function's arguments: Properties maps each argument name to its schema, and
    /// Required lists names that must be present.
    /// </summary>
    public class Parameter
    {
        [JsonPropertyName("type")] public string Type { get; set; }
        [JsonPropertyName("properties")] public Dictionary<string, Property> Properties { get; set; }
        [JsonPropertyName("required")] public List<string> Required { get; set; }
    }

    /// <summary>
    /// Schema of one argument. It nests through Items to describe array elements, and the nullable
    /// item counts are omitted unless set.
    /// </summary>
    public class Property
    {
        [JsonPropertyName("type")] public string Type { get; set; }
        [JsonPropertyName("description")] public string Description { get; set; }
        [JsonPropertyName("enum")] public List<string> Enum { get; set; }
        [JsonPropertyName("range")] public Dictionary<string, double> Range { get; set; }
        [JsonPropertyName("items")] public Property Items { get; set; }
        [JsonPropertyName("maxItems")] public int? MaxItems { get; set; }
        [JsonPropertyName("minItems")] public int? MinItems { get; set; }
    }

    /// <summary>
    /// Reply body. A whole reply fills Message in each choice, while a streamed chunk fills
    /// DeltaContent instead.
    /// </summary>
    public class CompletionResponse
    {
        [JsonPropertyName("choices")] public List<ChatGPTChoice> Choices { get; set; }
        [JsonPropertyName("usage")] public ChatGPTUsage Usage { get; set; }

    }
    /// <summary>
    /// The piece of a message carried by one streamed chunk.
    /// </summary>
    public class Delta
    {
        [JsonPropertyName("content")] public string Content{get;set;}
        [JsonPropertyName("tool_calls")] public List<ToolCall> ToolCalls { get; set; }
    }

    public class ChatGPTUsage
    {
        [JsonPropertyName("prompt_tokens")] public int PromptTokens { get; set; }

        [JsonPropertyName("completion_tokens")] public int CompletionTokens { get; set; }

        [JsonPropertyName("total_tokens")] public int TotalTokens { get; set; }
    }

    [DebuggerDisplay("Text = {Text}")]
    public class ChatGPTChoice
    {
        [JsonPropertyName("message")] public Message Message { get; set; }
        [JsonPropertyName("index")] public int? Index {get; set;}
        [JsonPropertyName("finish_reason")] public string FinishReason { get; set; }
        [JsonPropertyName("delta")] public Delta DeltaContent { get; set; }
    }

    #endregion

    /// <summary>
    /// Shape of an error reply body, whose message field holds the error text.
    /// </summary>
    public class RootObject
    {
        [JsonPropertyName("error")] public Error Error { get; set; }
    }

    public class Error
    {
        [JsonPropertyName("message")] public string Message { get; set; }
    }

    public class EmbeddingsResponse
    {
        [JsonPropertyName("data")] public List<EmbeddingData> Data { get; set; }
    }

    /// <summary>
    /// One vector per input text. CalculateDocumentEmbeddings sends one text per request and reads
    /// only the first entry.
    /// </summary>
    public class EmbeddingData
    {
        [JsonPropertyName("embedding")] public List<float> Embedding { get; set; }
    }

  
    #region OpenAIHelper
    /// <summary>
    /// All members are static, so the cached key and usage counters are shared by every caller in
    /// the process.
    /// </summary>
    public static class OpenAIHelper
    {
        private static string _cachedApiKey;
        /// <summary>
        /// Number of trial key requests in the current calendar month, compared against the limit
        /// in CanMakeRequest.
        /// </summary>
        private static int _requestCount;
        private static DateTime _lastRequestDate;
        /// <summary>
        /// Compared with the cached key by TrialAPIKeyInUse and with the passed key in Post.
        /// </summary>
        private static string _trialApiKey = "<TRIAL_API_KEY>";
        /// <summary>
        /// Returns null when the variable is unset, and an empty string with errorMessage filled
        /// when reading throws, so callers test with IsNullOrEmpty. A trial key set by
        /// LoadTrialApiKey keeps being returned, because the cache is then not empty.
        /// </summary>
        public static string GetApiKey(out string errorMessage)
        {
            errorMessage = "";
            try
            {
                // The key is read from the user-level environment variable only while the cache is
                // empty. ClearApiKey therefore forces a fresh read on the next call. Where there is
                // no user-level environment (not Windows), the process variable of the same name is
                // read instead.
                if (string.IsNullOrEmpty(_cachedApiKey))
                {
                    _cachedApiKey = System.Environment.GetEnvironmentVariable("OPENAI_API_KEY_RHINO", EnvironmentVariableTarget.User);
                    if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    {
                        _cachedApiKey = System.Environment.GetEnvironmentVariable("OPENAI_API_KEY_RHINO");
                    }
                }
                return _cachedApiKey;
            }
            catch (Exception ex)
            {
                errorMessage = "Error rturning API key: " + ex.Message;
                return "";
            }
        }

        /// <summary>
        /// This is the service's address from the setting OPENAI_BASE_URL. Without the setting it is
        /// the public service.
        /// </summary>
        public static string BaseUrl
        {
            get
            {
                // Read on every access. The trailing slash is trimmed so that a setting ending in
                // "/v1/" does not give a double slash when a path such as "/models" is appended.
                return (Environment.GetEnvironmentVariable("OPENAI_BASE_URL") ?? "https://api.openai.com/v1").TrimEnd('/');
            }
        }

        private const string PluginTitle = "ai assistants";

        #region API Key
        /// <summary>
        /// Emptying the cache makes the next GetApiKey read the environment again.
        /// </summary>
        public static void ClearApiKey()
        {
            _cachedApiKey = "";
        }

        /// <summary>
        /// Replaces any cached key, and GetApiKey returns it until ClearApiKey runs.
        /// </summary>
        public static void LoadTrialApiKey()
        {
            _cachedApiKey = _trialApiKey;
        }

        public static bool TrialAPIKeyInUse()
        {
            return _cachedApiKey == _trialApiKey;
        }
        #endregion

        #region Usage Statistics

        public static readonly List<string> ModelIdentifiers = new List<string> {"gpt-4o-mini", "gpt-4o", "gpt-4-turbo" };

        /// <summary>
        /// User-level variable holding the count and date as "count|yyyy-MM-dd".
        /// </summary>
        private static readonly string EnvVarKey = "OPENAI_USAGE_STATS";

        /// <summary>
        /// Splits the stored text on '|'. For a count of 3 and a date, parts are "3" and the date
        /// text. Text without exactly two parts is skipped and leaves the current values, while
        /// text that fails to parse is reported through errorMessage.
        /// </summary>
        public static void InitializeUsageStats(out string errorMessage)
        {
            errorMessage = "";
            try
            {
                string statsString = Environment.GetEnvironmentVariable(EnvVarKey, EnvironmentVariableTarget.User);
                if (!string.IsNullOrEmpty(statsString))
                {
                    var parts = statsString.Split('|');
                    if (parts.Length == 2)
                    {
                        _requestCount = int.Parse(parts[0]);
                        _lastRequestDate = DateTime.Parse(parts[1]);
                        // A date from an earlier month resets the loaded count at once.
                        ResetMonthlyUsageIfNeeded();
                    }
                }
                else
                {
                    // Starts a fresh count, which is not written back until SaveUsageStats runs.
                    _requestCount = 0;
                    _lastRequestDate = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                errorMessage = "Error initializing user stats: " + ex.Message;
            }
        }

        /// <summary>
        /// Month and year are both compared, so the same month in another year also resets. Errors
        /// are shown in a Rhino dialog, because callers get no error value.
        /// </summary>
        private static void ResetMonthlyUsageIfNeeded()
        {
            try
            {
                if (DateTime.Now.Month != _lastRequestDate.Month || DateTime.Now.Year != _lastRequestDate.Year)
                {
                    _requestCount = 0;
                    _lastRequestDate = DateTime.Now;
                    // The reset is saved at once, so a restart in the same month does not reload
                    // the old count.
                    SaveUsageStats(out string errorMessage);
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        Rhino.UI.Dialogs.ShowMessage(errorMessage, PluginTitle);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = "Error resetting user stats: " + ex.Message;
                Rhino.UI.Dialogs.ShowMessage(message, PluginTitle);
            }
        }

        public static void SaveUsageStats(out string errorMessage)
        {
            errorMessage = "";
            try
            {
                // Only the date is kept. On reload it parses to midnight, which is enough for the
                // month and year comparison.
                string statsString = $"{_requestCount}|{_lastRequestDate:yyyy-MM-dd}";
                Environment.SetEnvironmentVariable(EnvVarKey, statsString, EnvironmentVariableTarget.User);
            }
            catch (Exception ex)
            {
                errorMessage = "Error saving user stats: " + ex.Message;
            }
        }

        /// <summary>
        /// Allows 10 trial requests per calendar month: counts 0 to 9 pass, and after the tenth
        /// increment it returns false until the month changes.
        /// </summary>
        public static bool CanMakeRequest()
        {
            ResetMonthlyUsageIfNeeded();
            return _requestCount < 10;
        }

        /// <summary>
        /// Changes only the in-memory count, so SaveUsageStats is needed to keep it across
        /// restarts.
        /// </summary>
        public static void IncrementRequestCount()
        {
            _requestCount++;
        }
        #endregion

        public delegate void DataReceivedCallback(CompletionResponse data);
        /// <summary>
        /// Checks run in a fixed order: key present, trial key rules, retry limit, then sending.
        /// fileName matters only for the trial key gate. On success, the caller owns the returned
        /// reader and its open response stream.
        /// </summary>
        public static async Task<StreamResult> GetChatGptStreamAsync(CompletionRequest request, string fileName, int max_retry = 5, int retry_counter = 0)
        {

            try
            {
                var apiKey = GetApiKey(out string keyError);

                if (string.IsNullOrEmpty(apiKey))
                {
                    // An unset key with no read error gets the message pointing to the settings
                    // tab.
                    return new StreamResult { IsSuccess = false, ErrorMessage = string.IsNullOrEmpty(keyError) ? "Please provide an API key in the 'GPT Settings' tab." : keyError };
                }

                if (TrialAPIKeyInUse())
                {
                    if (string.IsNullOrEmpty(fileName))
                    {
                        return new StreamResult { IsSuccess = false, ErrorMessage = TrialKeyWithoutAssistant };
                    }

                    // CanMakeRequest may reset and save a count from an earlier month before
                    // comparing.
                    if (!CanMakeRequest())
                    {
                        return new StreamResult { IsSuccess = false, ErrorMessage = "Monthly usage of the trial key exceeded. Please provide an own API key in the 'GPT Settings' tab." };
                    }

                }

                // Checked after the key rules, so a trial key without a file fails with that
                // message even on a retry.
                if (retry_counter >= max_retry)
                {
                    return new StreamResult { IsSuccess = false, ErrorMessage = "Maximum retry attempts exceeded." };
                }

                // Leaves null properties out, so unset options such as MaxTokens are not sent as
                // JSON nulls.
                var serializeOptions = new JsonSerializerOptions
                {
                    IgnoreNullValues = true,
                };
                // The handler is not disposed with the client: the caller reads the streamed reply
                // through its connection after this returns.
                using (var httpClient = new HttpClient(new HttpClientHandler(), false))
                {
                    var httpReq = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "/chat/completions")
                    {
                        Headers =
                        {

                            { "Authorization", "Bearer " + apiKey}
                        },
                        Content = new StringContent(System.Text.Json.JsonSerializer.
                        Serialize(request, serializeOptions), Encoding.UTF8, "application/json")
                    };
                    // Reads the serialized body back and prints it indented to the console. The
                    // string content is buffered, so reading it does not prevent sending it.
                    var jsonString = await httpReq.Content.ReadAsStringAsync();
                    var json = JObject.Parse(jsonString).ToString(Formatting.Indented);
                    Console.WriteLine(json);

                    // Returns once the headers arrive, so the body can be read as it streams
                    // instead of being buffered whole.
                    var responseMessage = await httpClient.SendAsync(httpReq, HttpCompletionOption.ResponseHeadersRead);

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        var stream = await responseMessage.Content.ReadAsStreamAsync();
                        var streamReader = new StreamReader(stream, Encoding.UTF8);

                        return new StreamResult() { Stream = streamReader, IsSuccess = true };
                    }
                    string statusError = StatusError(responseMessage, max_retry, retry_counter);
                    if (statusError != null)
                    {
                        return new StreamResult { IsSuccess = false, ErrorMessage = statusError };
                    }
                    // Any status not handled there, including a 429 before the last attempt,
                    // retries by recursion with the counter raised by one. With the default
                    // max_retry of 5, calls run with counters 0 to 4, and a sixth call at counter
                    // 5 returns the retry-exceeded result.
                    return await GetChatGptStreamAsync(request, fileName, max_retry, retry_counter + 1);
                }
            }
            catch (Exception ex)
            {
                return new StreamResult { IsSuccess = false, ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// This returns the error of a failed status that is not retried. A status that is retried
        /// returns null.
        /// </summary>
        private static string StatusError(HttpResponseMessage responseMessage, int max_retry, int retry_counter)
        {
            if (responseMessage.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                return $"Connection failed. Check validity of API key and limit of trial key.";
            }
            else if (responseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest) //400
            {
                return $"{responseMessage.ReasonPhrase}. The API is unable to process the request likely due to an issue with the syntax or structure of the request.";
            }
            else if (responseMessage.StatusCode == (System.Net.HttpStatusCode)429 && (retry_counter + 1) == max_retry)
            {
                return $"{responseMessage.ReasonPhrase} This error may ba caused by lack of funding.";
            }
            return null;
        }

        /// <summary>
        /// Shared by the stream gate and Post, which both refuse the trial key when no assistant is
        /// attached.
        /// </summary>
        private const string TrialKeyWithoutAssistant = "The trial API key is only valid when an AI assistant is provided. Please load a valid file in the 'Grasshopper' tab.";

        /// <summary>
        /// Stream is set only when IsSuccess is true, and ErrorMessage only when it is false.
        /// </summary>
        public class StreamResult
        {
            public StreamReader Stream { get; set; }
            public bool IsSuccess { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Post fills only IsSuccess or ErrorMessage. Its callers then set Response or Embeddings,
        /// depending on the endpoint.
        /// </summary>
        public class CompletionResult
        {
            public bool IsSuccess { get; set; }
            public CompletionResponse Response { get; set; }
            public EmbeddingsResponse Embeddings { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// This reads a completion whole. The statuses and retries are handled as in the stream.
        /// </summary>
        public static CompletionResult GetChatGptResponse(CompletionRequest request, string apiKey, int max_retry = 5, int retry_counter = 0)
        {
            var result = Post("/chat/completions", request, apiKey, max_retry, retry_counter, out string json);
            if (result.IsSuccess)
            {
                result.Response = System.Text.Json.JsonSerializer.Deserialize<CompletionResponse>(json);
            }
            return result;
        }

        /// <summary>
        /// This returns the embedding of one text from the text-embedding-ada-002 model.
        /// </summary>
        public static CompletionResult GetEmbeddings(string text, string apiKey)
        {
            // The anonymous object's lowercase property names become the JSON field names, and the
            // retry defaults are fixed at 5 attempts from counter 0.
            var result = Post("/embeddings", new { model = "text-embedding-ada-002", input = text }, apiKey, 5, 0, out string json);
            if (result.IsSuccess)
            {
                result.Embeddings = System.Text.Json.JsonSerializer.Deserialize<EmbeddingsResponse>(json);
            }
            return result;
        }

        /// <summary>
        /// This returns a JSON array with one embedding per chunk. A failed request throws, so
        /// nothing is stored.
        /// </summary>
        public static string CalculateDocumentEmbeddings(List<string> chunks, string apiKey)
        {
            var embeddings = new List<List<float>>();
            foreach (var chunk in chunks)
            {
                var result = GetEmbeddings(chunk, apiKey);
                if (!result.IsSuccess || result.Embeddings?.Data == null || result.Embeddings.Data.Count == 0)
                {
                    // A successful reply with no data has no ErrorMessage, so the fallback text is
                    // used.
                    throw new Exception(result.ErrorMessage ?? "No embedding returned.");
                }
                embeddings.Add(result.Embeddings.Data[0].Embedding);
            }
            return System.Text.Json.JsonSerializer.Serialize(embeddings);
        }

        /// <summary>
        /// Vectors of different lengths, empty vectors and zero vectors have a similarity of 0.
        /// </summary>
        public static double ComputeCosineSimilarity(List<double> vectorA, List<double> vectorB)
        {
            // Only vectorA's count is tested for zero, which suffices because unequal counts
            // already return 0.
            if (vectorA == null || vectorB == null || vectorA.Count == 0 || vectorA.Count != vectorB.Count)
            {
                return 0;
            }
            double dot = 0;
            double normA = 0;
            double normB = 0;
            for (int i = 0; i < vectorA.Count; i++)
            {
                dot += vectorA[i] * vectorB[i];
                normA += vectorA[i] * vectorA[i];
                normB += vectorB[i] * vectorB[i];
            }
            // Prevents division by zero when either vector is all zeros.
            if (normA == 0 || normB == 0)
            {
                return 0;
            }
            return dot / (Math.Sqrt(normA) * Math.Sqrt(normB));
        }

        /// <summary>
        /// This posts a request and reads the reply whole. The trial key is refused here, since it is
        /// only valid for an attached AI assistant. The statuses are handled as in the stream.
        /// </summary>
        private static CompletionResult Post(string path, object body, string apiKey, int max_retry, int retry_counter, out string json)
        {
            json = null;
            // Tested before the retry limit, so the trial key is refused on the first attempt.
            if (apiKey == _trialApiKey)
            {
                return new CompletionResult { IsSuccess = false, ErrorMessage = TrialKeyWithoutAssistant };
            }
            if (retry_counter >= max_retry)
            {
                return new CompletionResult { IsSuccess = false, ErrorMessage = "Maximum retry attempts exceeded." };
            }
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
                    var content = new StringContent(System.Text.Json.JsonSerializer.Serialize(body, new JsonSerializerOptions { IgnoreNullValues = true }), Encoding.UTF8, "application/json");
                    var responseMessage = httpClient.PostAsync(BaseUrl + path, content).Result;
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        // json is set only here, so it stays null for every failed result.
                        json = responseMessage.Content.ReadAsStringAsync().Result;
                        return new CompletionResult { IsSuccess = true };
                    }
                    string statusError = StatusError(responseMessage, max_retry, retry_counter);
                    if (statusError != null)
                    {
                        return new CompletionResult { IsSuccess = false, ErrorMessage = statusError };
                    }
                }
            }
            catch (Exception ex)
            {
                return new CompletionResult { IsSuccess = false, ErrorMessage = ex.Message };
            }
            // Reached only when StatusError returns null for a failed status, after the using
            // block has disposed the client. The recursion raises the counter until the limit
            // check above stops it.
            return Post(path, body, apiKey, max_retry, retry_counter + 1, out json);
        }

        /// <summary>
        /// Lists the models to test the key. It returns true on success and false on 401 without a
        /// message. Other statuses and HttpRequestException show a Rhino dialog and return false,
        /// while other exception types are not caught here.
        /// </summary>
        public static async Task<bool> CheckOpenAIApiKey(string apiKey)
        {
            string url = BaseUrl + "/models";

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", apiKey);

                try
                {
                    var response = await httpClient.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        return false;
                    }
                    else
                    {
                        string message = $"Error: Received HTTP {response.StatusCode} - {response.ReasonPhrase}";
                        Rhino.UI.Dialogs.ShowMessage(message, PluginTitle);
                        return false;
                    }
                }
                catch (HttpRequestException ex)
                {
                    string message = $"Error checking API key: {ex.Message}";
                    Rhino.UI.Dialogs.ShowMessage(message, PluginTitle);
                    return false;
                }
            }
        }
    }
    #endregion
}
