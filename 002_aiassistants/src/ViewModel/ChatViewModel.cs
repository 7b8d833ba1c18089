/*
 * Drives a WPF chat panel inside Rhino that sends a conversation to the OpenAI chat API and lets
 * the model call functions exposed by a loaded Grasshopper definition. Two histories are kept.
 * Messages is what the view shows, while _all_messages is the full request history, holding the
 * system instruction first plus the tool-call and tool-result entries the view never shows.
 * SendMessageWithFunctions streams the reply, and when the stream ends with a tool call it runs
 * the Grasshopper script, stores the result in the function fields and calls itself to send that
 * result back. Opening a file fills shared GHDocument state and resets the chat; releasing it
 * restores the Grasshopper editor, solver and preview mode. Voice input records to a wave file,
 * transcribes it and feeds the text through the same send path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.IO.Compression;
using System.IO;
using System.Text.Json;
using System.Text;
using AI.OpenAI;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.Timers;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Net.Http;
using Grasshopper.Kernel;
using NAudio.Wave;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using Rhino.DocObjects.Tables;
using Grasshopper;
using Rhino.DocObjects;

using AI;
using ai_assistants.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

using Grasshopper.Plugin;
using System.Runtime;

namespace ai_assistants.ViewModel
{
    [Serializable]
    public class ChatViewModel : BaseViewModel, INotifyPropertyChanged
    {
        #region Values
        private string _userInput;
        private bool _isRecording;
        /// <summary>
        /// Conversation shown in the chat view. It holds only user entries and visible assistant
        /// replies, never system, tool-call or tool-result entries.
        /// </summary>
        private ObservableCollection<ChatMessage> _messages = new ObservableCollection<ChatMessage>();
        int _selectedTabIndex;
        private ObservableCollection<ChatMessage> _filteredMessages = new ObservableCollection<ChatMessage>();
        private bool _isUiEnabled = true;
        /// <summary>
        /// Full history converted into every request. When an instruction is set, index 0 is its
        /// system message, which _update_instruction overwrites in place. Streamed assistant
        /// replies are the same instances as those in Messages, so content updates show in both.
        /// </summary>
        private List<ChatMessage> _all_messages = new List<ChatMessage>();
        private string _currentImagePath;
        private RelayCommand _refreshChatCommand;
        private RelayCommand _sendMessageCommand;
        private RelayCommand _startRecordingCommand;
        private RelayCommand _toggleRecordingCommand;
        private RelayCommand _browseFileCommand;
        private RelayCommand _releaseFileCommand;
        private RelayCommand _openHelpUrlCommand;
        private RelayCommand _openPublicAccessVideoCommand;
        private RelayCommand _openReferencesCommand;
        private RelayCommand _openLicenseLinkCommand;
        public RelayCommand RefreshChatCommand
        {
            get => _refreshChatCommand;
            set
            {
                if (Equals(_refreshChatCommand, value))
                    return;
                _refreshChatCommand = value;
                OnPropertyChanged(nameof(RefreshChatCommand));
            }
        }
        public RelayCommand SendMessageCommand
        {
            get => _sendMessageCommand;
            set
            {
                if (Equals(_sendMessageCommand, value))
                    return;
                _sendMessageCommand = value;
                OnPropertyChanged(nameof(SendMessageCommand));
            }
        }
        public RelayCommand StartRecordingCommand
        {
            get => _startRecordingCommand;
            set
            {
                if (Equals(_startRecordingCommand, value))
                    return;
                _startRecordingCommand = value;
                OnPropertyChanged(nameof(StartRecordingCommand));
            }
        }
        public RelayCommand ToggleRecordingCommand
        {
            get => _toggleRecordingCommand;
            set
            {
                if (Equals(_toggleRecordingCommand, value))
                    return;
                _toggleRecordingCommand = value;
                OnPropertyChanged(nameof(ToggleRecordingCommand));
            }
        }
        public RelayCommand BrowseFileCommand
        {
            get => _browseFileCommand;
            private set
            {
                if (Equals(_browseFileCommand, value))
                    return;
                _browseFileCommand = value;
                OnPropertyChanged(nameof(BrowseFileCommand));
            }
        }
        public RelayCommand ReleaseFileCommand
        {
            get => _releaseFileCommand;
            private set
            {
                if (Equals(_releaseFileCommand, value))
                    return;
                _releaseFileCommand = value;
                OnPropertyChanged(nameof(ReleaseFileCommand));
            }
        }
        public RelayCommand SaveApiKeyCommand { get; }
        public RelayCommand DeleteApiKeyCommand { get; }
        public RelayCommand OpenHelpUrlCommand
        {
            get => _openHelpUrlCommand;
            private set
            {
                if (Equals(_openHelpUrlCommand, value))
                    return;
                _openHelpUrlCommand = value;
                OnPropertyChanged(nameof(OpenHelpUrlCommand));
            }
        }
        public RelayCommand OpenPublicAccessVideoCommand
        {
            get => _openPublicAccessVideoCommand;
            private set
            {
                if (Equals(_openPublicAccessVideoCommand, value))
                    return;
                _openPublicAccessVideoCommand = value;
                OnPropertyChanged(nameof(OpenPublicAccessVideoCommand));
            }
        }
        public RelayCommand OpenReferencesCommand
        {
            get => _openReferencesCommand;
            private set
            {
                if (Equals(_openReferencesCommand, value))
                    return;
                _openReferencesCommand = value;
                OnPropertyChanged(nameof(OpenReferencesCommand));
            }
        }
        public RelayCommand OpenLicenseLinkCommand
        {
            get => _openLicenseLinkCommand;
            private set
            {
                if (Equals(_openLicenseLinkCommand, value))
                    return;
                _openLicenseLinkCommand = value;
                OnPropertyChanged(nameof(OpenLicenseLinkCommand));
            }
        }

        private string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        /// <summary>
        /// Next number used to build IMG keys in ProcessReceivedMessage. The finally block of
        /// SendMessageWithFunctions sets it back to 1, so numbering restarts with each send.
        /// </summary>
        private int imageCounter = 1;

        //auto-gpt values
        private int _currentFragmentIndex = 0;
        private List<string> _fragmentsToType;
        private DispatcherTimer _chatTypingTimer;
        private ChatMessage _currentChatMessage;

        /// <summary>
        /// Set after a tool call so that the next SendMessageWithFunctions call takes the
        /// tool-result branch and requests a text-only answer.
        /// </summary>
        private bool _isFunctionResult = false;
        /// <summary>
        /// Result text, function name and call ID of the last tool call, carried from the streaming
        /// loop into the recursive call that sends them back as a Function message.
        /// </summary>
        private string _functionResult = "";
        private string _functionName = "";
        private string _functionCallID = "";
        /// <summary>
        /// New instruction returned by the last tool call. It is applied to _all_messages[0] at the
        /// start of the next send and then cleared.
        /// </summary>
        private string _instructionToUpdate = "";
        private bool auto_gpt = false;
        /// <summary>
        /// When true, a send proceeds even without input or tool result, and streamed text deltas
        /// are not shown. It is cleared once a tool call completes.
        /// </summary>
        private bool check_if_function_call_required = false;
        

        /// <summary>
        /// Created on each recording start and kept so the second toggle can stop it and transcribe
        /// the same file.
        /// </summary>
        private AudioService _audioService;

        /// <summary>
        /// Path of the wave file the recording is written to and later read back for transcription.
        /// </summary>
        private string _resource_file;
        private ImageSource _openFileIcon;
        private ImageSource _releaseFileIcon;
        private ImageSource _saveFileIcon;
        private ImageSource _deleteFileIcon;
        private ImageSource _helpIcon;
        private ImageSource _logoPath;
        private string _apiKeyDisplay;
        /// <summary>
        /// Index into OpenAIHelper.ModelIdentifiers; GPTModel resolves it to the model name sent
        /// with each request.
        /// </summary>
        private int _selectedModelIndex;
        #endregion
        #region Constructors
        /// <summary>
        /// Icons and the API key are loaded before usage stats are initialised. deleteAllImages
        /// empties the images folder left from an earlier session. Any failure is reported in one
        /// dialog, and the commands created before it stay usable.
        /// </summary>
        public ChatViewModel()
        {
            try
            {
                RefreshChatCommand = new RelayCommand(ClearChat);
                // The returned task is discarded; SendMessageWithFunctions catches its own
                // exceptions and turns them into chat messages.
                SendMessageCommand = new RelayCommand(() => _ = SendMessageWithFunctions());
                ToggleRecordingCommand = new RelayCommand(ToggleRecording);
                BrowseFileCommand = new RelayCommand(OpenFileDialog);
                ReleaseFileCommand = new RelayCommand(ReleaseFile);
                SaveApiKeyCommand = new RelayCommand(SaveApiKey);
                DeleteApiKeyCommand = new RelayCommand(DeleteApiKey);
                OpenHelpUrlCommand = new RelayCommand(OpenHelpUrl);
                OpenPublicAccessVideoCommand = new RelayCommand(() => OpenUrl("https://youtu.be/DfLFZNS31H0?si=fMPJyksgy8tIk1lb"));
                OpenReferencesCommand = new RelayCommand(() => OpenUrl("https://www.welmerel.com/referenzen/index.html.en"));
                OpenLicenseLinkCommand = new RelayCommand(() => OpenUrl("https://creativecommons.org/licenses/by/4.0/"));
                LoadIcons();
                LoadApiKey();
                deleteAllImages();
                // Usage stats are only initialised under the trial key, matching the request
                // counting done at the end of each successful stream.
                if (OpenAIHelper.TrialAPIKeyInUse())
                {
                    OpenAIHelper.InitializeUsageStats(out string resCorrect);
                }
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Error creaiting main ViewModel: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
            }
        }
        #endregion
        #region Property Change
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Messages
        /// <summary>
        /// The setter raises PropertyChanged even when the same instance is assigned, so bindings
        /// re-read the collection.
        /// </summary>
        public ObservableCollection<ChatMessage> Messages
        {
            get => _messages;
            set
            {
                if (_messages != value)
                {
                    _messages = value;
                }
                OnPropertyChanged(nameof(Messages));
            }
        }
        /// <summary>
        /// Same notify-always setter as Messages.
        /// </summary>
        public ObservableCollection<ChatMessage> FilteredMessages
        {
            get => _filteredMessages;
            set
            {
                if (_filteredMessages != value)
                {
                    _filteredMessages = value;
                }
                OnPropertyChanged(nameof(FilteredMessages));
            }
        }
        public string UserInput
        {
            get => _userInput;
            set
            {
                if (string.Equals(_userInput, value, StringComparison.Ordinal))
                    return;
                _userInput = value;
                OnPropertyChanged(nameof(UserInput));
            }
        }
        /// <summary>
        /// Also notifies MicrophoneToolTip and IsUiEnabled, because both getters read IsRecording.
        /// </summary>
        public bool IsRecording
        {
            get => _isRecording;
            set
            {
                if (_isRecording == value)
                    return;
                _isRecording = value;
                OnPropertyChanged(nameof(IsRecording));
                OnPropertyChanged(nameof(MicrophoneToolTip));
                OnPropertyChanged(nameof(IsUiEnabled));
            }
        }
        public string MicrophoneToolTip
        {
            get => IsRecording ? "Press again to stop recording" : "Press to start recording";
        }
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex != value)
                {
                    _selectedTabIndex = value;
                    OnPropertyChanged(nameof(SelectedTabIndex));
                }
            }
        }
        #endregion

        #region UI
        /// <summary>
        /// Reports false while recording whatever the stored flag says. The stored value takes
        /// effect again once recording stops.
        /// </summary>
        public bool IsUiEnabled 
        {
            get
            {
                if (IsRecording)
                    return false;

                return _isUiEnabled;
            }
            set
            {
                if (_isUiEnabled == value)
                    return;
                _isUiEnabled = value;
                OnPropertyChanged(nameof(IsUiEnabled));
            }
        }
        /// <summary>
        /// Folder name below the roaming AppData "ai assistants" folder that deleteAllImages
        /// empties.
        /// </summary>
        public string images_subfolder
        {
            get => "images";
        }
        public string CurrentImagePath
        {
            get => _currentImagePath; 
            set
            {
                if (string.Equals(_currentImagePath, value, StringComparison.Ordinal))
                    return;
                _currentImagePath = value;
                OnPropertyChanged(nameof(CurrentImagePath));
            }
        }
        
        public ImageSource OpenFileIcon
        {
            get => _openFileIcon;
            set
            {
                if (Equals(_openFileIcon, value))
                    return;
                _openFileIcon = value;
                OnPropertyChanged(nameof(OpenFileIcon));
            }
        }
        public ImageSource ReleaseFileIcon
        {
            get => _releaseFileIcon;
            set
            {
                if (Equals(_releaseFileIcon, value))
                    return;
                _releaseFileIcon = value;
                OnPropertyChanged(nameof(ReleaseFileIcon));
            }
        }
        public ImageSource SaveIcon
        {
            get => _saveFileIcon;
            set
            {
                if (Equals(_saveFileIcon, value))
                    return;
                _saveFileIcon = value;
                OnPropertyChanged(nameof(SaveIcon));
            }
        }
        public ImageSource DeleteIcon
        {
            get => _deleteFileIcon;
            set
            {
                if (Equals(_deleteFileIcon, value))
                    return;
                _deleteFileIcon = value;
                OnPropertyChanged(nameof(DeleteIcon));
            }
        }
        public ImageSource HelpIcon
        {
            get => _helpIcon;
            set
            {
                if (Equals(_helpIcon, value))
                    return;
                _helpIcon = value;
                OnPropertyChanged(nameof(HelpIcon));
            }
        }
        public ImageSource LogoPath
        {
            get => _logoPath;
            set
            {
                if (Equals(_logoPath, value))
                    return;
                _logoPath = value;
                OnPropertyChanged(nameof(LogoPath));
            }
        }
        public string ApiKeyDisplay
        {
            get => _apiKeyDisplay;
            set
            {
                if (string.Equals(_apiKeyDisplay, value, StringComparison.Ordinal))
                    return;
                _apiKeyDisplay = value;
                OnPropertyChanged(nameof(ApiKeyDisplay));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Resets the history, keeping the current instruction. It resets the loaded Grasshopper
        /// script and re-enables input.
        /// </summary>
        public void ClearChat()
        {
            try
            {
                reset_chat();
                // An empty file name means no definition is loaded, so the script is reset only
                // when one is. A non-empty return string is error text.
                if (!string.IsNullOrEmpty(GHDocument.FileName))
                {
                    string resCorrect = Functions.ResetGrasshopperScript();
                    if(!string.IsNullOrEmpty(resCorrect))
                        Rhino.UI.Dialogs.ShowMessage("Error resetting Grasshopper file: " + resCorrect, GPTRhinocerosPlugIn.PluginTitle);
                }
                IsUiEnabled = true;
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Error clearing chat: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
            }
        }
        /// <summary>
        /// Clears both histories, then re-adds the current instruction. When an instruction is set,
        /// index 0 of _all_messages is again its system message.
        /// </summary>
        private void reset_chat()
        {
            Messages.Clear();
            _all_messages.Clear();
            _add_instruction();
        }
        /// <summary>
        /// Sends one request and streams the reply. The input is a user message when text or an
        /// image is given, a tool result when _isFunctionResult is set, or nothing when
        /// check_if_function_call_required forces a call. A tool call at the end of the stream runs
        /// the script, appends the call to the history and awaits a recursive call that sends the
        /// result. Errors become chat messages, and the finally block re-enables input.
        /// </summary>
        public async Task SendMessageWithFunctions()
        {
            try
            {
                IsUiEnabled = false;
                // A message with empty text but an attached image is still sent. The user entry is
                // added as two separate objects, one per history.
                if (!_isFunctionResult && (!string.IsNullOrWhiteSpace(UserInput) || !string.IsNullOrEmpty(CurrentImagePath)))
                {
                    _all_messages.Add(new ChatMessage() { Content = UserInput, Type = "User", ImagePath = CurrentImagePath });
                    Messages.Add(new ChatMessage() { Content = UserInput, Type = "User", ImagePath = CurrentImagePath });
                    UserInput = string.Empty;
                }
                else if (_isFunctionResult && !string.IsNullOrWhiteSpace(_functionResult))
                {
                    // The tool result goes to the request history only. Name and ToolCallID tie it
                    // to the assistant tool-call entry appended just before the recursive call.
                    _all_messages.Add(new ChatMessage() { Content = _functionResult, Type = "Function", Name=_functionName, ToolCallID = _functionCallID});
                }
                else if (!check_if_function_call_required)
                {
                    // Nothing to send. The finally block still runs, so the UI is re-enabled.
                    return;
                }

                // The replacement instruction produced by the previous tool call is applied only
                // now, before the next request is built, so the tool-call round itself still ran
                // under the old instruction and the request sending its result runs under the new.
                if (!string.IsNullOrEmpty(_instructionToUpdate))
                {
                    _update_instruction(_instructionToUpdate);
                    _instructionToUpdate = "";
                }

                // The whole history is converted on every call, so the request grows with the
                // conversation.
                var completionMessages = _all_messages.Select(x => x.ToChatGPTMessage()).ToList();

                // MaxTokens limits the length of one reply to 1024 tokens.
                var request = new CompletionRequest
                {
                    Model = GPTModel,
                    Messages = completionMessages,
                    MaxTokens = 1024,
                };

                // Check if GPTFunctions list is not empty before setting the Tools and ToolChoice
                request.Tools = GHDocument.GPTFunctions != null && GHDocument.GPTFunctions.Count > 0 ?
                                            GHDocument.GPTFunctions.Select(gptFunction => new Tool
                                            {
                                                Type = "function",
                                                Function = gptFunction
                                            }).ToList()
                                            : null;

                // "none" while sending a tool result, so the follow-up answers in text instead of
                // calling another tool. "auto" lets the model choose otherwise.
                request.ToolChoice = GHDocument.GPTFunctions != null ?
                                    (_isFunctionResult ? "none" : "auto"): null;

                // With streaming on, the reply arrives as server-sent event lines that the loop
                // below parses one by one.
                request.Stream = true;
                    
                // The function fields are cleared before awaiting, since their values are already
                // in the history. They only become set again if this stream ends in a new tool
                // call.
                _isFunctionResult = false;
                _functionResult = "";
                _functionName = "";
                _functionCallID = "";

                var result = await OpenAIHelper.GetChatGptStreamAsync(request, GHDocument.FileName);
            
                if (result.IsSuccess)
                {
                    var stream = result.Stream;
                    StringBuilder messageContentBuilder = new StringBuilder();
                    ChatMessage currentMessage = null;
                    StringBuilder functionCallArgumentsBuilder = new StringBuilder();
                    bool isFunctionCall = false;
                    string functionName = string.Empty;
                    string functionCallID = string.Empty;
                    
                    while (!stream.EndOfStream)
                    {
                        var line = await stream.ReadLineAsync();
                        // Blank keep-alive lines and the final [DONE] marker carry no JSON and are
                        // skipped.
                        if (string.IsNullOrWhiteSpace(line) || line.Contains("[DONE]"))
                            continue;

                        // After the "data: " prefix is removed, the rest of the line is one JSON
                        // chunk for CompletionResponse.
                        if (line.StartsWith("data: "))
                            line = line.Substring("data: ".Length);

                        var serverResponse = System.Text.Json.JsonSerializer.Deserialize<CompletionResponse>(line);
                        if (serverResponse?.Choices != null && serverResponse.Choices.Count > 0)
                        {
                            var choice = serverResponse.Choices[0];
                            // Text deltas are accumulated unless check_if_function_call_required
                            // suppresses visible text.
                            if (choice.DeltaContent?.Content != null && !string.IsNullOrEmpty(choice.DeltaContent.Content) && !check_if_function_call_required)
                            {
                                // On the first delta currentMessage is still null, so the text is
                                // only appended. Image paths are rewritten from the second delta
                                // on, once the message exists.
                                ProcessReceivedMessage(choice.DeltaContent.Content, ref messageContentBuilder, ref currentMessage);

                                // Runs on the UI thread because Messages is bound to the view. The
                                // first delta creates one message added to both histories; later
                                // deltas overwrite its Content with the whole accumulated text.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    if (currentMessage == null)
                                    {
                                        currentMessage = new ChatMessage
                                        {
                                            Content = messageContentBuilder.ToString(),
                                            Type = "chatgpt"
                                        };
                                        Messages.Add(currentMessage);
                                        _all_messages.Add(currentMessage);
                                    }
                                    else
                                    {
                                        currentMessage.Content = messageContentBuilder.ToString();
                                    }
                                }, DispatcherPriority.Background);
                            }

                            // Only the first tool call of a chunk is read. The first chunk
                            // supplies name and ID, and every chunk adds an argument fragment; for
                            // example, fragments {"x": and 3} build {"x":3}.
                            if (choice.DeltaContent.ToolCalls != null)
                            {
                                if (!isFunctionCall)
                                {
                                    isFunctionCall = true;
                                    functionName = choice.DeltaContent.ToolCalls[0].ReturnedFunction.Name;
                                    functionCallID = choice.DeltaContent.ToolCalls[0].ID;
                                }
                                functionCallArgumentsBuilder.Append(choice.DeltaContent.ToolCalls[0].ReturnedFunction.Arguments);
                            }

                            // The "tool_calls" finish reason marks the arguments as complete, so
                            // the script can run.
                            if (choice.FinishReason == "tool_calls")
                            {
                                isFunctionCall = false;
                                string fullFunctionCallArguments = functionCallArgumentsBuilder.ToString();
                                // Runs the named function with the JSON arguments. The result text
                                // comes back as the return value, and a replacement instruction
                                // comes back through the out parameter.
                                string functionCallResult = Functions.ExecuteGrasshopperScript(functionName, fullFunctionCallArguments, out string newInstruction);

                                // Not applied yet; the recursive call applies it before building
                                // its request.
                                _instructionToUpdate = newInstruction;

                                functionCallArgumentsBuilder.Clear();
                            
                                _functionResult = functionCallResult;
                                _functionName = functionName;
                                _functionCallID = functionCallID;
                                check_if_function_call_required = false;

                                // The assistant entry recording the call is appended before the
                                // result, so the follow-up history holds the call and then the
                                // result with the same ID.
                                _all_messages.Add(new ChatMessage
                                {
                                    Type = "chatgpt",
                                    ToolCall = new ToolCall 
                                    { 
                                        ID = functionCallID, 
                                        Type = "function", 
                                        ReturnedFunction = new ReturnedFunction { Name = functionName, Arguments = fullFunctionCallArguments } 
                                    }
                                });

                                // Makes the recursive call take the tool-result branch and send
                                // with ToolChoice "none".
                                _isFunctionResult = true; // preparing for function result

                                // The follow-up is awaited, so the outer finally re-enables the UI
                                // and resets the image counter only once it has been streamed.
                                await SendMessageWithFunctions();
                            
                                // Returning skips the trial request count for this stream; the
                                // recursive call counts its own stream when it ends normally.
                                return;
                            }
                        }
                    }
                    // Only a stream read to its end under the trial key is counted.
                    if (OpenAIHelper.TrialAPIKeyInUse())
                        OpenAIHelper.IncrementRequestCount();

                }
                else
                {
                    // A failed request shows its error text as an assistant reply, and that reply
                    // also enters the history.
                    var errorMessage = new ChatMessage { Content = result.ErrorMessage, Type = "chatgpt" };

                    Messages.Add(errorMessage);
                    _all_messages.Add(errorMessage);
                }
            }
            catch (Exception ex)
            {
                // Exceptions surface in the chat as assistant messages and are kept in the history
                // sent with later requests.
                var chatMessage = new ChatMessage { Content = ex.Message, Type = "chatgpt" };
                _isFunctionResult = false;
                Messages.Add(chatMessage);
                _all_messages.Add(chatMessage);
            }
            finally
            {
                // Also runs after the recursive call returns, resetting the flag, input state and
                // image numbering for the next send.
                _isFunctionResult = false;
                IsUiEnabled = true;
                imageCounter = 1;
            }
        }
        /// <summary>
        /// Appends the delta and replaces each Windows image path in the accumulated text with a
        /// short key recorded in currentMessage.Images. For example, with imageCounter 1, "see
        /// C:\img\a.png" becomes "see IMG1" with entry {IMG1, C:\img\a.png}. The caller ignores the
        /// return value and uses the changed builder. A null builder returns the delta unchanged.
        /// </summary>
        private string ProcessReceivedMessage(string message, ref StringBuilder messageContentBuilder, ref ChatMessage currentMessage)
        {
            if (messageContentBuilder == null)
                return message;

            messageContentBuilder.Append(message);
            var accumulatedContent = messageContentBuilder.ToString();

            // Matches a drive letter and backslash, folder names without characters illegal in
            // file names, and a file ending in jpg, jpeg, png, bmp or gif, case-insensitive.
            Regex imagePathRegex = new Regex(@"[a-zA-Z]:\\(?:[^\\/:*?""<>|\r\n]+\\)*[^\\/:*?""<>|\r\n]+\.(jpg|jpeg|png|bmp|gif)", RegexOptions.IgnoreCase);
            MatchCollection matches = imagePathRegex.Matches(accumulatedContent);

            // If no image paths are found ||  currentMessage is null, return the message as is
            if (matches.Count == 0 || currentMessage == null)
                return message;

            foreach (Match match in matches)
            {
                string imagePath = match.Value;

                // A path already recorded keeps its first key, so repeats map to the same IMG
                // entry.
                var existingImageEntry = currentMessage.Images.FirstOrDefault(entry => entry.Path == imagePath);

                if (existingImageEntry == null)
                {
                    // Only replace if the image path has not been replaced before
                    var key = $"IMG{imageCounter++}";
                    // StringBuilder.Replace changes every occurrence, so one key covers all
                    // mentions of the path.
                    messageContentBuilder.Replace(imagePath, key);

                    currentMessage.Images.Add(new ImageEntry { Key = key, Path = imagePath });
                }
                else
                {
                    // Replace only if it has already been processed, using its existing key
                    messageContentBuilder.Replace(imagePath, existingImageEntry.Key);
                }
            }
            return messageContentBuilder.ToString();
        }
        /// <summary>
        /// The first press starts recording into a wave file in the roaming AppData folder, and the
        /// second press stops it and transcribes. Before either, the file is copied from the plugin
        /// folder if absent.
        /// </summary>
        public void ToggleRecording()
        {
            try
            {
                string directoryPath = System.Environment.ExpandEnvironmentVariables("%Appdata%") + @"\ai assistants";
                _resource_file = directoryPath + @"\gpt_recording.wav";
                // The recording target is created by copying the wave file shipped next to the
                // assembly. If that file is missing, a dialog is shown and the thrown exception is
                // reported again by the catch below.
                if (!File.Exists(_resource_file))
                {
                    Directory.CreateDirectory(directoryPath);
                    string sourceFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\gpt_recording.wav";
                    if (!File.Exists(sourceFilePath))
                    {
                        Rhino.UI.Dialogs.ShowMessage("Original recording file must be provided in installation folder", GPTRhinocerosPlugIn.PluginTitle);
                        throw new Exception();
                    }
                    File.Copy(sourceFilePath, _resource_file);
                }

                if (!IsRecording)
                {
                    // A new AudioService per recording, so the stop branch uses the one that
                    // started.
                    _audioService = new AudioService();
                    _audioService.StartRecording(_resource_file);
                    IsRecording = true;
                }
                else
                {
                    _audioService.StopRecording();
                    IsRecording = false;
                    // Transcribes only when no send is in progress. Otherwise the recording stays
                    // on disk unsent.
                    if (IsUiEnabled)
                    {
                        TranscribeAudioAndSend();
                    }
                }
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Error creating recording file: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
            }
        }
        /// <summary>
        /// async void, so its exceptions are shown here. The transcription goes into UserInput, and
        /// the normal user-message branch sends it.
        /// </summary>
        private async void TranscribeAudioAndSend()
        {
            try
            {
                // Transcribe audio and set UserInput
                string audioFilePath = _resource_file;
                var byteArray = await _audioService.ReadFileAsync(audioFilePath);
                string transcription = await _audioService.SpeechToText(byteArray);
                UserInput = transcription;
                await SendMessageWithFunctions();
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Error with the audio transcription: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
            }
        }
        /// <summary>
        /// Lets the user pick a definition, opens it in Grasshopper with the editor hidden and
        /// preview disabled, and reads its functions into GHDocument. Any failure releases the file
        /// again to undo the partial state.
        /// </summary>
        private void OpenFileDialog()
        {
            try
            {
                Rhino.UI.OpenFileDialog openFileDialog = new Rhino.UI.OpenFileDialog
                {
                    Filter = "Grasshopper files (*.gh)|*.gh|All files (*.*)|*.*" // Set the file filter
                };

                // The old instruction is cleared and the chat reset before the new file's metadata
                // is stored, so the instruction of a previously loaded file is not carried into
                // the new history.
                if (openFileDialog.ShowOpenDialog())
                {
                    GHDocument.AIInstruction = "";
                    reset_chat();
                    GHDocument.FilePath = openFileDialog.FileName; // Store the path
                    GHDocument.LastModified = File.GetLastWriteTime(openFileDialog.FileName);
                    var ghScript = Rhino.RhinoApp.GetPlugInObject("Grasshopper") as GH_RhinoScriptInterface;
                    ghScript.HideEditor();
                    // The solver is held off while the document opens and is enabled again after
                    // preview is disabled.
                    ghScript.DisableSolver();
                   
                    ghScript.OpenDocument(openFileDialog.FileName);

                    GH_Document gh_definition = Instances.ActiveCanvas.Document;
                    // The document's own preview mode is saved so ReleaseFile can restore it.
                    GHDocument.PreviewMode = gh_definition.PreviewMode;
                    gh_definition.PreviewMode = GH_PreviewMode.Disabled;
                    ghScript.EnableSolver();
                    ghScript.HideEditor();
                    // A null function list is treated as failure: ReleaseFile resets the script
                    // and clears GHDocument state.
                    var function_list = GHDocument.ReadGrasshopperScript(gh_definition);
                    if (function_list == null)
                    {
                        ReleaseFile();
                        return;
                    }
                    GHDocument.GPTFunctions = function_list;

                    // Switches the view to tab 0.
                    SelectedTabIndex = 0;
                    // The file's instruction is added as a system message after reset_chat ran
                    // with the instruction cleared. It must end up at index 0, because
                    // _update_instruction overwrites _all_messages[0].
                    if (GHDocument.AIInstruction != "")
                    {
                        ChatMessage instructionMessage = new ChatMessage();
                        instructionMessage.Content = GHDocument.AIInstruction;
                        instructionMessage.Type = "System";
                        _all_messages.Add(instructionMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Error opening Grasshopper file: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
                ReleaseFile();
            }
        }
        /// <summary>
        /// An empty instruction adds nothing, so the history then starts with the first user
        /// message.
        /// </summary>
        private void _add_instruction()
        {
            if (!string.IsNullOrEmpty(GHDocument.AIInstruction))
            {
                ChatMessage instructionMessage = new ChatMessage();
                instructionMessage.Content = GHDocument.AIInstruction;
                instructionMessage.Type = "System";
                _all_messages.Add(instructionMessage);
            }
        }
        /// <summary>
        /// Replaces the entry at index 0, the slot where _add_instruction and OpenFileDialog place
        /// the instruction. An empty instruction leaves the history unchanged.
        /// </summary>
        private void _update_instruction(string instruction)
        {
            if (!string.IsNullOrEmpty(instruction))
            {
                ChatMessage instructionMessage = new ChatMessage();
                instructionMessage.Content = instruction;
                instructionMessage.Type = "System";
                _all_messages[0] = instructionMessage;
            }
        }
        /// <summary>
        /// Resets the script, clears GHDocument state, shows the editor, restores the saved preview
        /// mode and enables the solver. The chat is reset last, so no instruction is re-added.
        /// </summary>
        private void ReleaseFile()
        {
            try
            {
                string resCorrect = Functions.ResetGrasshopperScript();
                if (!string.IsNullOrEmpty(resCorrect))
                    Rhino.UI.Dialogs.ShowMessage("Error resetting Grasshopper file: " + resCorrect, GPTRhinocerosPlugIn.PluginTitle);
                GHDocument.FilePath = "";
                GHDocument.LastModified = DateTime.MinValue;
                GHDocument.GPTFunctions = null;
                GHDocument.AIInstruction = "";
                
                var ghScript = Rhino.RhinoApp.GetPlugInObject("Grasshopper") as GH_RhinoScriptInterface;
                ghScript.ShowEditor();
                GH_Document doc = Instances.ActiveCanvas.Document;
                // There may be no active document; the preview mode is restored only when one
                // exists.
                if(doc != null)
                    doc.PreviewMode = GHDocument.PreviewMode;
                ghScript.EnableSolver();
                reset_chat();
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Error releasing Grasshopper file: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
            }
        }
        /// <summary>
        /// CodeBase is a file URI. Its unescaped path turns escapes such as %20 back into spaces
        /// before the folder is taken. Each icon is loaded on its own, so one missing file leaves
        /// just that binding empty.
        /// </summary>
        private void LoadIcons()
        {
            try
            {
                // Icons are in the 'Resources' folder in the plugin directory
                var uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string assemblyPath = System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));

                string openFilePath = System.IO.Path.Combine(assemblyPath, "Resources", "8530619_folder_open_icon.png");
                OpenFileIcon = LoadImageFromPath(openFilePath);

                string releaseFilePath = System.IO.Path.Combine(assemblyPath, "Resources", "8530711_window_close_icon.png");
                ReleaseFileIcon = LoadImageFromPath(releaseFilePath);

                string saveFilePath = System.IO.Path.Combine(assemblyPath, "Resources", "9104302_save_storage_file_document_page_icon.png");
                SaveIcon = LoadImageFromPath(saveFilePath);

                string deleteFilePath = System.IO.Path.Combine(assemblyPath, "Resources", "9104322_delete_garbage_trash_remove_icon.png");
                DeleteIcon = LoadImageFromPath(deleteFilePath);

                string helpFilePath = System.IO.Path.Combine(assemblyPath, "Resources", "9104230_information_info_data_help_icon.png");
                HelpIcon = LoadImageFromPath(helpFilePath);

                string LogoFilePath = System.IO.Path.Combine(assemblyPath, "Resources", "ai_assistants_logo_4.png");
                LogoPath = LoadImageFromPath(LogoFilePath);
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Error loading icons: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
            }
        }
        /// <summary>
        /// Returns null instead of throwing, so LoadIcons can continue with the remaining icons.
        /// </summary>
        private ImageSource LoadImageFromPath(string path)
        {
            try
            {
                return new BitmapImage(new Uri(path, UriKind.Absolute));
            }
            catch (Exception)
            {
                return null;
            }
        }
        private static string appDirectory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Empties the images folder. A file that cannot be deleted is reported and skipped; other
        /// failures, such as an unreadable folder, are ignored.
        /// </summary>
        private void deleteAllImages()
        {
            string directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ai assistants", images_subfolder);
            try
            {
                if (Directory.Exists(directoryPath))
                {
                    foreach (var file in Directory.GetFiles(directoryPath))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            Rhino.UI.Dialogs.ShowMessage($"Failed to delete {file}. Error: {ex.Message}", GPTRhinocerosPlugIn.PluginTitle);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Under the trial key, choosing an index other than 0 sets it back to 0 and explains why.
        /// Both this property and GPTModel are notified so the bound controls re-read them.
        /// </summary>
        public int SelectedModelIndex
        {
            get => _selectedModelIndex;
            set
            {
                if (_selectedModelIndex != value)
                {
                    if (OpenAIHelper.TrialAPIKeyInUse())
                    {
                        
                        if (value != 0) //only the first model allowed for the trial
                        {  
                            _selectedModelIndex = 0;
                            Rhino.UI.Dialogs.ShowMessage("Only 'gpt-4o-mini' model available with the trial API key.", GPTRhinocerosPlugIn.PluginTitle);
                        }
                    }
                    else
                    {
                        _selectedModelIndex = value;
                    }
                    OnPropertyChanged(nameof(SelectedModelIndex));
                    OnPropertyChanged(nameof(GPTModel));
                }
            }
        }
        /// <summary>
        /// ElementAtOrDefault returns null when the index is outside the identifier list, so no
        /// exception is raised here.
        /// </summary>
        public string GPTModel
        {
            get
            {
                return OpenAIHelper.ModelIdentifiers.ElementAtOrDefault(SelectedModelIndex);
            }
        }
        /// <summary>
        /// The key is checked against the API before it is stored. It is saved as a user-level
        /// environment variable that persists across sessions and shown masked. An invalid key or
        /// an exception clears the display.
        /// </summary>
        private async void SaveApiKey()
        {
            try
            {
                if (await OpenAIHelper.CheckOpenAIApiKey(ApiKeyDisplay))
                {
                    Environment.SetEnvironmentVariable("OPENAI_API_KEY_RHINO", ApiKeyDisplay, EnvironmentVariableTarget.User);                    
                    Rhino.UI.Dialogs.ShowMessage("API Key is valid and saved.", GPTRhinocerosPlugIn.PluginTitle);
                    ApiKeyDisplay = MaskApiKey(ApiKeyDisplay);
                }
                else
                {
                    Rhino.UI.Dialogs.ShowMessage("Invalid API Key. Please check and try again.", GPTRhinocerosPlugIn.PluginTitle);
                    ApiKeyDisplay = "";
                }
            }
            catch (Exception ex)
            {
                ApiKeyDisplay = "";
                Rhino.UI.Dialogs.ShowMessage("Error saving API key: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
            }
        }
        /// <summary>
        /// Removes the user-level variable, clears the display and tells OpenAIHelper to drop the
        /// key in use.
        /// </summary>
        private void DeleteApiKey()
        {
            try
            {
                Environment.SetEnvironmentVariable("OPENAI_API_KEY_RHINO", null, EnvironmentVariableTarget.User);
                ApiKeyDisplay = "";
                OpenAIHelper.ClearApiKey();
            }
            catch (Exception ex)
            {
                ApiKeyDisplay = "";
                Rhino.UI.Dialogs.ShowMessage("Error deleting API key: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
            }
        }
        /// <summary>
        /// With no stored key, the trial key is loaded and its label is shown instead of a masked
        /// value.
        /// </summary>
        private void LoadApiKey()
        {
            try
            {
                string apiKey = Environment.GetEnvironmentVariable("OPENAI_API_KEY_RHINO", EnvironmentVariableTarget.User);
                if (string.IsNullOrEmpty(apiKey))
                {
                    ApiKeyDisplay = "TRIAL API KEY";
                    OpenAIHelper.LoadTrialApiKey();
                }
                else
                {
                    ApiKeyDisplay = MaskApiKey(apiKey);
                }
            }
            catch (Exception ex)
            {
                ApiKeyDisplay = "";
                Rhino.UI.Dialogs.ShowMessage("Error loading API key: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
            }
        }
        /// <summary>
        /// Keeps the first three and last four characters. For example, "abcdefghij" becomes
        /// "abc...ghij"; null, empty or keys shorter than 8 characters are returned unchanged.
        /// </summary>
        private string MaskApiKey(string apiKey)
        {
            if (string.IsNullOrEmpty(apiKey) || apiKey.Length < 8)
                return apiKey; // Return the original key if it's too short to mask properly

            string firstThree = apiKey.Substring(0, 3);
            string lastFour = apiKey.Substring(apiKey.Length - 4);
            return $"{firstThree}...{lastFour}";
        }
        /// <summary>
        /// UseShellExecute makes the shell open the address in the default browser.
        /// </summary>
        private void OpenHelpUrl()
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://help.openai.com/en/articles/4936850-where-do-i-find-my-openai-api-key",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Error opening help site: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
            }
        }
        /// <summary>
        /// Shared by the link commands set up in the constructor; a failure to launch is reported
        /// instead of thrown.
        /// </summary>
        private void OpenUrl(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Error opening URL: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
            }
        }
        #endregion
    }
}
