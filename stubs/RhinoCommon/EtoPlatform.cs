// Stand-in for the Eto platform that Rhino provides: handlers for Panel, WebView and
// SelectFolderDialog that keep their values in memory. A web view prints what its page receives
// (ExecuteScript) on the command line; a folder dialog asks the command line for a path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Eto.Forms;

namespace Rhino.UI
{
    public class EtoPlatform : Eto.Platform
    {
        public override string ID => "RhinoStandIn";

        internal static void Start()
        {
            if (Eto.Platform.Instance != null) return;
            var platform = new EtoPlatform();
            platform.Add(typeof(Panel.IHandler), () => Handler.Create(typeof(Panel.IHandler)));
            platform.Add(typeof(WebView.IHandler), () => Handler.Create(typeof(WebView.IHandler)));
            platform.Add(typeof(SelectFolderDialog.IHandler), () => Handler.Create(typeof(SelectFolderDialog.IHandler)));
            Eto.Platform.Initialize(platform);
        }
    }

    /// <summary>Answers every handler call: properties are stored, other members do nothing.</summary>
    public class Handler : DispatchProxy
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal static object Create(Type handlerType) =>
            typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create)).MakeGenericMethod(handlerType, typeof(Handler)).Invoke(null, null);

        protected override object Invoke(MethodInfo method, object[] args)
        {
            string name = method.Name;
            if (name.StartsWith("set_"))
            {
                if (name == "set_Url") return Navigate((Uri)args[0]);
                _values[name.Substring(4)] = args[0];
                return null;
            }
            if (name.StartsWith("get_") && _values.TryGetValue(name.Substring(4), out var value))
                return value;
            if (name == "ExecuteScript")
            {
                RhinoApp.WriteLine(PageName() + ": " + args[0]);
                return "";
            }
            if (name == "ShowDialog")
                return SelectFolder();
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }

        string PageName() => _values.TryGetValue("Url", out var url) ? Path.GetFileNameWithoutExtension(((Uri)url).LocalPath) : "page";

        /// <summary>DocumentLoading, then DocumentLoaded, also after a navigation the panel cancelled.</summary>
        object Navigate(Uri uri)
        {
            var webView = (WebView)_values["Widget"];
            var callback = (WebView.ICallback)((Eto.ICallbackSource)webView).Callback;
            var loading = new WebViewLoadingEventArgs(uri, true);
            callback.OnDocumentLoading(webView, loading);
            if (!loading.Cancel) _values["Url"] = uri;
            callback.OnDocumentLoaded(webView, new WebViewLoadedEventArgs(uri));
            return null;
        }

        /// <summary>The folder is read from the command line; an empty answer is Cancel.</summary>
        object SelectFolder()
        {
            string title = _values.TryGetValue("Title", out var t) ? (string)t : "Folder";
            string folder = RhinoApp.Ask(title);
            if (folder == "") return DialogResult.Cancel;
            _values["Directory"] = folder;
            return DialogResult.Ok;
        }
    }
}
