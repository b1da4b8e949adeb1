// Stand-in for WSE 3.0 (Microsoft.Web.Services3), which NuGet does not serve.
// Before the SOAP extensions see a request, its envelope gets the WS-Addressing
// headers and a wsse:Security header with a timestamp and the added username tokens.

using System;
using System.IO;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3
{
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        internal const string WsaNamespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        internal const string WsseNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        internal const string WsuNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        private readonly SoapContext requestSoapContext = new SoapContext();

        public SoapContext RequestSoapContext
        {
            get { return requestSoapContext; }
        }

        protected override XmlWriter GetWriterForMessage(SoapClientMessage message, int bufferSize)
        {
            return new EnvelopeWriter(new MemoryStream(), envelope => WriteEnvelope(message, envelope));
        }

        private void WriteEnvelope(SoapClientMessage message, XmlDocument envelope)
        {
            XmlElement root = envelope.DocumentElement;
            root.SetAttribute("xmlns:wsa", WsaNamespace);
            root.SetAttribute("xmlns:wsse", WsseNamespace);
            root.SetAttribute("xmlns:wsu", WsuNamespace);

            XmlElement header = root.FirstChild as XmlElement;
            if (header == null || header.LocalName != "Header")
            {
                header = envelope.CreateElement(root.Prefix, "Header", root.NamespaceURI);
                root.PrependChild(header);
            }

            DateTime now = DateTime.UtcNow;
            string created = now.ToString("yyyy-MM-ddTHH:mm:ssZ");
            string expires = now.AddMinutes(5).ToString("yyyy-MM-ddTHH:mm:ssZ");

            AddElement(header, "wsa", "Action", WsaNamespace, message.Action);
            AddElement(header, "wsa", "MessageID", WsaNamespace, "urn:uuid:" + Guid.NewGuid());
            XmlElement replyTo = AddElement(header, "wsa", "ReplyTo", WsaNamespace, null);
            AddElement(replyTo, "wsa", "Address", WsaNamespace, WsaNamespace + "/role/anonymous");
            AddElement(header, "wsa", "To", WsaNamespace, message.Url);

            XmlElement security = AddElement(header, "wsse", "Security", WsseNamespace, null);
            XmlElement timestamp = AddElement(security, "wsu", "Timestamp", WsuNamespace, null);
            AddElement(timestamp, "wsu", "Created", WsuNamespace, created);
            AddElement(timestamp, "wsu", "Expires", WsuNamespace, expires);
            // This stub writes only a timestamp and username tokens into the security header,
            // whereas WSE 3.0 can also sign or encrypt the message under a configured policy.
            foreach (UsernameToken token in requestSoapContext.Security.Tokens)
            {
                token.AppendXml(security, created);
            }

            XmlTextWriter writer = new XmlTextWriter(message.Stream, new UTF8Encoding(false));
            envelope.WriteTo(writer);
            writer.Flush();
        }

        internal static XmlElement AddElement(XmlElement parent, string prefix, string localName, string ns, string value)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(prefix, localName, ns);
            if (value != null)
            {
                element.InnerText = value;
            }
            parent.AppendChild(element);
            return element;
        }

        // Collects the envelope; the serializer flushes once before the envelope is closed,
        // so the headers are added at the flush that follows the end of the root element.
        private class EnvelopeWriter : XmlTextWriter
        {
            private readonly MemoryStream buffer;
            private readonly Action<XmlDocument> complete;
            private int depth;

            public EnvelopeWriter(MemoryStream buffer, Action<XmlDocument> complete) : base(buffer, new UTF8Encoding(false))
            {
                this.buffer = buffer;
                this.complete = complete;
            }

            public override void WriteStartElement(string prefix, string localName, string ns)
            {
                base.WriteStartElement(prefix, localName, ns);
                depth++;
            }

            public override void WriteEndElement()
            {
                base.WriteEndElement();
                depth--;
            }

            public override void WriteFullEndElement()
            {
                base.WriteFullEndElement();
                depth--;
            }

            public override void Flush()
            {
                base.Flush();
                if (depth == 0)
                {
                    XmlDocument envelope = new XmlDocument();
                    envelope.PreserveWhitespace = true;
                    envelope.LoadXml(Encoding.UTF8.GetString(buffer.ToArray()));
                    buffer.SetLength(0);
                    complete(envelope);
                }
            }
        }
    }
}
