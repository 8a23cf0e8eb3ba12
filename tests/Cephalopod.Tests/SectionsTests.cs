/*
 * Drives the Sections panel through a live session. Each test creates clipping planes by command,
 * posts ceph:sections? messages as command lines, and then checks two things: the script calls
 * written to the page output and the document state read back through Eval probes. A message
 * carries the plane's id in guid= plus one action parameter. Prompts such as detail corners or
 * detail choices are answered by extra lines in the same Run call. The static helpers run their
 * lookups inside the session, where the document lives, and take the id or name as an argument.
 */
using System;
using System.Linq;
using Cephalopod.Sections;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Xunit;

namespace Cephalopod.Tests
{
    /// <summary>The Sections panel's jobs and the clipping-plane listener, through the host.</summary>
    public class SectionsTests
    {
        /// <summary>
        /// Throws if no object carries that name, because First has no default.
        /// </summary>
        static string PlaneId(Session rhino, string name) =>
            rhino.Eval(n => RhinoDoc.ActiveDoc.Objects.First(o => o.Attributes.Name == n).Id.ToString(), name);

        /// <summary>
        /// Find returns null for a deleted id, which the deletion test relies on. The direct cast
        /// throws for any object that is not a clipping plane.
        /// </summary>
        static ClippingPlaneObject Plane(string id) => (ClippingPlaneObject)RhinoDoc.ActiveDoc.Objects.Find(new Guid(id));

        /// <summary>
        /// Reads which viewports the plane clips and tests membership of the active view's active
        /// viewport, which is a detail's viewport when a detail is active.
        /// </summary>
        static bool ClipsActiveViewport(Session rhino, string id) =>
            rhino.Eval(i => Plane(i).ClippingPlaneGeometry.ViewportIds().Contains(RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewportID), id);

        /// <summary>A document with one plane named Cut, and the Sections panel open.</summary>
        static Session WithPanel(out string id)
        {
            var rhino = Session.Start();
            // The plane exists before the panel opens, so the panel's initial load lists it.
            rhino.Run("ClippingPlane Cut", "CephSectionsPanel");
            id = PlaneId(rhino, "Cut");
            return rhino;
        }

        [Fact]
        public void OpeningThePanelSendsEveryPlaneThenTheInitialStates()
        {
            var rhino = Session.Start();
            // The unnamed plane is made in the starting view, before Top becomes active, so it
            // does not clip the active viewport, while Cut does and is also selected.
            rhino.Run("ClippingPlane", "SetActiveViewport Top", "ClippingPlane Cut", "Select Cut");
            string unnamed = rhino.Eval(() => RhinoDoc.ActiveDoc.Objects.First(o => o.Attributes.Name == null).Id.ToString());
            string cut = PlaneId(rhino, "Cut");

            string page = rhino.Run("CephClippingPlanesPanel");
            // An unnamed plane is listed as "Clipping Plane". Depth is formatted with two
            // decimals, and active and selected are the strings "True"/"False".
            Assert.Contains($"CreateDraftingPlaneStrip({{\"name\":\"Clipping Plane\",\"guid\":\"{unnamed}\",\"depth\":0.00,\"active\":\"False\",\"selected\":\"False\"}});", page);
            Assert.Contains($"CreateDraftingPlaneStrip({{\"name\":\"Cut\",\"guid\":\"{cut}\",\"depth\":0.00,\"active\":\"True\",\"selected\":\"True\"}});", page);
            Assert.Contains("UpdateDisplayTypes({\"modenames\":[\"Wireframe\",\"Shaded\"", page);
            Assert.Contains("UpdateDetailScales({\"scalenames\":[\"1/64\\\"=1'-0\\\"\"", page);
            // The page output must hold the plane strips, display modes, detail scales and layout
            // state, so opening the panel sends all four kinds of call.
            Assert.Contains("SetInterfaceState({\"inLayout\":\"False\"});", page);

            // Each initial message resends only its own part, so the page can ask for one piece
            // again without reopening.
            Assert.Contains("SetInterfaceState({\"inLayout\":\"False\"});", rhino.Run("ceph:sections?setinitialstates=1"));
            Assert.Contains($"\"guid\":\"{cut}\"", rhino.Run("ceph:sections?loaddocclippings=1"));
            Assert.Contains("UpdateDetailScales(", rhino.Run("ceph:sections?getscales=1"));
            Assert.Contains("UpdateDisplayTypes(", rhino.Run("ceph:sections?getdispmodes=1"));
        }

