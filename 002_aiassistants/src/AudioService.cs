/*
 * Records microphone audio to a WAV file and sends audio bytes to OpenAI's Whisper transcription
 * endpoint. StartRecording opens a writer on the given path and streams each captured buffer into
 * it. StopRecording stops capture and releases both the writer and the capture device.
 * ReadFileAsync loads a finished file whole so its bytes can go to SpeechToText. SpeechToText
 * returns either the transcript or an error message as a plain string.
 */
using System;
using System.Threading.Tasks;
using NAudio.Wave;
using System.IO;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Runtime.InteropServices.ComTypes;
using Grasshopper.Kernel.Types;
using AI.OpenAI;

namespace ai_assistants
{
    public class AudioService
    {

        /// <summary>
        /// Built from OpenAIHelper.BaseUrl on every access, so a changed base URL applies to the
        /// next request.
        /// </summary>
        private static string WhisperUrl => OpenAIHelper.BaseUrl + "/audio/transcriptions";
        private WaveInEvent waveIn;
        private WaveFileWriter writer;
        private string outputFilePath;

        public AudioService()
        {
            // Initialize any needed services or configurations here
            waveIn = new WaveInEvent();
            // 44,100 samples per second on one channel, at NAudio's default 16 bits, gives 88,200
            // bytes per recorded second.
            waveIn.WaveFormat = new NAudio.Wave.WaveFormat(44100, 1);
        }

        public async Task<byte[]> ReadFileAsync(string filePath)
        {

            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true))
            {
                // The buffer is sized to the whole file, so the entire recording is held in memory
                // at once.
                var buffer = new byte[fileStream.Length];
                await fileStream.ReadAsync(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        public async Task<string> SpeechToText(byte[] audioBytes)
        {

            // A key lookup error takes priority and is returned in place of a transcript.
            var apiKey = OpenAIHelper.GetApiKey(out var errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                return errorMessage;
            }

            // Whisper transcription request
            if (string.IsNullOrEmpty(apiKey))
            {
                return "Please provide an API key in the 'GPT Settings' tab.";
            }
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);

                // Create content for Whisper API
                var form = new MultipartFormDataContent();
                // Whisper expects the audio under the form field "file"; the file name tells the
                // service the data is WAV.
                form.Add(new ByteArrayContent(audioBytes), "file", "audio.wav");
                form.Add(new StringContent("whisper-1"), "model");

                // Sending the request
                var response = await httpClient.PostAsync(WhisperUrl, form);
                var responseString = await response.Content.ReadAsStringAsync();

                // The response is parsed twice: as RootObject to detect an error payload, then
                // dynamically to read the transcript.
                var parsedData = JsonConvert.DeserializeObject<RootObject>(responseString);
                if (parsedData != null && parsedData.Error != null)
                {
                    return parsedData.Error.Message;
                }

                var parsedAPIResponse = JsonConvert.DeserializeObject<dynamic>(responseString);
                // Returns the "text" field of the response; if that field is absent the result is
                // null.
                return parsedAPIResponse.text;
            }
        }

        // Method to start recording
        public void StartRecording(string filePath)
        {
            outputFilePath = filePath;
            writer = new WaveFileWriter(outputFilePath, waveIn.WaveFormat);

            // Subscribe to the DataAvailable event
            waveIn.DataAvailable += (sender, args) =>
            {
                // Only BytesRecorded bytes are written, because the rest of the buffer may hold
                // stale data.
                writer.Write(args.Buffer, 0, args.BytesRecorded);
            };

            waveIn.StartRecording();
        }

        // Method to stop recording
        public void StopRecording()
        {
            if (waveIn != null)
            {
                waveIn.StopRecording();

                // Dispose the writer to finish writing the file to disk
                if (writer != null)
                {
                    // Disposing the writer fills in the WAV header's length fields, so the file is
                    // readable only after this.
                    writer.Dispose();
                    writer = null;
                }

                // Dispose the WaveInEvent instance
                waveIn.Dispose();
                waveIn = null;
            }

            Console.WriteLine("Recording stopped and saved to " + outputFilePath);
        }

    }
}
