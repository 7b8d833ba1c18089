/*
 * A bindable chat entry for the WPF view. Every setter raises PropertyChanged only when the value
 * actually changes. ToChatGPTMessage turns the entry into an OpenAI request message, choosing the
 * role from the Type string and attaching an image, a tool call ID or a tool call where present.
 */
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using RhinoWindows.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace ai_assistants
{
    public class ChatMessage : INotifyPropertyChanged
    {

        private string _content;
        public string Content
        {
            get => _content;
            
            set
            {
                if (_content != value)
                {

                    _content = value;
                    // ContentIsLatex is computed from Content, so the view is told to recheck it
                    // whenever Content changes.
                    OnPropertyChanged(nameof(ContentIsLatex));
                    OnPropertyChanged(nameof(Content));
                }
            }
        }
        public bool ContentIsLatex
        {
            get
            {
                // Any backslash counts as LaTeX, so "\frac{1}{2}" and a Windows path both return
                // true; a message without content is not LaTeX.
                return Content != null && Content.Contains("\\");
            }
        }
        /// <summary>
        /// Backed by _uploadedImage, declared further down next to the event.
        /// </summary>
        public bool UploadedImage { 
            
            get => _uploadedImage; 
           
            set 
            {
                if (_uploadedImage != value)
                {
                    _uploadedImage = value;
                    OnPropertyChanged(nameof(UploadedImage));
                }
            }
        }

        private string _name;
        public string Name 
        {

            get => _name;
           
            set 
            { 
                
                if (_name != value)
                { 
                
                    _name = value; 
                    OnPropertyChanged(nameof(Name));
                }

            }
        
        }

        private string _type;
        public string Type 
        {

            get => _type;
           
            set 
            { 
                
                if (_type != value)
                { 
                
                    _type = value; 
                    OnPropertyChanged(nameof(Type)); 
                }

            }
        
        }

        private AI.OpenAI.ToolCall _toolCall;
        public AI.OpenAI.ToolCall ToolCall
        {
            get => _toolCall;
            set
            {
                // object.Equals handles a null on either side, and for ToolCall it compares
                // references unless that type overrides Equals.
                if (!object.Equals(_toolCall, value))
                {
                    _toolCall = value;
                    OnPropertyChanged(nameof(ToolCall));
                }
            }
        }

        private string _toolCallID;
        public string ToolCallID 
        {
            get => _toolCallID;
            set
            {
                if (_toolCallID != value)
                {
                    _toolCallID = value;
                    OnPropertyChanged(nameof(ToolCallID));
                }
            }
        }

        private string _imagePath;
        public string ImagePath
        {
            get => _imagePath;
            set
            {
                if (_imagePath != value)
                {
                    _imagePath = value;
                    OnPropertyChanged(nameof(ImagePath));
                }
            }
        }

        /// <summary>
        /// Starts as an empty collection, so callers can add entries without creating one first.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ImageEntry> _images = new System.Collections.ObjectModel.ObservableCollection<ImageEntry>();
        public System.Collections.ObjectModel.ObservableCollection<ImageEntry> Images {
            get => _images;
            set
            {
                if (_images != value)
                {
                    _images = value;
                    OnPropertyChanged(nameof(Images));
                }
            }
        }

        public ChatMessage()
        {
        }

        /// <summary>
        /// Type is matched case-sensitively: "User" becomes user, "Function" becomes tool and
        /// "System" becomes system. Any other value, including null or "user", falls through to
        /// assistant.
        /// </summary>
        public AI.OpenAI.Message ToChatGPTMessage()
            {

                if (Type == "User")
                {
                    // Without an image path the content is sent as a plain string rather than a
                    // list of parts.
                    if (string.IsNullOrEmpty(ImagePath))
                    {

                        return new AI.OpenAI.Message
                        {

                            Content = Content,
                            Role = "user"
                        };

                    }

                    // Read the image file as base64
                    var imageDataBase64 = ImageToBase64(ImagePath);

                    // With an image, the content becomes a list of two parts, the text first and
                    // the image second, so Message.Content must accept either form.
                    List<AI.OpenAI.ImageContentItem> combinedContent = new List<AI.OpenAI.ImageContentItem>();
                    combinedContent.Add(new AI.OpenAI.ImageContentItem
                    {
                        Type = "text",
                        Text = Content,
                    });
                    // The image bytes are embedded inline as a base64 data URL, so the service
                    // does not need to fetch the file.
                    combinedContent.Add(new AI.OpenAI.ImageContentItem
                    {
                        Type = "image_url",
                        ImageURL = new AI.OpenAI.ImageURL
                        {
                            URL = $"data:image/jpeg;base64,{imageDataBase64}"
                        }
                    });
                    return new AI.OpenAI.Message
                    {

                        Content = combinedContent,
                        Role = "user"
                    };
                }
                else if (Type == "Function")
                {

                    // The ToolCallID ties this tool result to the assistant message that requested
                    // it.
                    return new AI.OpenAI.Message
                    {
                        Content = this.Content,
                        Role = "tool",
                        FunctionName = Name,
                        ToolCallID = ToolCallID,
                    };
                }
                else if (Type == "System")
                {

                    return new AI.OpenAI.Message
                    {
                        Content = this.Content,
                        Role = "system"
                    };
                }

               // A single ToolCall is wrapped in a one-item list; with no tool call, ToolCalls
               // stays null.
               return new AI.OpenAI.Message
                {

                    Content = this.Content,
                    Role = "assistant",
                    ToolCalls = ToolCall == null ? null : new List<AI.OpenAI.ToolCall>() {ToolCall}
                };
                

            }


        public static string ImageToBase64(string imagePath)
        {
            // Reads the whole file into memory; a missing or unreadable file throws an IO
            // exception to the caller.
            var imageBytes = System.IO.File.ReadAllBytes(imagePath);
            return Convert.ToBase64String(imageBytes);
        }

        private bool _uploadedImage;
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    public class ImageEntry
    {
        public string Key { get; set; }
        public string Path { get; set; }
    }
}
