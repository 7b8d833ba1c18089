/*
 * Bakes the input points into the active Rhino document as point objects and outputs their ids.
 * Baking happens only when the wired Function name equals FunctionBeingCalled. After baking,
 * FunctionBeingCalled is reset to empty, so later solves do nothing until it is set to that name
 * again. Every baked id is also added to RecordedAnchors, and ClearAnchors uses that list to
 * delete the points from the document.
 */
using System;
using System.Collections.Generic;
using ai_assistants.UIWidgets;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace ai_assistants.GUI
{
    public class Component_Other_CreateHandle : AnchorComponent
    {

        /// <summary>
        /// Compared with the Function input; a solve bakes only while the two are equal.
        /// </summary>
        public override string FunctionBeingCalled {get; set;}
        public override List<Guid> RecordedAnchors {get; set;}
        public Component_Other_CreateHandle()
          : base("Create Handle", "Handle", "Bake an input point into Rhino and make it a Handle to manipulate the GPT-generated geometry.", "ai assistants", "5.Others")
        {
            // The list grows across solves; only ClearAnchors empties it.
            RecordedAnchors = new List<Guid>();
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Function", "Function", "Name of the function this result parameter belongs to.", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "Pts", "Points to be Baked into Rhino3D.", GH_ParamAccess.list);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_Guid(), "Anchor GUID", "A", "GPT Input String Object.", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string function = "";
            DA.GetData(0, ref function);
            if (function != FunctionBeingCalled) return;
            List<Point3d> points = new List<Point3d>();
            DA.GetDataList(1, points);
            ObjectTable objects = RhinoDoc.ActiveDoc.Objects;
            // Each point becomes its own point object, and the returned ids follow the order of
            // the input points.
            Rhino.Collections.RhinoList<Guid> bakedPoints = objects.AddPoints(points);
            RecordedAnchors.AddRange(bakedPoints);
            DA.SetDataList(0, bakedPoints);
            // Clearing the name stops a re-solve from baking the same points a second time.
            FunctionBeingCalled = "";
        }
        protected override System.Drawing.Bitmap Icon => ai_assistants_gh.Properties.Resources.handle_icon;
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("20b0b030-61f8-49b3-9f9b-0a1211a5515e");
        public override void ClearAnchors() {
            ObjectTable objects = RhinoDoc.ActiveDoc.Objects;
            // With quiet set, failed deletions are not reported, so ids of points the user already
            // removed do not raise messages.
            objects.Delete(RecordedAnchors, quiet: true);
            RecordedAnchors.Clear();
        }
        protected override string HelpDescription
        {
            get { return "This icon has been designed using resources from Flaticon.com."; }
        }
    }
}
