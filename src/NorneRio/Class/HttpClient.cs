/*
 * A synchronous wrapper over HttpWebRequest with endpoint constants. Get and Post send one
 * request, read the whole body as UTF-8 into message, and return the numeric HTTP status. Error
 * statuses arrive as WebException, and both methods still read that response's body, so callers
 * see the server's code and message either way. A return of -1 means no HTTP response was
 * obtained, for example on a connection failure. Exceptions other than WebException propagate to
 * the caller. CheckValidationResult has the shape of a certificate validation callback.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace NorneRio.Class
{
    class HttpClient
    {
        public const String WEBSITE = "https://www.docshop.example";
        public const String LOGIN_URL = "https://www.docshop.example/v1/login";
        public const String WXAUTH_URL = "https://www.docshop.example/v1/wxauth";
        public const String FEEDBACK_URL = "https://www.docshop.example/v1/feedback";
        public const String REGISTER_URL = "https://www.docshop.example/v1/register";
        public const String FORGOT_URL = "https://www.docshop.example/v1/forgot";
        public const String NOTIFY_REGISTER = "https://www.docshop.example/v1/smsnotify/register";
        public const String NOTIFY_FORGOT = "https://www.docshop.example/v1/smsnotify/forgot";
        public const String UPGRADE_URL = "https://www.docshop.example/v1/upgrade_check";
        public const String GETUSER_URL = "https://www.docshop.example/v1/user";
        public const String ALIPAY_QUERY_ORDER = "https://www.docshop.example/alipay_query_order";

        public int Get(String url, out String message)
        {
            // message stays "" when no body is read. The 200 default is replaced by the real
            // status whenever a response arrives.
            message = "";
            int statusCode = 200;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);  
            request.Method = "GET";  
            request.ContentType = "application/json";  

            try
            {
                // GetResponse throws WebException for 4xx and 5xx statuses, so the catch block is
                // the normal path for those codes.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream myResponseStream = response.GetResponseStream();
                StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                message = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                myResponseStream.Close(); 

                statusCode = (int)response.StatusCode;
            }
            catch (WebException ex)
            {
                Console.WriteLine(ex.Message);
                // ex.Response is null when the request never got an HTTP reply, such as on DNS,
                // connection or timeout failures; that case returns -1.
                HttpWebResponse response = (HttpWebResponse)ex.Response;
                if (response == null)
                {
                    return -1;
                }

                Stream myResponseStream = response.GetResponseStream();
                StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                message = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                myResponseStream.Close();

                statusCode = (int)response.StatusCode;
            }

            return statusCode;
        }

        // 仅接受无错误的证书
        public bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // A certificate passes only when there are no chain, name or availability errors.
            return errors == SslPolicyErrors.None;
        }

        public int Post(String url, String data, out String message)
        {
            message = "";
            int statusCode = 200;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";

            UTF8Encoding encoding = new UTF8Encoding();
            // ContentLength must count UTF-8 bytes, not characters: "é" is one character but two
            // bytes.
            byte[] bs = encoding.GetBytes(data);
            request.ContentLength = bs.Length;

            try
            {
                // Opening the request stream connects to the server, so connection failures here
                // are caught by the same WebException handler.
                using (Stream requestStream = request.GetRequestStream())
                    requestStream.Write(bs, 0, bs.Length);

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream myResponseStream = response.GetResponseStream();
                StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                message = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                myResponseStream.Close(); 

                statusCode = (int)response.StatusCode;
            }
            catch (WebException ex)
            {
                Console.WriteLine(ex.Message);
                HttpWebResponse response = (HttpWebResponse)ex.Response;
                if (response == null)
                {
                    return -1;
                }

                var myResponseStream = response.GetResponseStream();
                // Unlike Get, this path also returns -1 when the error response has no readable
                // stream.
                if (myResponseStream == null)
                {
                    return -1;
                }

                StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                message = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                myResponseStream.Close();

                statusCode = (int)response.StatusCode;
            }

            return statusCode;
        }
    }
}
