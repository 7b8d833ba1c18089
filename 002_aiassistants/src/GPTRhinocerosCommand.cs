/*
 * Rhino command "ai_assistants" that shows the assistant panel. Its constructor registers the
 * panel type with the plug-in. Running it opens the panel docked beside the last open panel,
 * closing it first if it is already visible.
 */
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using RhinoWindows.Controls;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using RC = Rhino.Commands;
using RD = Rhino.DocObjects;
using RG = Rhino.Geometry;

namespace ai_assistants
{
    public class GPTRhinocerosCommand : Command
    {
        public GPTRhinocerosCommand()
        {   

            Instance = this;

            try
            {

                // A registration failure is shown in a dialog, and the command object is still
                // created.
                Rhino.UI.Panels.RegisterPanel(GPTRhinocerosPlugIn.Instance, typeof(GPTPanelHost), "ai assistants", Properties.Resources.ai_logo_small1);


            }
            catch (Exception ex)
            {
                Rhino.UI.Dialogs.ShowMessage("Error registering panel: " + ex.Message, GPTRhinocerosPlugIn.PluginTitle);
            }
            
        }

        public static GPTRhinocerosCommand Instance { get; private set; }

        public override string EnglishName
        {
            get { return "ai_assistants"; }
        }

        /// <summary>
        /// Any exception while opening the panel is reported on the command line and turned into
        /// Result.Failure.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {

                RhinoApp.WriteLine("Launching ai assistants...");
                LaunchPlugin();
                RhinoApp.WriteLine("ai assistants successfully launched!");
                return Result.Success;

            }
            catch (Exception ex)
            {

                RhinoApp.WriteLine($"Error launching ai assistants: {ex.Message}");
                return Result.Failure;
            }

        }

        public void LaunchPlugin()
        {

            var id = typeof(GPTPanelHost).GUID;

            if (!Rhino.UI.Panels.IsPanelVisible(id))
            {
                _open_plugin_panel(id);

            }
            else
            {
                // A visible panel is closed and reopened, so running the command again moves it to
                // the current dock bar.
                Rhino.UI.Panels.ClosePanel(id);
                _open_plugin_panel(id);
            }
        }

        private void _open_plugin_panel(Guid panel_id)
        {
            var ids = Rhino.UI.Panels.GetOpenPanelIds();
            if (ids.Length > 0)
            {
                // The newest entry in the open-panel list picks the dock bar; with no open panels
                // Rhino places the panel itself.
                var last_panel_id = ids[ids.Length - 1];
                Rhino.UI.Panels.OpenPanel(Rhino.UI.Panels.PanelDockBar(last_panel_id), panel_id, true);
            }
            else
            {
                Rhino.UI.Panels.OpenPanel(panel_id);
            }
        }
    }
}
