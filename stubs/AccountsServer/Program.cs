/*
 * STAND-IN, not part of the program: a small HTTP server on 127.0.0.1 that takes the place of the
 * account/licence and update server (https://accounts.example/) that can't be reached from here.
 * PEAccessService sends its requests here when the environment variable PE_SERVER_URL holds this
 * server's address. AccountStandIn answers /queries/ (user query answered, licence always refused);
 * UpdateStandIn serves /updates/pe7/ from a folder.
 *
 * Start: dotnet run --project stubs/AccountsServer -- <port> <updates folder>
 * then:  PE_SERVER_URL=http://127.0.0.1:<port>/
 */
using System;
using System.Net;
using System.Threading;

namespace AccountsServer
{
    public class StandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string updatesFolder;

        public string BaseUrl { get; }

        public StandInServer(int port, string updatesFolder)
        {
            this.updatesFolder = updatesFolder;
            BaseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }

                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        string path = context.Request.Url.AbsolutePath;
                        if (path.StartsWith("/queries/"))
                            AccountStandIn.Handle(context);
                        else if (path.StartsWith(UpdateStandIn.Prefix))
                            UpdateStandIn.Handle(context, updatesFolder);
                        else
                            context.Response.StatusCode = 404;
                    }
                    catch (Exception)
                    {
                        context.Response.StatusCode = 500;
                    }
                    finally
                    {
                        context.Response.Close();
                    }
                });
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string folder = args.Length > 1 ? args[1] : Environment.CurrentDirectory;

            using (StandInServer server = new StandInServer(port, folder))
            {
                server.Start();
                Console.WriteLine($"Stand-in account/update server at {server.BaseUrl} (updates from {folder}).");
                Console.WriteLine($"Set PE_SERVER_URL={server.BaseUrl} for the program. Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
