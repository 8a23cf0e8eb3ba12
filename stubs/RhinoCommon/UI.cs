// Stand-in for Rhino (RhinoCommon): panels, mouse callbacks and the command-line prompts.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.UI
{
    public enum PanelType { PerDoc, System }

    public enum ShowPanelReason { Show, ShowOnDeactivate, Hide }

    public interface IPanel
    {
        void PanelShown(uint documentSerialNumber, ShowPanelReason reason);
        void PanelHidden(uint documentSerialNumber, ShowPanelReason reason);
        void PanelClosing(uint documentSerialNumber, bool onCloseDocument);
    }

    /// <summary>Registered panels; a per-document panel has one instance a document, a system panel one in all.</summary>
    public static class Panels
    {
        class Registration
        {
            public Type Type;
            public PanelType Kind;
            public bool Visible;
            public readonly Dictionary<uint, object> Instances = new Dictionary<uint, object>();
            public uint Key(RhinoDoc doc) => Kind == PanelType.System ? 0 : doc?.RuntimeSerialNumber ?? 0;
        }

        static readonly Dictionary<Guid, Registration> s_panels = new Dictionary<Guid, Registration>();

        /// <summary>The first registration of a panel id is kept.</summary>
        public static void RegisterPanel(Rhino.PlugIns.PlugIn plugin, Type panelType, string caption, Icon icon, PanelType panelKind)
        {
            if (!s_panels.ContainsKey(panelType.GUID))
                s_panels.Add(panelType.GUID, new Registration { Type = panelType, Kind = panelKind });
        }

        public static void OpenPanel(Guid panelId) => OpenPanel(panelId, true);

        /// <summary>
        /// This stub ignores makeSelectedPanel; in Rhino it decides whether the opened panel also
        /// becomes the selected tab.
        /// </summary>
        public static void OpenPanel(Guid panelId, bool makeSelectedPanel)
        {
            if (!s_panels.TryGetValue(panelId, out var reg)) return;
            reg.Visible = true;
            Show(reg, RhinoDoc.ActiveDoc);
        }

        public static bool IsPanelVisible(Guid panelId) => s_panels.TryGetValue(panelId, out var reg) && reg.Visible;
        /// <summary>
        /// This stub ignores isSelectedTab and reports only whether the panel was opened. In Rhino,
        /// passing true also requires the panel to be the selected tab.
        /// </summary>
        public static bool IsPanelVisible(Guid panelId, bool isSelectedTab) => IsPanelVisible(panelId);

        public static object GetPanel(Guid panelId, RhinoDoc rhinoDoc) =>
            s_panels.TryGetValue(panelId, out var reg) && reg.Instances.TryGetValue(reg.Key(rhinoDoc), out var panel) ? panel : null;

        public static Guid[] GetOpenPanelIds() => s_panels.Where(p => p.Value.Visible).Select(p => p.Key).ToArray();

        static void Show(Registration reg, RhinoDoc doc)
        {
            uint key = reg.Key(doc);
            if (!reg.Instances.TryGetValue(key, out var panel))
            {
                Events.Guard(() => reg.Instances[key] = Activator.CreateInstance(reg.Type, doc.RuntimeSerialNumber));
                if (!reg.Instances.TryGetValue(key, out panel)) return;
            }
            Events.Guard(() => (panel as IPanel)?.PanelShown(doc.RuntimeSerialNumber, ShowPanelReason.Show));
        }

        internal static void CloseDocument(RhinoDoc doc)
        {
            foreach (var reg in s_panels.Values.Where(r => r.Kind == PanelType.PerDoc))
                if (reg.Instances.TryGetValue(doc.RuntimeSerialNumber, out var panel))
                {
                    Events.Guard(() => (panel as IPanel)?.PanelClosing(doc.RuntimeSerialNumber, true));
                    reg.Instances.Remove(doc.RuntimeSerialNumber);
                }
        }

        internal static void OpenDocument(RhinoDoc doc)
        {
            foreach (var reg in s_panels.Values.Where(r => r.Kind == PanelType.PerDoc && r.Visible).ToList())
                Show(reg, doc);
        }
    }

    public class MouseCallbackEventArgs : EventArgs
    {
        internal MouseCallbackEventArgs(RhinoView view, Point point) { View = view; ViewportPoint = point; }
        public RhinoView View { get; }
        public Point ViewportPoint { get; }
    }

    public abstract class MouseCallback
    {
        static readonly List<MouseCallback> s_enabled = new List<MouseCallback>();
        bool _enabled;

        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                s_enabled.Remove(this);
                if (value) s_enabled.Add(this);
            }
        }

        protected virtual void OnMouseUp(MouseCallbackEventArgs e) { }

        /// <summary>Stand-in only: the host's click, a mouse up at a point of a view.</summary>
        public static void RaiseMouseUp(RhinoView view, Point viewportPoint)
        {
            foreach (var callback in s_enabled.ToList())
                Events.Guard(() => callback.OnMouseUp(new MouseCallbackEventArgs(view, viewportPoint)));
        }
    }
}

