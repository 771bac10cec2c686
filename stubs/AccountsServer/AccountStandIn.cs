/*
 * STAND-IN for the account/licence server: answers the user query for any user name and ALWAYS
 * refuses the licence (an empty answer: no licence for any user or machine). It holds no keys and
 * makes none, so a program pointed here stays locked.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace AccountsServer
{
    public static class AccountStandIn
    {
        public static void Handle(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var form = HttpUtility.ParseQueryString(body);
            string user = form["user"] ?? string.Empty;

            string answer;
            switch (context.Request.Url.AbsolutePath)
            {
                case "/queries/get_user.php":
                    // id|first name|-|last name|-|-|group, the fields AccessService.GetUser reads.
                    answer = user.Length == 0 ? string.Empty : $"1|{user}||Stand-in|||guest";
                    break;
                case "/queries/get_license.php":
                    answer = string.Empty;
                    break;
                default:
                    context.Response.StatusCode = 404;
                    return;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