        [Fact]
        public void SelectingPlanesInRhinoReachesThePage()
        {
            var rhino = WithPanel(out string id);
            Assert.Contains($"UpdateClippingPlaneSelectedState({{\"guid\":\"{id}\",\"Selected\":\"True\"}});", rhino.Run("Select Cut"));
            Assert.Contains($"UpdateClippingPlaneSelectedState({{\"guid\":\"{id}\",\"Selected\":\"False\"}});", rhino.Run("Deselect Cut"));
            // SelNone sends one clear-all call rather than a per-plane update.
            Assert.Contains("ClearAllClippingPlaneSelectedState();", rhino.Run("Select Cut", "SelNone"));
            // Selecting a name no object has must neither report a selection change nor raise an
            // exception in the output.
            string none = rhino.Run("Select Porch");
            Assert.DoesNotContain("SelectedState", none);
            Assert.DoesNotContain("Exception", none);
        }

        [Fact]
        public void NewNameRenamesThePlaneAsATextDot()
        {
            var rhino = WithPanel(out string id);
            // The name arrives percent-encoded; %20 becomes the space in "Long Section".
            string page = rhino.Run($"ceph:sections?guid={id}&newname=Long%20Section");

            Assert.Contains($"UpdateDraftingPlaneName({{\"guid\":\"{id}\",\"name\":\"Long Section\"}});", page);
            // Renaming also switches the plane's label to show its name as a text dot.
            Assert.Equal(SectionLabelStyle.TextDotFromName, rhino.Eval(i => Plane(i).Attributes.ClippingPlaneLabelStyle, id));
        }

        [Fact]
        public void NewDepthTurnsDepthOnOrOff()
        {
            var rhino = WithPanel(out string id);
            // The depth is echoed with two decimals (7.50) and stored in the table as 7.5.
            Assert.Contains($"UpdateDraftingPlaneDepth({{\"guid\":\"{id}\",\"depth\":7.50}});", rhino.Run($"ceph:sections?guid={id}&newdepth=7.5"));
            Assert.Equal(7.5, rhino.Eval(i => SectionsTable.Instance.GetDepth(new Guid(i)), id));

            // A depth of 0 switches the plane's depth off rather than storing a zero depth.
            rhino.Run($"ceph:sections?guid={id}&newdepth=0");
            Assert.False(rhino.Eval(i => Plane(i).ClippingPlaneGeometry.PlaneDepthEnabled, id));
        }

        [Fact]
        public void EnableClippingSwitchesTheActiveViewportAndRefusesALayout()
        {
            var rhino = WithPanel(out string id);
            rhino.Run("SetActiveViewport Front");
            // The toggle sent is the next action the page offers, so enabling clipping sends
            // "Disable" and disabling sends "Enable".
            Assert.Contains($"UpdateDraftingPlaneState({{\"guid\":\"{id}\",\"toggle\":\"Disable\"}});", rhino.Run($"ceph:sections?guid={id}&enableclipping=enable"));
            Assert.True(ClipsActiveViewport(rhino, id));
            Assert.Contains($"UpdateDraftingPlaneState({{\"guid\":\"{id}\",\"toggle\":\"Enable\"}});", rhino.Run($"ceph:sections?guid={id}&enableclipping=disable"));
            Assert.False(ClipsActiveViewport(rhino, id));

            rhino.Run("Layout");
            // On a layout page the message is refused with this text, and the active viewport
            // stays unclipped.
            Assert.Contains("Can Only Apply Clipping Planes to Modeling Views or Detail Views", rhino.Run($"ceph:sections?guid={id}&enableclipping=enable"));
            Assert.False(ClipsActiveViewport(rhino, id));
        }

