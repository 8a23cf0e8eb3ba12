using System;
using System.IO;
using RhinoHost;

namespace Cephalopod.Tests
{
    /// <summary>
    /// One host with the plug-in loaded, in an application domain of its own, so that every test
    /// starts from a fresh Rhino. Run feeds command lines and returns what the command line and the
    /// pages showed; Eval runs a probe inside the session.
    /// </summary>
    public class Session : MarshalByRefObject
    {
        Host _host;

        public static Session Start()
        {
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory };
            var domain = AppDomain.CreateDomain("Rhino " + Guid.NewGuid(), null, setup);
            var session = (Session)domain.CreateInstanceAndUnwrap(typeof(Session).Assembly.FullName, typeof(Session).FullName);
            session.Output = session.Begin();
            return session;
        }

        /// <summary>What the start printed.</summary>
        public string Output { get; private set; }

        string Begin()
        {
            var output = new StringWriter();
            Console.SetOut(output);
            _host = new Host();
            _host.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cephalopod.dll"));
            return output.ToString();
        }

        public string Run(params string[] lines)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
            _host.Run();
            return output.ToString();
        }

        public T Eval<T>(Func<T> probe) => probe();

        public T Eval<TArg, T>(Func<TArg, T> probe, TArg arg) => probe(arg);

        public override object InitializeLifetimeService() => null;
    }
}
