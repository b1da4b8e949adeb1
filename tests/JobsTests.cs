/*
 * Runs the wsPUESC client calls of Main and WebServiceBCP end to end against an in-process Server
 * on a free loopback port, which knows only the user jan with password tajne. Each test gets its
 * own server and temporary folder from the constructor, and Dispose stops the server and deletes
 * the folder. Results come back as strings: errors begin with "- ", while successes are XML
 * summaries that Select parses, and the files they name are read back from the folder. One test
 * places a relay proxy between client and server that demands Basic credentials.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using PuescServer;
using Xunit;

namespace wsPUESC.Tests
{
    // One test at a time: RequestSoapExtension.password is static.
    public class JobsTests : IDisposable
    {
        /// <summary>
        /// The server's faultstring is expected back with the "- " prefix that the other error
        /// results here also carry.
        /// </summary>
        private const string SecurityError = "- A security error was encountered when verifying the message";

        private readonly Server server;
        private readonly string url;
        private readonly string folder;

        public JobsTests()
        {
            // Binding port 0 lets the OS choose a free port, which is read and then released so
            // the HttpListener can bind it under the http prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            server = new Server(url, new[] { "jan:tajne" });
            server.Start();

            // A GUID-named folder keeps each test's files apart; the trailing separator is needed
            // because paths below are built by plain concatenation, as in folder +
            // "deklaracja.xml".
            folder = Path.Combine(Path.GetTempPath(), "wsPUESC-" + Guid.NewGuid()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes the bytes to deklaracja.xml in the test folder and sends that file as jan; the
        /// result is a sysRef or an error string.
        /// </summary>
        private string Send(string password, string system, byte[] content)
        {
            string filename = folder + "deklaracja.xml";
            File.WriteAllBytes(filename, content);
            return Main.AcceptDocument("jan", password, system, filename, url, null, null, null, 0, false);
        }

        /// <summary>
        /// LoadXml throws on anything that is not XML, so an error string passed here fails the
        /// test at this point.
        /// </summary>
        private static XmlNodeList Select(string result, string xpath)
        {
            XmlDocument summary = new XmlDocument();
            summary.LoadXml(result);
            return summary.SelectNodes(xpath);
        }

        [Fact]
        public void SentDocumentsReplyIsFetchedBySysRefOnce()
        {
            string sysRef = Send("tajne", "AES", Encoding.UTF8.GetBytes("<deklaracja/>"));
            Assert.False(sysRef.StartsWith("- "), sysRef);

            // AcceptDocument has already put the reply in the mailbox, so the first query finds
            // it; its nazwa attribute names the saved file, whose acknowledgement contains the
            // sysRef.
            string result = Main.GetDocumentBySysRef("jan", "tajne", "AES", url, sysRef, folder, 0, null, null, null, 0, false);
            XmlNodeList documents = Select(result, "/dokumenty/dokument");
            Assert.Equal(1, documents.Count);
            Assert.Contains(sysRef, File.ReadAllText(folder + documents[0].Attributes["nazwa"].Value));

            // The first query marked the reply fetched on the server, so this second call is
            // expected to find nothing new.
            Assert.Equal("Brak nowych komunikatów do pobrania", Main.GetDocumentBySysRef2("jan", "tajne", "AES", url, sysRef, folder, 0, true, null, null, null, 0, false));
        }

        [Fact]
        public void DocumentsOfTheDayComeWithTheSentFileAttached()
        {
            byte[] content = Encoding.UTF8.GetBytes("<deklaracja>zażółć</deklaracja>");
            // The server copies the sent content's Base64 into the reply's attachments element, so
            // the saved attachment must equal these UTF-8 bytes, Polish letters included.
            Send("tajne", "PoUS", content);

            string result = Main.GetDocuments("jan", "tajne", "PoUS", url, folder, DateTime.Today.AddDays(-1), DateTime.Today, false, null, null, null, 0, false);
            XmlNodeList attachments = Select(result, "/dokumenty/dokument/zalacznik");
            Assert.Equal(1, attachments.Count);
            Assert.Equal(content, File.ReadAllBytes(folder + attachments[0].Attributes["nazwa"].Value));

            // The mailbox entry was filed under PoUS, so a query for SENT matches nothing and the
            // server's "no documents" text comes back as the result.
            Assert.Equal("Brak dokumentów spełniających kryteria", Main.GetDocuments("jan", "tajne", "SENT", url, folder, DateTime.Today, DateTime.Today, false, null, null, null, 0, false));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            Assert.Equal(SecurityError, Send("zle", "AES", Encoding.UTF8.GetBytes("<deklaracja/>")));
            // The call must also leave Ssl3 out of the process-wide
            // ServicePointManager.SecurityProtocol.
            Assert.Equal((SecurityProtocolType)0, ServicePointManager.SecurityProtocol & SecurityProtocolType.Ssl3);
        }

        [Fact]
        public void ProxyUserSignsInToTheProxy()
        {
            // The accept loop runs on a pool task until proxy.Stop makes AcceptTcpClient throw,
            // which ends that task.
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            int proxyPort = ((IPEndPoint)proxy.LocalEndpoint).Port;
            Task.Run(() =>
            {
                while (true)
                {
                    Relay(proxy.AcceptTcpClient());
                }
            });
            try
            {
                // Nothing answers for puesc.test itself; only the relay, which forwards to the
                // local server, can make this call succeed, so the result shows the client
                // authenticated to the proxy as pan.
                string result = Main.GetDocuments("jan", "tajne", "AES", "http://puesc.test/", folder, DateTime.Today, DateTime.Today, false, "pan", "haslo", "127.0.0.1", proxyPort, false);
                Assert.Equal("Brak dokumentów spełniających kryteria", result);
                // Through the same proxy, the gateway's empty SOAP Body gives an empty string.
                Assert.Equal("", new WebServiceBCP().GetDocuments("jan", "tajne", "AES", "http://puesc.test/", folder, DateTime.Today, DateTime.Today, false, "pan", "haslo", "127.0.0.1", proxyPort, false));
            }
            finally
            {
                proxy.Stop();
            }
        }

        // A proxy that asks for Basic credentials, then hands the request on to the stand-in server.
        private void Relay(TcpClient connection)
        {
            using (connection)
            {
                NetworkStream stream = connection.GetStream();
                string head = "";
                // Reading byte by byte up to the blank line leaves the body unread in the stream
                // for the BinaryReader below; casting each byte to char assumes ASCII headers.
                while (!head.EndsWith("\r\n\r\n"))
                {
                    head += (char)stream.ReadByte();
                }
                WebHeaderCollection headers = new WebHeaderCollection();
                string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Starting at 1 skips the request line, which is not a header.
                for (int i = 1; i < lines.Length; i++)
                {
                    headers.Add(lines[i]);
                }

                byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                // Without exactly these Basic credentials, the 407 prepared above is sent with
                // Connection: close, so the client must retry on a new connection with
                // Proxy-Authorization.
                if (headers["Proxy-Authorization"] == "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("pan:haslo")))
                {
                    // The body length comes from Content-Length; int.Parse throws if that header
                    // is absent.
                    byte[] body = new BinaryReader(stream).ReadBytes(int.Parse(headers["Content-Length"]));
                    WebClient client = new WebClient();
                    client.Headers["Content-Type"] = headers["Content-Type"];
                    client.Headers["SOAPAction"] = headers["SOAPAction"];
                    // Every authenticated request goes to the local server's url, whatever host it
                    // named.
                    byte[] reply = client.UploadData(url, body);
                    answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: " + client.ResponseHeaders["Content-Type"] + "\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n").Concat(reply).ToArray();
                }
                stream.Write(answer, 0, answer.Length);
            }
        }

        [Fact]
        public void InputIsCheckedBeforeSending()
        {
            // An empty user and a missing file are both refused with a message before any request
            // is sent.
            Assert.Equal("- nie podano użytkownika", Main.GetDocuments("", "tajne", "AES", url, folder, DateTime.Today, DateTime.Today, false, null, null, null, 0, false));
            Assert.Equal("- wskazany plik nie istnieje", Main.AcceptDocument("jan", "tajne", "AES", folder + "brak.xml", url, null, null, null, 0, false));
        }

        [Fact]
        public void BcpGatewayTakesTheQueryOfAKnownUserOnly()
        {
            WebServiceBCP gateway = new WebServiceBCP();
            // The right password gets the gateway's empty body back as ""; a wrong one gets the
            // fault text.
            Assert.Equal("", gateway.GetDocuments("jan", "tajne", "AES", url, folder, DateTime.Today, DateTime.Today, false, null, null, null, 0, false));
            Assert.Equal(SecurityError, gateway.GetDocuments("jan", "zle", "AES", url, folder, DateTime.Today, DateTime.Today, false, null, null, null, 0, false));
            Assert.Equal((SecurityProtocolType)0, ServicePointManager.SecurityProtocol & SecurityProtocolType.Ssl3);
        }
    }
}
