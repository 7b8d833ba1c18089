/*
 * The Rhino plug-in entry object, reachable through the static Instance set in its constructor. It
 * supplies PluginTitle for dialogs and, on shutdown, saves trial key usage statistics before
 * Rhino's own shutdown runs.
 */
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AI.OpenAI;
using Rhino;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using RhinoWindows.Controls;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace ai_assistants
{
    public class GPTRhinocerosPlugIn : PlugIn
    {

        public bool AbortLaunch
        {
            get; 
            set;
        }

        public GPTRhinocerosPlugIn()
        {
            Instance = this;
            AbortLaunch = true;
        }

        public static GPTRhinocerosPlugIn Instance { get; private set; }
        public static string PluginTitle = "ai assistants";

        protected override bool ShouldCallWriteDocument(FileWriteOptions options)
        {
            // Returning true makes Rhino call WriteDocument on every save.
            return true; // Ensuring this method gets called on save
        }

        protected override void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
        }

        protected override void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
        {
        }

        protected override void OnShutdown()
        {

            // Usage statistics are saved only while the trial key is in use; a save error is shown
            // before shutdown continues.
            if (OpenAIHelper.TrialAPIKeyInUse())
            {
                OpenAIHelper.SaveUsageStats(out string error);
                if (!string.IsNullOrEmpty(error))
                {
                    Rhino.UI.Dialogs.ShowMessage(error, PluginTitle);
                }
            }

            base.OnShutdown();
        }


    }
}
