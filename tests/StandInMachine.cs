/*
 * Sets up a throwaway test machine per test: a temporary root, process-wide environment variables
 * pointing setup code at it, and a local HTTP listener serving files from stubs/mirror. The
 * constructor starts the listener and a background thread that hands each request to the thread
 * pool, where Respond streams the file in 64-byte chunks. Installer requests can be slowed or
 * replaced with junk through the flags. Dispose closes the listener and deletes the root.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PaintDotNet.Setup.Tests
{
    /// <summary>
    /// A fresh stand-in machine for each test: its own DOTNET_ROOT and Mono registry, the stand-ins
    /// in stubs/bin, and stubs/mirror served on 127.0.0.1 as the download servers.
    /// </summary>
    public abstract class StandInMachine
        : IDisposable
    {
        /// <summary>
        /// Resolved by walking four levels up from the build output directory, so it depends on
        /// that layout.
        /// </summary>
        protected static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
        /// <summary>
        /// A new GUID-named directory per instance; it is not created here, only deleted in Dispose
        /// if it exists.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly HttpListener listener = new HttpListener();
        protected int Requests;
        protected bool IsInstallerSlow;
        protected bool IsInstallerCorrupt;

        static StandInMachine()
        {
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Stubs, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        protected StandInMachine()
        {
            // Port 0 lets the OS choose a free port, which the listener then reuses.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            string mirror = $"http://127.0.0.1:{((IPEndPoint)portFinder.LocalEndpoint).Port}/";
            portFinder.Stop();
            this.listener.Prefixes.Add(mirror);
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();

            Environment.SetEnvironmentVariable("SETUP_DOWNLOAD_MIRROR", mirror);
            Environment.SetEnvironmentVariable("DOTNET_ROOT", this.DotNetRoot);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(this.root, "registry"));
            // Null removes the variable, so a value from the shell or an earlier test doesn't
            // carry over.
            Environment.SetEnvironmentVariable("WINDOWS_VERSION", null);
            Environment.CurrentDirectory = Path.Combine(Stubs, "bin");
        }

        protected string DotNetRoot => Path.Combine(this.root, "dotnet");

        public void Dispose()
        {
            this.listener.Close();
            if (Directory.Exists(this.root))
            {
                Directory.Delete(this.root, true);
            }
        }

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context = this.listener.GetContext();
                Interlocked.Increment(ref this.Requests);
                ThreadPool.QueueUserWorkItem(_ => this.Respond(context));
            }
        }

        private void Respond(HttpListenerContext context)
        {
            try
            {
                // AbsolutePath begins with '/', so concatenation is used; Path.Combine would drop
                // the mirror prefix for a rooted path.
                string path = Path.Combine(Stubs, "mirror") + context.Request.Url.AbsolutePath;
                bool isInstaller = path.EndsWith(".exe");
                byte[] body = this.IsInstallerCorrupt && isInstaller ? Encoding.ASCII.GetBytes("not a program") : File.ReadAllBytes(path);
                context.Response.ContentLength64 = body.Length;
                for (int offset = 0; offset < body.Length; offset += 64)
                {
                    context.Response.OutputStream.Write(body, offset, Math.Min(64, body.Length - offset));
                    // For example, a 1,000-byte installer takes 16 writes with 100 ms after each,
                    // about 1.6 seconds.
                    Thread.Sleep(this.IsInstallerSlow && isInstaller ? 100 : 0);
                }

                context.Response.Close();
            }
            catch (Exception)
            {
                // A missing file or write error ends up here and drops the connection.
                context.Response.Abort();
            }
        }
    }
}
