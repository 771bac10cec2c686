/*
 * STAND-IN for the update server: serves the files of one folder under /updates/pe7/, e.g. the
 * folder's manifest.txt (version=…, file=…, sha256=…, notes:) and the setup file it names.
 */
using System.IO;
using System.Net;

namespace AccountsServer
{
    public static class UpdateStandIn
    {
        public const string Prefix = "/updates/pe7/";

        public static void Handle(HttpListenerContext context, string folder)
        {
            string name = Path.GetFileName(context.Request.Url.AbsolutePath.Substring(Prefix.Length));
            string path = Path.Combine(folder, name);
            if (name.Length == 0 || !File.Exists(path))
            {
                context.Response.StatusCode = 404;
                return;
            }

            byte[] bytes = File.ReadAllBytes(path);
            context.Response.ContentType = name.EndsWith(".txt") ? "text/plain; charset=utf-8" : "application/octet-stream";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
