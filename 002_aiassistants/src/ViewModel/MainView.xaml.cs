/*
 * Code-behind for a chat panel in Rhino that creates its own ChatViewModel as DataContext and
 * keeps the view model's UserInput in step with the rich text input box. Enter without Ctrl or
 * Shift sends the message through SendMessageCommand. Pasting an image saves it as a PNG under the
 * roaming application data folder, records its path in CurrentImagePath and shows a preview. Any
 * change to the Messages collection clears both the input and the attached image, so an image goes
 * with one send only. Handler exceptions are shown in a Rhino message dialog instead of being
 * thrown further.
 */
using Grasshopper.Kernel;
using Microsoft.Win32;
using PropertyChanged;
using Rhino;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Media.Imaging;

namespace ai_assistants.ViewModel
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// If InitializeComponent throws, DataContext is never set and no subscription is made; the
        /// error is only shown to the user.
        /// </summary>
        public MainView()
        {
            try
            {
                InitializeComponent();
                DataContext = new ChatViewModel();
                // Subscribe to CollectionChanged
                (DataContext as ChatViewModel).Messages.CollectionChanged += Messages_CollectionChanged;

            }
            catch (Exception ex) { Rhino.UI.Dialogs.ShowMessage("Error creating Main View: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle); }
        }

        /// <summary>
        /// Runs on every kind of collection change, so a removal or reset also clears the input and
        /// image, while scrolling happens only when a message is added.
        /// </summary>
        private void Messages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                ClearImageDisplay();
                ClearInput();
                // When a new message is added:
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    // Scroll to the bottom
                    ChatScrollViewer.ScrollToEnd();
                }


            }
            catch (Exception ex) { Rhino.UI.Dialogs.ShowMessage("Error creating updating message collection: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle); }
        }

        /// <summary>
        /// Attaches the handler again when the panel is loaded after it was unloaded; removing it
        /// first keeps it attached once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                (DataContext as ChatViewModel).Messages.CollectionChanged -= Messages_CollectionChanged;
                (DataContext as ChatViewModel).Messages.CollectionChanged += Messages_CollectionChanged;
            }
            catch (Exception ex) { Rhino.UI.Dialogs.ShowMessage("Error loading user control: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle); }
        }

        /// <summary>
        /// Detaching matters because the collection's event keeps a reference to this view while
        /// subscribed; Loaded attaches it again.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unsubscribe when the UserControl is no longer used
                (DataContext as ChatViewModel).Messages.CollectionChanged -= Messages_CollectionChanged;
            }
            catch (Exception ex) { Rhino.UI.Dialogs.ShowMessage("Error unloading user control: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle); }
            }

        /// <summary>
        /// Handles every key press in the input box, either sending the message or mirroring the
        /// text into the view model.
        /// </summary>
        private void InputBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return &&
                            !(e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control)) &&
                            !(e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift)))
                {
                    // Marking the key handled stops the Return from adding a new line to the box
                    // before the message is sent.
                    e.Handled = true;

                    // The input is read again from the box, as the keystrokes gave it only roughly.
                    UpdateUserTextInput();
                    // Check if the command can be executed
                    if ((DataContext as ChatViewModel).SendMessageCommand.CanExecute(null))
                    {
                        // Execute the command
                        (DataContext as ChatViewModel).SendMessageCommand.Execute(null);
                    }
                }
                else
                {
                    // Only letters and unshifted digits yield a character here; spaces,
                    // punctuation and other keys give null, so UpdateUserTextInput then reads the
                    // box as it stands.
                    char? typedChar = KeyToChar(e.Key, e.KeyboardDevice.Modifiers);
                    UpdateUserTextInput(typedChar);
                }
            }
            catch (Exception ex) { Rhino.UI.Dialogs.ShowMessage("Error with the keyboard interaction: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle); }
        }

        /// <summary>
        /// Maps a key to the character it types, on the basis of the Shift modifier alone.
        /// </summary>
        private char? KeyToChar(Key key, ModifierKeys modifiers)
        {
            // Check letters
            if (key >= Key.A && key <= Key.Z)
            {
                bool isShiftPressed = modifiers.HasFlag(ModifierKeys.Shift);
                // The offset from Key.A gives the letter: Key.C is two past Key.A, so it gives
                // 'c', or 'C' with Shift held.
                char letter = (char)('a' + (key - Key.A));
                return isShiftPressed ? char.ToUpper(letter) : letter;
            }
            // Check numbers
            else if (key >= Key.D0 && key <= Key.D9)
            {
                // A shifted digit key types a symbol that depends on the layout, so it falls
                // through to null; Key.D3 alone gives '3'.
                if (!modifiers.HasFlag(ModifierKeys.Shift)) // If shift is not pressed, it's a regular number
                {
                    return (char)('0' + (key - Key.D0));
                }
            }

            // Return null if key is not a letter or number
            return null;
        }
        /// <summary>
        /// Writes the bitmap as a PNG into the view model's image subfolder and shows it as a
        /// preview next to the input.
        /// </summary>
        private void SaveImageToFile(System.Drawing.Bitmap bitmap)
        {
            ChatViewModel viewModel = (DataContext as ChatViewModel);
            string rel_path = viewModel.images_subfolder;
            // Resolves to the roaming application data folder, then "ai assistants", then
            // images_subfolder; CreateDirectory does nothing if the folder already exists.
            string directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ai assistants", rel_path);
            // Ensure the directory exists
            Directory.CreateDirectory(directoryPath);

            // Create a unique filename
            var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
            // The name carries the time down to milliseconds; FileMode.Create below overwrites any
            // file that already has the same name.
            var filePath = Path.Combine(directoryPath, $"upload_image_{timestamp}.png");
            // The path is recorded before the file is written, and cleared again when the save
            // below throws.
            viewModel.CurrentImagePath = filePath;
            try
            {
                // The stream is closed before the preview opens the file through its URI.
                using (var fileStream = new FileStream(filePath, FileMode.Create))
                {
                    bitmap.Save(fileStream, ImageFormat.Png);
                }
                this.Dispatcher.Invoke(() =>
                {
                    PastedImage.Source = new BitmapImage(new Uri(filePath));
                    PastedImage.Visibility = Visibility.Visible;
                    ((PastedImage.Parent as Grid)).ColumnDefinitions[1].Width = new GridLength(100);  // Set second column width to 100
                });
            }
            catch (Exception ex)
            {
                // Resetting the path keeps the view model from pointing at a file that may not
                // have been written.
                viewModel.CurrentImagePath = "";
                Rhino.UI.Dialogs.ShowMessage("Error saving image: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
                return;
            }

            this.Dispatcher.Invoke(() =>
            {
                PastedImage.Source = new BitmapImage(new Uri(filePath));
                PastedImage.Visibility = Visibility.Visible;
                ((PastedImage.Parent as Grid)).ColumnDefinitions[1].Width = new GridLength(100);  // Set second column width to 100
            });

        }
        /// <summary>
        /// Hides the preview and shrinks its column back to Auto; Invoke runs the UI work on the
        /// control's thread whichever thread calls.
        /// </summary>
        private void ClearImageDisplay()
        {
            this.Dispatcher.Invoke(() =>
            {
                if (PastedImage != null)
                {
                    PastedImage.Visibility = Visibility.Collapsed;
                    ((PastedImage.Parent as Grid)).ColumnDefinitions[1].Width = GridLength.Auto;  // Revert second column width back to Auto
                }
            });

            (DataContext as ChatViewModel).CurrentImagePath = "";
        }

        /// <summary>
        /// Replaces the default Paste: an image becomes an attached file, and text is inserted
        /// without its formatting.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == System.Windows.Input.ApplicationCommands.Paste)
            {
                // Create and load the path for the temporary image. 
                if (System.Windows.Clipboard.ContainsImage())
                {
                    // save image
                    var clipboardImage = System.Windows.Clipboard.GetImage();
                    // If the clipboard claims an image but returns null, e.Handled stays false.
                    if (clipboardImage != null)
                    {
                        // Convert BitmapSource to Bitmap and save to file
                        using (var bitmap = ConvertBitmapSourceToBitmap(clipboardImage))
                        {
                            // The using block disposes the converted bitmap once SaveImageToFile
                            // has written it.
                            SaveImageToFile(bitmap);
                        }
              
                        e.Handled = true; // Indicate the event was handled
                    }

                }
                else if (System.Windows.Clipboard.ContainsText())
                {
                    // Only a RichTextBox sender receives the text; from any other sender nothing
                    // is inserted, but the input is still read again below.
                    var richTextBox = sender as System.Windows.Controls.RichTextBox;
                    if (richTextBox != null)
                    {
                        var plainText = System.Windows.Clipboard.GetText();
                        if (!string.IsNullOrEmpty(plainText))
                        {
                            richTextBox.CaretPosition.InsertTextInRun(plainText);
                            e.Handled = true; // Indicate the event was handled
                        }
                    }
                    // Pasted text is not covered by the key handler, so the view model is
                    // refreshed from the box here.
                    UpdateUserTextInput();
                }
            }
        }

        /// <summary>
        /// Converts a WPF image into a GDI+ bitmap by encoding it as BMP into memory and loading
        /// that back.
        /// </summary>
        private System.Drawing.Bitmap ConvertBitmapSourceToBitmap(System.Windows.Media.Imaging.BitmapSource bitmapSource)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                encoder.Save(stream);

                using (var streamBitmap = new System.Drawing.Bitmap(stream))
                {
                    // A bitmap loaded from a stream needs that stream open for its whole life, so
                    // it is copied into a new bitmap that outlives the MemoryStream.
                    return new System.Drawing.Bitmap(streamBitmap);
                }
            }
        }
        /// <summary>
        /// Always allows Paste, whatever the clipboard holds; the Executed handler decides what to
        /// do with it.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Command == System.Windows.Input.ApplicationCommands.Paste)
            {
                // if this is false, you block the paste
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Builds UserInput from the whole document text, with an optional character that is not
        /// yet in the box placed at the caret.
        /// </summary>
        private void UpdateUserTextInput(char? lastChar = null)
        {
            TextRange textRange = new TextRange(InputBox.Document.ContentStart, InputBox.Document.ContentEnd);
            string inputText = textRange.Text;
            if (lastChar != null)
            {
                // The typed character goes where the caret is, before anything is trimmed.
                int caret = new TextRange(InputBox.Document.ContentStart, InputBox.CaretPosition).Text.Length;
                inputText = inputText.Insert(caret, lastChar.ToString());
            }
            // Leading and trailing whitespace, including line breaks between paragraphs, is
            // removed, so input of only spaces becomes an empty string.
            inputText = inputText.Trim();
            if (DataContext is ChatViewModel viewModel)
            {
                viewModel.UserInput = inputText;
            }
        }
        /// <summary>
        /// Empties the document and the view model together, since UserInput is only updated from
        /// key presses and pastes.
        /// </summary>
        private void ClearInput()
        {
            InputBox.Document.Blocks.Clear(); // This clears the content
            (DataContext as ChatViewModel).UserInput = string.Empty;
        }

        /// <summary>
        /// Shows the failure of an image that could not be loaded or shown in a Rhino message
        /// dialog.
        /// </summary>
        private void Image_OnFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Rhino.UI.Dialogs.ShowMessage("Error saving image: " + e.ErrorException.Message, GPTRhinocerosPlugIn.PluginTitle);
        }
    }
}
