// Stand-in for Rhino (RhinoCommon): the application, the document and its events, held in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.PlugIns;
using Rhino.UI;

namespace Rhino
{
    public static class RhinoApp
    {
        public static event EventHandler Idle;

        /// <summary>The command line: plug-in text goes to standard output.</summary>
        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>Asks the command line and reads the answer from the next input line.</summary>
        internal static string Ask(string prompt)
        {
            Console.WriteLine(prompt + ":");
            return Console.ReadLine()?.Trim() ?? "";
        }

        /// <summary>Runs a plug-in command by its English name; false when no command has it.</summary>
        public static bool RunScript(string script, bool echo)
        {
            // The whole script is taken as one command name, so macros, command options and
            // Rhino's own commands do not run here, and text with a space after the name finds
            // nothing.
            string name = script.Trim();
            if (!Rhino.Commands.Command.TryFind(name, out var command))
                return false;
            if (echo) WriteLine("Command: " + command.EnglishName);
            command.Execute(RhinoDoc.ActiveDoc);
            return true;
        }

        /// <summary>Stand-in only: the host raises Idle when the command line waits.</summary>
        public static void RaiseIdle() => Events.Raise(Idle, null, EventArgs.Empty);
    }

    /// <summary>Raises an event handler by handler, reporting a failing one as Rhino does and going on.</summary>
    internal static class Events
    {
        public static void Raise<T>(EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if (handler == null) return;
            foreach (EventHandler<T> h in handler.GetInvocationList())
                Guard(() => h(sender, args));
        }

        public static void Raise(EventHandler handler, object sender, EventArgs args)
        {
            if (handler == null) return;
            foreach (EventHandler h in handler.GetInvocationList())
                Guard(() => h(sender, args));
        }

        public static void Guard(Action action)
        {
            try { action(); }
            catch (Exception ex) { RhinoApp.WriteLine("Exception in plug-in: " + ex.GetType().Name + ": " + ex.Message); }
        }
    }

