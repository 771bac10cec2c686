/*
 * Performs the program's HTTP calls: form POSTs and GET downloads through a WebClient with a
 * ten-second timeout and a fixed user-agent header. Each call returns the reply text, or an empty
 * string when it did not complete. Each call also records in the thread's LastRequestFailed
 * whether the transport itself failed, so callers can tell a lost connection from an unhelpful
 * reply.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using PECore;

namespace PEAccessService
{
    public class RequestService
    {
        private const int RequestTimeoutInMs = 10000;

        public const string ServerUrlVariable = "PE_SERVER_URL";

        /// <summary>
        /// Адресът на сървъра за акаунти и актуализации. Променливата на средата PE_SERVER_URL
        /// го насочва другаде (например към stubs/AccountsServer на тази машина).
        /// </summary>
        public static string ServerBaseUrl
        {
            get
            {
                string url = Environment.GetEnvironmentVariable(ServerUrlVariable);
                return string.IsNullOrEmpty(url) ? "https://accounts.example/" : url.TrimEnd('/') + "/";
            }
        }

        // Дали последното обръщение е фалирало по МРЕЖА (не отговор от сървъра).
        // Стойността има смисъл само веднага след обръщение към сървъра
        // от извикващия — затова е нишкова: паралелно пускани проверки
        // иначе биха смесили флаговете си.
        [ThreadStatic]
        public static bool LastRequestFailed;

        static RequestService()
        {
            // .NET 4.8 без явна заявка може да употребява само TLS 1.0/1.1,
            // а сървърът ги отказва.
            System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        public static string PostRespond(string url, NameValueCollection values)
        {
            string respond = string.Empty;
            // The flag is set to failed first and cleared only after the upload returns. An
            // exception in the call therefore leaves it true, while an empty reply from the server
            // leaves it false.
            LastRequestFailed = true;

            using (WebClient webClient = CreateClient())
            {
                TryExecute.ThisCode(() =>
                {
                    byte[] responseBytes = webClient.UploadValues(url, "POST", values);
                    LastRequestFailed = false;
                    respond = Encoding.UTF8.GetString(responseBytes);
                }, "PostRespond");
            }

            return respond;
        }

        public static string GetRespond(string request)
        {
            using (WebClient webClient = CreateClient())
            {
                return GetRespond(webClient, request);
            }
        }

        private static string GetRespond(WebClient webClient, string request)
        {
            string respond = string.Empty;
            string encodedRespond = string.Empty;
            LastRequestFailed = true;

            TryExecute.ThisCode(() =>
            {
                respond = webClient.DownloadString(request);
                LastRequestFailed = false;
                encodedRespond = ConvertToUtf8(respond);
            }, "GetRespond");

            return encodedRespond;
        }

        private static WebClient CreateClient()
        {
            return new TimeoutWebClient(RequestTimeoutInMs)
            {
                Headers = { {"user-agent", "user-central-client"} }
            };
        }

        /// <summary>
        /// DownloadString decodes with WebClient.Encoding, which defaults to Encoding.Default.
        /// Turning the text back into those bytes and reading them as UTF-8 reinterprets the reply
        /// as UTF-8.
        /// </summary>
        private static string ConvertToUtf8(string stringForConverting)
        {
            byte[] charArray = Encoding.Default.GetBytes(stringForConverting);
            return Encoding.UTF8.GetString(charArray);
        }

        private class TimeoutWebClient : WebClient
        {
            private readonly int timeoutInMs;

            public TimeoutWebClient(int timeoutInMs)
            {
                this.timeoutInMs = timeoutInMs;
            }

            /// <summary>
            /// WebClient has no timeout setting of its own, so every request it creates gets one
            /// here. With 10000 ms, a silent server holds a call for about ten seconds.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                if (request != null)
                {
                    request.Timeout = timeoutInMs;
                }
                return request;
            }
        }
    }
}
