// The host example standing in for Rhino: it loads the plug-in through the stand-in's loader, makes
// a new document, and reads Rhino's command line from standard input. Its own commands stand for
// what a user does in Rhino's interface; everything else is the plug-in's.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.PlugIns;
using Rhino.UI;

namespace RhinoHost
{
    public class Host
    {
        public static int Main(string[] args)
        {
            var host = new Host();
            if (!host.Start(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cephalopod.dll")))
                return 1;
            host.Run();
            return 0;
        }

        static RhinoDoc Doc => RhinoDoc.ActiveDoc;
        static RhinoView ActiveView => Doc.Views.ActiveView;

        public bool Start(string pluginPath)
        {
            if (PlugIn.LoadPlugIn(pluginPath) == null) return false;
            RhinoDoc.Create(null);
            Settle();
            return true;
        }

        /// <summary>Reads command lines until Exit or the end of the input.</summary>
        public void Run()
        {
            string line;
            while ((line = Console.ReadLine()) != null && Execute(line)) { }
        }

        /// <summary>Runs one command line; false for Exit.</summary>
        public bool Execute(string line)
        {
            line = line.Trim();
            if (line == "") return true;
            if (line.Equals("Exit", StringComparison.OrdinalIgnoreCase)) return false;
            if (line.StartsWith("ceph:"))
                SendPageMessage(line);
            else if (!RhinoApp.RunScript(line, false))
            {
                string name = line.Split(' ')[0];
                Result result = Result.Failure;
                try { result = RunHostCommand(name, line.Substring(name.Length).Trim()); }
                catch (Exception ex) { RhinoApp.WriteLine($"{name}: {ex.Message}"); }
                if (result != Result.UnknownCommand) Rhino.Commands.Command.OnEndCommand(name, result);
            }
            Doc.Views.Redraw();
            Settle();
            return true;
        }

        /// <summary>The command line waits: Rhino raises Idle while it does.</summary>
        static void Settle()
        {
            for (int i = 0; i < 3; i++) RhinoApp.RaiseIdle();
        }

        /// <summary>A message from a page: the web view showing that page navigates to it.</summary>
        static void SendPageMessage(string message)
        {
            var uri = new Uri(message);
            foreach (var id in Panels.GetOpenPanelIds())
                if (Panels.GetPanel(id, Doc) is Panel panel && panel.Content is WebView webView &&
                    webView.Url != null && Path.GetFileName(webView.Url.LocalPath).IndexOf(uri.AbsolutePath, StringComparison.OrdinalIgnoreCase) >= 0)
                    webView.Url = uri;
        }

        static Result RunHostCommand(string name, string args)
        {
            string[] words = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (name.ToLowerInvariant())
            {
                case "clippingplane":
                    var attributes = new ObjectAttributes { Name = args == "" ? null : args };
                    var id = Doc.Objects.AddClippingPlane(ActiveView.ActiveViewport.GetConstructionPlane().Plane, 10, 10, new[] { ActiveView.ActiveViewportID }, attributes);
                    RhinoApp.WriteLine($"Clipping plane {id} added");
                    return Result.Success;
                case "enableclippingplane":
                    return Clipping(args, c => c.AddClipViewport(ActiveView.ActiveViewport, true));
                case "disableclippingplane":
                    return Clipping(args, c => c.RemoveClipViewport(ActiveView.ActiveViewport, true));
                case "setobjectname":
                    var named = FindObject(words.FirstOrDefault() ?? "");
                    if (named == null) return Result.Nothing;
                    named.Attributes.Name = args.Substring(words[0].Length).Trim();
                    return named.CommitChanges() ? Result.Success : Result.Failure;
                case "select":
                    return Doc.Objects.Select(FindObject(args)?.Id ?? Guid.Empty) ? Result.Success : Result.Nothing;
                case "deselect":
                    return Doc.Objects.Select(FindObject(args)?.Id ?? Guid.Empty, false) ? Result.Success : Result.Nothing;
                case "selnone":
                    Doc.Objects.UnselectAll();
                    return Result.Success;
                case "delete":
                    return Doc.Objects.Delete(FindObject(args)?.Id ?? Guid.Empty, true) ? Result.Success : Result.Nothing;
                case "undo":
                    if (Doc.Objects.UndoDelete()) return Result.Success;
                    RhinoApp.WriteLine("Nothing to undo");
                    return Result.Nothing;
                case "setactiveviewport":
                    return SetActiveViewport(args);
                case "viewportsize":
                    ActiveView.ActiveViewport.Size = new Size(int.Parse(words[0]), int.Parse(words[1]));
                    return Result.Success;
                case "lens":
                    ActiveView.ActiveViewport.Camera35mmLensLength = double.Parse(args, CultureInfo.InvariantCulture);
                    return Result.Success;
                case "viewportproperties":
                    RhinoApp.WriteLine(ActiveView.ActiveViewport.Describe());
                    return Result.Success;
                case "layout":
                    Doc.Views.AddPageView(args == "" ? "Page " + (Doc.Views.GetViewList(ViewTypeFilter.Page).Length + 1) : args);
                    return Result.Success;
                case "new":
                    RhinoDoc.Create(null);
                    return Result.Success;
                case "save":
                    return Doc.WriteFile(args, new FileWriteOptions()) ? Result.Success : Result.Failure;
                case "open":
                    RhinoDoc.Open(args, out _);
                    return Result.Success;
                case "import":
                    return Doc.Import(args) ? Result.Success : Result.Failure;
                case "click":
                    MouseCallback.RaiseMouseUp(ActiveView, new Point(int.Parse(words[0]), int.Parse(words[1])));
                    return Result.Success;
                case "viewcapturetofile":
                    using (var bitmap = new ViewCapture { Width = ActiveView.Size.Width, Height = ActiveView.Size.Height }.CaptureToBitmap(ActiveView))
                        bitmap.Save(args, ImageFormat.Png);
                    RhinoApp.WriteLine("Captured " + args);
                    return Result.Success;
            }
            RhinoApp.WriteLine("Unknown command: " + name);
            return Result.UnknownCommand;
        }

        static RhinoObject FindObject(string nameOrId) =>
            Guid.TryParse(nameOrId, out var id) ? Doc.Objects.Find(id) : Doc.Objects.FirstOrDefault(o => o.Attributes.Name == nameOrId);

        static Result Clipping(string nameOrId, Func<ClippingPlaneObject, bool> change) =>
            FindObject(nameOrId) is ClippingPlaneObject clip && change(clip) ? Result.Success : Result.Nothing;

        /// <summary>A view by name, or a detail of the active layout by its title, or the layout page itself.</summary>
        static Result SetActiveViewport(string name)
        {
            if (ActiveView is RhinoPageView page)
            {
                var detail = page.GetDetailViews().FirstOrDefault(d => d.Attributes.Name == name);
                if (detail != null) return page.SetActiveDetail(detail.Id) ? Result.Success : Result.Failure;
                if (page.MainViewport.Name == name && page.ActiveViewport != page.MainViewport)
                {
                    page.SetPageAsActive();
                    return Result.Success;
                }
            }
            var view = Doc.Views.FirstOrDefault(v => v.MainViewport.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (view == null)
            {
                RhinoApp.WriteLine("No viewport named " + name);
                return Result.Nothing;
            }
            Doc.Views.ActiveView = view;
            return Result.Success;
        }
    }
}
