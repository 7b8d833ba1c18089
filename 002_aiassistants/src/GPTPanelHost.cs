/*
 * Hosts the WPF MainView in a Rhino panel; the fixed Guid identifies the panel, and the command
 * reads it back to show, close and reopen it.
 */
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using RhinoWindows.Controls;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace ai_assistants
{
    [Guid("112d06c6-12bb-45d5-9f26-e5b3a54c4210")]
    public class GPTPanelHost : WpfElementHost
    {
        public GPTPanelHost()
            : base(new ai_assistants.ViewModel.MainView(), null)
        {
        }
    }
}
