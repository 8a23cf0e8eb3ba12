// Stand-in for Rhino (RhinoCommon): commands, plug-ins and their loader, and the file archive a
// plug-in writes its document data into.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4 }

    public enum RunMode { Interactive = 0, Scripted = 1 }

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string englishName, Result result) { CommandEnglishName = englishName; CommandResult = result; }
        public string CommandEnglishName { get; }
        public Result CommandResult { get; }
    }

    public abstract class Command
    {
        static readonly Dictionary<string, Command> s_commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        protected Command() { PlugIn = Rhino.PlugIns.PlugIn.Loading; }

        public abstract string EnglishName { get; }
        public Rhino.PlugIns.PlugIn PlugIn { get; }

        public static event EventHandler<CommandEventArgs> EndCommand;

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal static bool TryFind(string englishName, out Command command) => s_commands.TryGetValue(englishName, out command);

        /// <summary>As Rhino does, a second command with a name already taken is refused.</summary>
        internal static void Register(Command command)
        {
            if (s_commands.TryGetValue(command.EnglishName, out var first))
            {
                RhinoApp.WriteLine($"Command \"{command.EnglishName}\" of {command.GetType().FullName} not registered: {first.GetType().FullName} has that name.");
                return;
            }
            s_commands.Add(command.EnglishName, command);
        }

        internal Result Execute(RhinoDoc doc)
        {
            var result = Result.Failure;
            Events.Guard(() => result = RunCommand(doc, RunMode.Interactive));
            OnEndCommand(EnglishName, result);
            return result;
        }

        /// <summary>Stand-in only: raised after each command, the plug-in's and the host's own.</summary>
        public static void OnEndCommand(string englishName, Result result) =>
            Events.Raise(EndCommand, null, new CommandEventArgs(englishName, result));
    }
}

namespace Rhino.PlugIns
{
    using Rhino.Commands;
    using Rhino.FileIO;

    public enum LoadReturnCode { Success = 1, ErrorShowDialog = 0, ErrorNoDialog = -1 }

    public abstract class PlugIn
    {
        static readonly List<PlugIn> s_loaded = new List<PlugIn>();

        internal static PlugIn Loading { get; private set; }
        internal static IEnumerable<PlugIn> LoadedPlugIns => s_loaded;

        public Guid Id => GetType().GUID;
        public string Name => GetType().Assembly.GetName().Name;

        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
        protected virtual bool ShouldCallWriteDocument(FileWriteOptions options) => false;
        protected virtual void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options) { }
        protected virtual void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) { }

        internal bool CallShouldWrite(FileWriteOptions options) => ShouldCallWriteDocument(options);
        internal void CallWrite(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options) => WriteDocument(doc, archive, options);
        internal void CallRead(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) => ReadDocument(doc, archive, options);

        /// <summary>
        /// Stand-in only, the loader: as Rhino does, creates the plug-in class of the assembly, then
        /// each public command class of it, then calls OnLoad.
        /// </summary>
        public static PlugIn LoadPlugIn(string assemblyPath)
        {
            Rhino.UI.EtoPlatform.Start();
            var assembly = Assembly.LoadFrom(Path.GetFullPath(assemblyPath));
            var types = assembly.GetExportedTypes().Where(t => !t.IsAbstract).ToList();
            var plugin = (PlugIn)Activator.CreateInstance(types.Single(t => typeof(PlugIn).IsAssignableFrom(t)));
            Loading = plugin;
            try
            {
                foreach (var type in types.Where(t => typeof(Command).IsAssignableFrom(t)))
                    Command.Register((Command)Activator.CreateInstance(type));
            }
            finally { Loading = null; }
            string message = "";
            var code = plugin.OnLoad(ref message);
            if (code != LoadReturnCode.Success)
            {
                RhinoApp.WriteLine($"Unable to load {plugin.Name}: {message}");
                return null;
            }
            s_loaded.Add(plugin);
            return plugin;
        }
    }
}

namespace Rhino.FileIO
{
    public class FileWriteOptions
    {
        public bool WriteGeometryOnly { get; set; }
        public bool WriteSelectedObjectsOnly { get; set; }
    }

    public class FileReadOptions
    {
        public bool ImportMode { get; set; }
        public bool InsertMode { get; set; }
        public bool ImportReferenceMode { get; set; }
        public bool OpenMode { get; set; }
    }

    public class BinaryArchiveWriter
    {
        readonly MemoryStream _stream = new MemoryStream();
        readonly BinaryWriter _writer;

        internal BinaryArchiveWriter() { _writer = new BinaryWriter(_stream); }

        internal byte[] ToArray() { _writer.Flush(); return _stream.ToArray(); }

        public void Write3dmChunkVersion(int major, int minor) { _writer.Write(major); _writer.Write(minor); }

        public void WriteByteArray(IEnumerable<byte> value)
        {
            var bytes = value.ToArray();
            _writer.Write(bytes.Length);
            _writer.Write(bytes);
        }
    }

    public class BinaryArchiveReader
    {
        readonly BinaryReader _reader;

        internal BinaryArchiveReader(byte[] bytes) { _reader = new BinaryReader(new MemoryStream(bytes)); }

        public void Read3dmChunkVersion(out int major, out int minor) { major = _reader.ReadInt32(); minor = _reader.ReadInt32(); }

        /// <summary>
        /// At the end of the stream, ReadBytes returns fewer bytes than the stored length without
        /// any error, where RhinoCommon's reader throws a BinaryArchiveException when a read fails.
        /// </summary>
        public byte[] ReadByteArray() => _reader.ReadBytes(_reader.ReadInt32());
    }
}
