using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using NorneRio.Class;
using Xunit;

namespace NorneRio.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void ConfigValueIsSetReadBackAndOverwritten()
        {
            // The config is a shared instance. A new key each run keeps values from earlier runs
            // out of the checks.
            ConfigTools config = ConfigTools.GetInstance();
            string key = "Test." + Guid.NewGuid().ToString("N");

            // A key that was never set reads back as "".
            Assert.Equal("", config.GetValue(key));
            config.SetValue(key, "/tmp/first");
            Assert.Equal("/tmp/first", config.GetValue(key));
            config.SetValue(key, "/tmp/second");
            Assert.Equal("/tmp/second", config.GetValue(key));
        }

        [Fact]
        public void UserIsSignedInOnceTheServerGaveAnId()
        {
            // The user is a shared instance. The finally block puts id back to 0 so later tests
            // start signed out.
            UserManager user = UserManager.GetInstance();
            Assert.False(user.isLogin());
            user.id = 3;
            try
            {
                Assert.True(user.isLogin());
            }
            finally
            {
                user.id = 0;
            }
        }

        [Theory]
        [InlineData(1023, "1023.00 B")]
        [InlineData(1024, "1.00 K")]
        [InlineData(1048575, "1024.00 K")]
        [InlineData(1048576, "1.00 M")]
        [InlineData(1073741824, "1.00 G")]
        public void FileSizeIsFormattedInTheUnitOfItsRange(long size, string expected)
        {
            // The comma is swapped out so the check holds under cultures that write the decimal
            // separator as a comma. 1048575 is one byte short of 1 M, but it rounds to 1024.00 K.
            Assert.Equal(expected, FileTools.FileSizeFormat(size).Replace(',', '.'));
        }

        [Theory]
        [InlineData("10", true)]
        [InlineData("", false)]
        [InlineData("+", false)]
        [InlineData(".", false)]
        [InlineData("1.5", false)]
        [InlineData("1a", false)]
        [InlineData("3-5", false)]
        public void PageNumberCheckAcceptsDigitsOnly(string value, bool expected)
        {
            Assert.Equal(expected, FunctionTools.IsNumeric(value));
        }

        [Fact]
        public void HttpGetAndPostReturnTheErrorStatusAndBody()
        {
            // Port 0 lets the system choose a free port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/v1/user/9";
            Task server = Task.Run(() =>
            {
                // Two connections, one for Get and one for Post. Each reply closes its connection.
                for (int i = 0; i < 2; i++)
                {
                    using TcpClient client = listener.AcceptTcpClient();
                    NetworkStream stream = client.GetStream();
                    stream.Read(new byte[8192], 0, 8192);
                    // Content-Length 11 is the length of {"ret":404}.
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 11\r\nConnection: close\r\n\r\n{\"ret\":404}");
                    stream.Write(reply, 0, reply.Length);
                }
            });

            HttpClient http = new HttpClient();
            Assert.Equal(404, http.Get(url, out string getBody));
            Assert.Equal("{\"ret\":404}", getBody);
            Assert.Equal(404, http.Post(url, "{}", out string postBody));
            Assert.Equal("{\"ret\":404}", postBody);
            // Wait rethrows any exception from the server task, so a failure there fails the test.
            server.Wait();
            listener.Stop();
        }

        [Fact]
        public void ServerIsAskedOverHttpsOnly()
        {
            foreach (FieldInfo url in typeof(HttpClient).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                Assert.StartsWith("https://", (string)url.GetValue(null));
            }
        }

        [Fact]
        public void HttpReturnsMinusOneWhenNothingListens()
        {
            // This reserves a free port and then releases it, so nothing is listening there when
            // the requests are sent.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            HttpClient http = new HttpClient();
            Assert.Equal(-1, http.Get("http://127.0.0.1:" + port + "/v1/upgrade_check", out _));
            Assert.Equal(-1, http.Post("http://127.0.0.1:" + port + "/v1/login", "{}", out _));
        }
    }
}
