/*
 * Tests XMLFromURL.LicenseCheck against a one-shot local HTTP listener that answers with a chosen
 * status and body. CheckAgainst starts the listener on a free loopback port and serves one request
 * on a continuation. It then runs Check, which requires the check to fail and leave a non-empty
 * message. CheckAgainst also requires an empty name and returns the title for comparison.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ReadXMLFromURL;
using Xunit;

namespace QRCodeGenerator.Tests
{
    public class LicenseCheckTests
    {
        static int FreePort()
        {
            // Port 0 makes the system choose an unused port. Stopping the listener frees that port
            // for the HttpListener, or leaves it unbound for the no-connection case.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The registration directory as RegistrationDialog gets it, with the ID and ".xml" appended.
        static string Check(int port, string mail, out string title)
        {
            string name = "", message = "";
            title = "";
            string url = "http://127.0.0.1:" + port + "/Registration/QRCodeGenerator/" + "A1" + ".xml";
            Assert.False(XMLFromURL.LicenseCheck(url, mail, ref name, ref title, ref message));
            Assert.NotEqual("", message);
            return name;
        }

        static string CheckAgainst(int status, string body, string mail)
        {
            int port = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Task serve = listener.GetContextAsync().ContinueWith(t =>
                {
                    HttpListenerResponse response = t.Result.Response;
                    response.StatusCode = status;
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                    response.Close();
                });
                string title;
                Assert.Equal("", Check(port, mail, out title));
                // Waiting makes sure the single request was answered before the listener is
                // disposed, and rethrows any exception raised while writing the response.
                serve.Wait();
                return title;
            }
        }

        [Fact]
        public void RefusedRegistrationsGiveTheirErrorTitles()
        {
            string xml = "<user><name><![CDATA[Taro]]></name><mail>taro@example.com</mail></user>";
            Assert.Equal("入力エラー", CheckAgainst(404, "", "taro@example.com"));
            Assert.Equal("入力エラー", CheckAgainst(200, xml, "other@example.com"));
            Assert.Equal("システムエラー", CheckAgainst(200, "<user><mail>taro@example.com</mail></user>", "taro@example.com"));

            string title;
            // Nothing listens on this port, so the request cannot connect.
            Check(FreePort(), "taro@example.com", out title);
            Assert.Equal("接続エラー", title);
        }
    }
}