namespace Rhino.Input
{
    public enum GetResult { NoResult, Cancel, Nothing, Option, Number, Color, Undo, Miss, Point, Object }

    public static class RhinoGet
    {
        /// <summary>Reads object names or ids, separated by commas, from the command line; an empty answer cancels.</summary>
        public static Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
        {
            // Rhino lets the user select matching objects in the viewports; this stub matches
            // typed names or ids instead.
            rhObjects = null;
            string answer = RhinoApp.Ask(prompt);
            if (answer == "") return Result.Cancel;
            var doc = RhinoDoc.ActiveDoc;
            var found = answer.Split(',').Select(a => a.Trim()).SelectMany(a => doc.Objects.Where(o =>
                (o.ObjectType & filter) != 0 && (o.Id.ToString().Equals(a, StringComparison.OrdinalIgnoreCase) || o.Attributes.Name == a))).Distinct().ToList();
            if (found.Count == 0) return acceptNothing ? Result.Nothing : Result.Cancel;
            rhObjects = found.Select(o => new ObjRef(o)).ToArray();
            return Result.Success;
        }

        /// <summary>Stand-in only: reads "x,y[,z]"; false for an empty or unreadable answer.</summary>
        internal static bool TryReadPoint(string prompt, out Point3d point)
        {
            point = Point3d.Unset;
            var parts = RhinoApp.Ask(prompt).Split(',');
            var values = new double[3];
            for (int i = 0; i < parts.Length && i < 3; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])) return false;
            if (parts.Length < 2) return false;
            point = new Point3d(values[0], values[1], values[2]);
            return true;
        }
    }
}

namespace Rhino.Input.Custom
{
    public class GetPointDrawEventArgs : EventArgs
    {
        internal GetPointDrawEventArgs(DisplayPipeline display, Point3d point) { Display = display; CurrentPoint = point; }
        public DisplayPipeline Display { get; }
        public RhinoViewport Viewport => Display.Viewport;
        public Point3d CurrentPoint { get; }
    }

    public class GetPoint : IDisposable
    {
        string _prompt = "Point";
        Point3d _point = Point3d.Unset;
        Result _result = Result.Cancel;

        public event EventHandler<GetPointDrawEventArgs> DynamicDraw;

        public void SetCommandPrompt(string prompt) { _prompt = prompt; }

        /// <summary>Reads the point from the command line; DynamicDraw runs once for it before it returns.</summary>
        public GetResult Get()
        {
            if (!RhinoGet.TryReadPoint(_prompt, out _point))
            {
                _result = Result.Cancel;
                return GetResult.Cancel;
            }
            _result = Result.Success;
            var view = RhinoDoc.ActiveDoc.Views.ActiveView;
            // In Rhino, DynamicDraw fires again and again as the cursor moves before the pick.
            // This stub draws once, after the point is read, onto a throwaway 1 x 1 bitmap.
            using (var bitmap = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bitmap))
                Events.Raise(DynamicDraw, this, new GetPointDrawEventArgs(new DisplayPipeline(view.ActiveViewport, g), _point));
            return GetResult.Point;
        }

        public Result CommandResult() => _result;
        public Point3d Point() => _point;
        /// <summary>
        /// Dispose does nothing in this stub, whereas Rhino's GetPoint releases its native getter
        /// here.
        /// </summary>
        public void Dispose() { }
    }
}