        [Fact]
        public void SetViewLooksAtThePlaneInParallel()
        {
            var rhino = WithPanel(out string id);
            rhino.Run($"ceph:sections?guid={id}&setview=1");
            // The plane is 10 x 10 on world XY from the origin: its centre is 5,5,0.
            Assert.StartsWith("Perspective: Parallel, lens 50, size 800x600, camera 5,5,0, target 5,5,10, up 0,-1,0", rhino.Run("ViewportProperties").Trim());
        }

        [Fact]
        public void SetViewOnALayoutTurnsThePickedDetails()
        {
            var rhino = WithPanel(out string id);
            // The detail is placed from the two corners that follow the message and takes the
            // plane's name, which is why "SetActiveViewport Cut" finds it.
            rhino.Run("Layout", $"ceph:sections?guid={id}&createdetail=Full%20Size%2CShaded", "0,0", "200,100", "SetActiveViewport Cut");
            // The detail is turned to perspective first, so that the later check shows Set View
            // changed it.
            rhino.Eval(() => { RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ChangeToPerspectiveProjection(true, 50); return true; });
            rhino.Run("SetActiveViewport Page 1");

            // On a layout, Set View asks which details to turn, and the next line answers with the
            // detail named Cut.
            Assert.Contains("Choose Details:", rhino.Run($"ceph:sections?guid={id}&setview=1", "Cut"));
            rhino.Run("SetActiveViewport Cut");
            Assert.StartsWith("Cut: Parallel", rhino.Run("ViewportProperties").Trim());
        }

        [Fact]
        public void DeleteClippingTakesThePlaneOutOfDocumentAndTable()
        {
            var rhino = WithPanel(out string id);
            rhino.Run($"ceph:sections?guid={id}&deleteclipping=1");
            Assert.Null(rhino.Eval(i => Plane(i), id));
            // The plane's row leaves the panel's table along with the object.
            Assert.Equal("0 Clipping Planes", rhino.Run("CephPrintClippingPlanes").Trim());
        }

        [Fact]
        public void CreateDetailMakesALockedClippedDetailOnALayout()
        {
            var rhino = WithPanel(out string id);
            string message = $"ceph:sections?guid={id}&createdetail=1%2F4%22%3D1'-0%22%2CTechnical";
            // Outside a layout, createdetail is refused before any corner is asked for.
            Assert.Contains("Active view is not a layout.", rhino.Run(message));

            // An empty line answers the first corner prompt, which cancels, and no detail is
            // added.
            rhino.Run("Layout", message, "");
            Assert.Equal(0, rhino.Eval(() => ((RhinoPageView)RhinoDoc.ActiveDoc.Views.ActiveView).GetDetailViews().Length));

            // The corners 10,10 and 110,60 give a detail 100 wide and 50 high.
            string page = rhino.Run(message, "10,10", "110,60");
            var detail = rhino.Eval(() =>
            {
                var d = ((RhinoPageView)RhinoDoc.ActiveDoc.Views.ActiveView).GetDetailViews().Single();
                // A scale of 1/4 inch to 12 inches gives a page-to-model ratio of 1/48, so
                // multiplying by 48 yields 1.
                return $"{d.Attributes.Name} {d.DetailGeometry.PageToModelRatio * 48} {d.DetailGeometry.IsProjectionLocked} {d.Viewport.DisplayMode.EnglishName} {d.Viewport.IsParallelProjection} {d.Viewport.Size}";
            });
            Assert.Equal("Cut 1 True Technical True {Width=100, Height=50}", detail);
            // The new detail's viewport is added to the viewports the plane clips, and the page is
            // told the plane is now active there.
            Assert.True(rhino.Eval(i => Plane(i).ClippingPlaneGeometry.ViewportIds().Contains(
                ((RhinoPageView)RhinoDoc.ActiveDoc.Views.ActiveView).GetDetailViews()[0].Viewport.Id), id));
            Assert.Contains($"UpdateDraftingPlaneState({{\"guid\":\"{id}\",\"toggle\":\"Disable\"}});", page);
        }

