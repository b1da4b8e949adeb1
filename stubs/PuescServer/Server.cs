// Stand-in for PUESC's SEAP service (channel WS_PULL) and the BCP gateway, which can't be reached here.
// It checks each request's username token as PUESC does, puts an acknowledgement, with
// the sent document attached, into the sender's mailbox and answers GetDocuments from that mailbox.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace PuescServer
{
    /// <summary>
    /// Serves SOAP requests from an HttpListener on one background thread, handling them one at a
    /// time, so the in-memory mailbox needs no lock. Each envelope must carry a WS-Addressing
    /// MessageID and a WS-Security UsernameToken. That token's user must be one of the
    /// user:password pairs given to the constructor. Its Created time must be within five minutes
    /// of now, and its password digest must match. The body's first element picks the operation.
    /// AcceptDocument answers with a new GUID as sysRef and files an acknowledgement for the same
    /// user, with the sent content as its attachment. GetDocuments filters that user's mailbox by
    /// sysRef, system, date range and the pobrany flag ("0" unfetched, "1" fetched, else all), then
    /// marks each match fetched. The gateway's GetDocuments gets an empty Body, and any exception
    /// becomes a SOAP Fault with status 500.
    /// </summary>
    public class Server
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private static readonly XNamespace Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private static readonly XNamespace Wsa = "http://www.w3.org/2005/08/addressing";
        private static readonly XNamespace Pull = "http://www.mf.gov.pl/uslugiBiznesowe/WsPull/Usluga/2014/01_v2_0";
        private static readonly XNamespace Types = "http://www.mf.gov.pl/schematy/SISC/WsChannel/2014/01_v2_0";
        private static readonly XNamespace Gateway = "http://www.mf.gov.pl/uslugiBiznesowe/BCP/Gateway";
        private const string SecurityError = "A security error was encountered when verifying the message";

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
        private readonly List<MailboxDocument> mailbox = new List<MailboxDocument>();

        public Server(string prefix, IEnumerable<string> users)
        {
            listener.Prefixes.Add(prefix);
            foreach (string user in users)
            {
                int colon = user.IndexOf(':');
                passwords[user.Substring(0, colon)] = user.Substring(colon + 1);
            }
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Run()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            XElement answer;
            try
            {
                XElement envelope = XElement.Load(context.Request.InputStream);
                string user = Authenticate(envelope.Element(Soap + "Header"));
                XElement operation = envelope.Element(Soap + "Body").Elements().First();
                if (operation.Name == Pull + "AcceptDocumentRequest")
                {
                    answer = AcceptDocument(user, operation);
                }
                else if (operation.Name == Pull + "GetDocumentsRequest")
                {
                    answer = GetDocuments(user, operation);
                }
                else if (operation.Name == Gateway + "GetDocuments")
                {
                    answer = null;
                }
                else
                {
                    throw new InvalidOperationException("Unknown operation " + operation.Name);
                }
                context.Response.StatusCode = 200;
            }
            catch (Exception e)
            {
                answer = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", e.Message));
                context.Response.StatusCode = 500;
            }

            XElement body = new XElement(Soap + "Body", answer);
            byte[] bytes = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), body).ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // PUESC's digest: Base64(SHA-1(nonce + created + Base64(SHA-1(password)))).
        private string Authenticate(XElement header)
        {
            XElement token = header == null ? null : header.Elements(Wsse + "Security").Elements(Wsse + "UsernameToken").FirstOrDefault();
            if (token == null || header.Element(Wsa + "MessageID") == null)
            {
                throw new InvalidOperationException(SecurityError);
            }

            string user = (string)token.Element(Wsse + "Username");
            XElement password = token.Element(Wsse + "Password");
            string nonce = (string)token.Element(Wsse + "Nonce");
            string created = (string)token.Element(Wsu + "Created");
            string secret;
            DateTime createdTime;
            if (user == null || password == null || nonce == null || created == null
                || !((string)password.Attribute("Type") ?? "").EndsWith("#PasswordDigest")
                || !passwords.TryGetValue(user, out secret)
                || !DateTime.TryParse(created, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out createdTime)
                || Math.Abs((DateTime.UtcNow - createdTime).TotalMinutes) > 5)
            {
                throw new InvalidOperationException(SecurityError);
            }

            byte[] nonceBytes;
            try
            {
                nonceBytes = Convert.FromBase64String(nonce);
            }
            catch (FormatException)
            {
                throw new InvalidOperationException(SecurityError);
            }
            string hashedSecret = Convert.ToBase64String(Sha1(Encoding.UTF8.GetBytes(secret)));
            byte[] digest = Sha1(nonceBytes.Concat(Encoding.UTF8.GetBytes(created + hashedSecret)).ToArray());
            if (password.Value != Convert.ToBase64String(digest))
            {
                throw new InvalidOperationException(SecurityError);
            }
            return user;
        }

        private XElement AcceptDocument(string user, XElement request)
        {
            XElement document = request.Element(Pull + "document");
            XElement content = document.Element(Types + "content");
            string system = (string)document.Element(Types + "targetSystems").Element(Types + "system");
            string filename = (string)content.Attribute("filename");
            string sysRef = Guid.NewGuid().ToString();

            XElement acknowledgement = new XElement("potwierdzenie",
                new XElement("sysRef", sysRef),
                new XElement("plik", filename),
                new XElement("system", system));
            MailboxDocument reply = new MailboxDocument();
            reply.User = user;
            reply.KorelacjaSysref = sysRef;
            reply.System = system;
            reply.Date = DateTime.Today;
            reply.Document = new XElement(Pull + "document",
                new XElement(Types + "targetSystems", new XElement(Types + "system", system)),
                new XElement(Types + "content", new XAttribute("filename", "potwierdzenie_" + sysRef + ".xml"), new XAttribute("mime", "application/xml"),
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(acknowledgement.ToString()))),
                new XElement(Types + "attachments", content.Attributes(), content.Value));
            mailbox.Add(reply);

            return new XElement(Pull + "AcceptDocumentResponse",
                new XElement(Pull + "result", new XElement(Types + "sysRef", sysRef)));
        }

        private XElement GetDocuments(string user, XElement request)
        {
            string korelacjaSysref = (string)request.Element(Pull + "korelacjaSysref");
            string system = (string)request.Element(Pull + "targetSystem");
            DateTime? dataOd = (DateTime?)request.Element(Pull + "dataOd");
            DateTime? dataDo = (DateTime?)request.Element(Pull + "dataDo");
            string pobrany = (string)request.Element(Pull + "pobrany");

            List<MailboxDocument> found = mailbox.Where(d => d.User == user
                && (korelacjaSysref == null || d.KorelacjaSysref == korelacjaSysref)
                && (system == null || d.System == system)
                && (dataOd == null || d.Date >= dataOd.Value.Date)
                && (dataDo == null || d.Date <= dataDo.Value.Date)
                && (pobrany != "0" || !d.Fetched)
                && (pobrany != "1" || d.Fetched)).ToList();
            foreach (MailboxDocument document in found)
            {
                document.Fetched = true;
            }

            return new XElement(Pull + "GetDocumentsResponse",
                new XElement(Pull + "documentsCount", found.Count),
                new XElement(Pull + "documentsInfo", found.Count > 0 ? "Znaleziono dokumentów: " + found.Count : "Brak dokumentów spełniających kryteria"),
                found.Select(d => d.Document));
        }

        private static byte[] Sha1(byte[] data)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(data);
            }
        }

        private class MailboxDocument
        {
            public string User;
            public string KorelacjaSysref;
            public string System;
            public DateTime Date;
            public bool Fetched;
            public XElement Document;
        }
    }
}