    public enum UnitSystem { None = 0, Inches = 8, Feet = 9, Millimeters = 2, Centimeters = 3, Meters = 4 }

    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(RhinoDoc doc) { Document = doc; }
        public RhinoDoc Document { get; }
    }

    public class DocumentOpenEventArgs : DocumentEventArgs
    {
        public DocumentOpenEventArgs(RhinoDoc doc) : base(doc) { }
    }

    public class RhinoDoc
    {
        static uint s_serial;

        RhinoDoc()
        {
            RuntimeSerialNumber = ++s_serial;
            Objects = new ObjectTable(this);
            Views = new ViewTable(this);
        }

        public static RhinoDoc ActiveDoc { get; private set; }
        public uint RuntimeSerialNumber { get; }
        public ObjectTable Objects { get; }
        public ViewTable Views { get; }
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public UnitSystem PageUnitSystem { get; set; } = UnitSystem.Millimeters;

        public static event EventHandler<DocumentEventArgs> CloseDocument;
        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocumentInitialViewUpdate;
        public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> UndeleteRhinoObject;
        public static event EventHandler<RhinoReplaceObjectEventArgs> ReplaceRhinoObject;
        public static event EventHandler<RhinoModifyObjectAttributesEventArgs> ModifyObjectAttributes;
        public static event EventHandler<RhinoObjectSelectionEventArgs> SelectObjects;
        public static event EventHandler<RhinoObjectSelectionEventArgs> DeselectObjects;
        public static event EventHandler<RhinoDeselectAllObjectsEventArgs> DeselectAllObjects;

        internal static void OnAdd(RhinoObject obj) => Events.Raise(AddRhinoObject, obj.Document, new RhinoObjectEventArgs(obj));
        internal static void OnDelete(RhinoObject obj) => Events.Raise(DeleteRhinoObject, obj.Document, new RhinoObjectEventArgs(obj));
        internal static void OnUndelete(RhinoObject obj) => Events.Raise(UndeleteRhinoObject, obj.Document, new RhinoObjectEventArgs(obj));
        /// <summary>
        /// The same object is passed as both old and new, where Rhino passes the object being
        /// replaced and its replacement as two different objects.
        /// </summary>
        internal static void OnReplace(RhinoObject obj) => Events.Raise(ReplaceRhinoObject, obj.Document, new RhinoReplaceObjectEventArgs(obj, obj));
        internal static void OnModifyAttributes(RhinoObject obj, ObjectAttributes oldAttributes, ObjectAttributes newAttributes) =>
            Events.Raise(ModifyObjectAttributes, obj.Document, new RhinoModifyObjectAttributesEventArgs(obj, oldAttributes, newAttributes));
        internal static void OnSelect(RhinoObject obj, bool selected) =>
            Events.Raise(selected ? SelectObjects : DeselectObjects, obj.Document, new RhinoObjectSelectionEventArgs(new[] { obj }));
        internal static void OnDeselectAll(RhinoDoc doc) => Events.Raise(DeselectAllObjects, doc, new RhinoDeselectAllObjectsEventArgs());

        /// <summary>
        /// A new document from the default template: Top, Front, Right (parallel) and Perspective
        /// (active). The document open before it is closed first.
        /// </summary>
        public static RhinoDoc Create(string modelTemplateFileName)
        {
            // The template file name is ignored, where Rhino builds the new document from that
            // template.
            var doc = StartNew();
            FinishOpen(doc);
            return doc;
        }

        public static RhinoDoc Open(string filePath, out bool wasAlreadyOpen)
        {
            // wasAlreadyOpen is always false, and the document is returned even when ReadFile
            // fails, where Rhino's Open returns null for a file it cannot read.
            wasAlreadyOpen = false;
            var doc = StartNew();
            doc.ReadFile(filePath, new FileReadOptions { OpenMode = true });
            FinishOpen(doc);
            return doc;
        }

        public bool Import(string filePath) => ReadFile(filePath, new FileReadOptions { ImportMode = true });

        static RhinoDoc StartNew()
        {
            if (ActiveDoc != null)
            {
                Events.Raise(CloseDocument, ActiveDoc, new DocumentEventArgs(ActiveDoc));
                Panels.CloseDocument(ActiveDoc);
            }
            ActiveDoc = new RhinoDoc();
            ActiveDoc.Views.AddDefaultViews();
            return ActiveDoc;
        }

        static void FinishOpen(RhinoDoc doc)
        {
            Panels.OpenDocument(doc);
            Events.Raise(EndOpenDocumentInitialViewUpdate, doc, new DocumentOpenEventArgs(doc));
        }

        /// <summary>Saves the clipping planes and every plug-in's chunk, in the stand-in's own format.</summary>
        public bool WriteFile(string path, FileWriteOptions options)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RhinoStandIn3dm");
                var planes = Objects.OfType<ClippingPlaneObject>().ToList();
                writer.Write(planes.Count);
                foreach (var plane in planes)
                    plane.Write(writer);
                // The options reach only the plug-ins: WriteSelectedObjectsOnly and
                // WriteGeometryOnly change nothing in what this method writes.
                var plugins = PlugIn.LoadedPlugIns.Where(p => p.CallShouldWrite(options)).ToList();
                writer.Write(plugins.Count);
                foreach (var plugin in plugins)
                {
                    var archive = new BinaryArchiveWriter();
                    plugin.CallWrite(this, archive, options);
                    writer.Write(plugin.Id.ToString());
                    var bytes = archive.ToArray();
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }
            }
            return true;
        }

        bool ReadFile(string path, FileReadOptions options)
        {
            if (!File.Exists(path))
            {
                RhinoApp.WriteLine("File not found: " + path);
                return false;
            }
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.ReadString() != "RhinoStandIn3dm")
                {
                    RhinoApp.WriteLine("Not a stand-in 3dm file: " + path);
                    return false;
                }
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                    Objects.Add(ClippingPlaneObject.Read(reader));
                int chunks = reader.ReadInt32();
                for (int i = 0; i < chunks; i++)
                {
                    var id = new Guid(reader.ReadString());
                    var bytes = reader.ReadBytes(reader.ReadInt32());
                    var plugin = PlugIn.LoadedPlugIns.FirstOrDefault(p => p.Id == id);
                    if (plugin != null)
                        Events.Guard(() => plugin.CallRead(this, new BinaryArchiveReader(bytes), options));
                }
            }
            return true;
        }
    }
}

namespace Rhino.Runtime
{
    public class DocumentCollectedException : Exception { }
}