        [Fact]
        public void MessagesForAnObjectThatIsNoPlaneLeaveItAndTheNextPlaneIsListed()
        {
            var rhino = WithPanel(out string id);
            rhino.Run("Layout", $"ceph:sections?guid={id}&createdetail=Full%20Size%2CShaded", "0,0", "200,100", "SetActiveViewport Perspective");
            string detail = rhino.Eval(() => RhinoDoc.ActiveDoc.Objects.OfType<DetailViewObject>().Single().Id.ToString());

            // A detail's id is passed where a plane's id is expected. The three messages must
            // leave it untouched rather than throw, so its name stays "Cut".
            string page = rhino.Run($"ceph:sections?guid={detail}&newname=Plan", $"ceph:sections?guid={detail}&setview=1", $"ceph:sections?guid={detail}&deleteclipping=1");
            Assert.DoesNotContain("Exception", page);
            Assert.Equal("Cut", rhino.Eval(i => RhinoDoc.ActiveDoc.Objects.Find(new Guid(i)).Attributes.Name, detail));
            // The detail's changes do not keep a new plane out of the table.
            Assert.Contains("CreateDraftingPlaneStrip({\"name\":\"Second\"", rhino.Run("ClippingPlane Second"));
        }

        [Fact]
        public void ListenerKeepsTableAndPageInStepWithTheDocument()
        {
            var rhino = Session.Start();
            // The panel is open before the plane exists, so every update here comes from the
            // document listener and not from the initial load.
            rhino.Run("CephSectionsPanel");
            string page = rhino.Run("ClippingPlane Cut");
            string id = PlaneId(rhino, "Cut");
            Assert.Contains($"CreateDraftingPlaneStrip({{\"name\":\"Cut\",\"guid\":\"{id}\",\"depth\":0.00,\"active\":\"True\"", page);
            // A new plane clips the active viewport, so its toggle reads "Disable".
            Assert.Contains($"UpdateDraftingPlaneState({{\"guid\":\"{id}\",\"toggle\":\"Disable\"}});", page);

            Assert.Contains($"RemoveDraftingPlaneStrip({{\"guid\":\"{id}\"}});", rhino.Run("Delete Cut"));
            Assert.Equal("0 Clipping Planes", rhino.Run("CephPrintClippingPlanes").Trim());
            // Undo restores the same id, and the listener adds it back to both the page and the
            // table.
            Assert.Contains($"CreateDraftingPlaneStrip({{\"name\":\"Cut\",\"guid\":\"{id}\"", rhino.Run("Undo"));
            Assert.Equal($"1 Clipping Planes\nCut {id}", rhino.Run("CephPrintClippingPlanes").Trim().Replace("\r", ""));

            Assert.Contains($"UpdateDraftingPlaneName({{\"guid\":\"{id}\",\"name\":\"Plan\"}});", rhino.Run($"SetObjectName {id} Plan"));
            // Commands that change clipping outside the panel still reach the page, with the
            // toggle again showing the next action.
            Assert.Contains($"UpdateDraftingPlaneState({{\"guid\":\"{id}\",\"toggle\":\"Enable\"}});", rhino.Run("DisableClippingPlane Plan"));
            Assert.Contains($"UpdateDraftingPlaneState({{\"guid\":\"{id}\",\"toggle\":\"Disable\"}});", rhino.Run("EnableClippingPlane Plan"));
            // Switching to a viewport the plane does not clip sends "Enable", so the state tracks
            // the active viewport and not only the plane.
            Assert.Contains($"UpdateDraftingPlaneState({{\"guid\":\"{id}\",\"toggle\":\"Enable\"}});", rhino.Run("SetActiveViewport Right"));
            // The command sets the name Level\2, and the JSON sent to the page escapes the
            // backslash as Level\\2.
            Assert.Contains($"UpdateDraftingPlaneName({{\"guid\":\"{id}\",\"name\":\"Level\\\\2\"}});", rhino.Run($"SetObjectName {id} Level\\2"));
        }
    }
}
