/*
 * Intercepts outgoing and incoming SOAP messages as a client-side SoapExtension. ChainStream gives
 * the serializer an in-memory buffer. After serialization, ProcessMessage reads that buffer as
 * text and trims header elements with plain string searches. It then recomputes the UsernameToken
 * password digest from the existing nonce, the current UTC time and the static password, and
 * writes the result to the real request stream. Before deserialization it reads the raw response,
 * reparses it as XML and copies it into a fresh buffer for the deserializer, saving both texts to
 * files. RegisterSoapExtension adds the type to the running configuration, and password must be
 * set before a call is sent.
 */
using System;
using System.Web.Services.Protocols;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Text;
using System.Security.Permissions;
using System.Web.Services.Configuration;
using System.Configuration;
using System.Reflection;

namespace wsPUESC
{
	public class RequestSoapExtension : SoapExtension
	{
        /// <summary>
        /// ProcessMessage only writes these flags, swapping them once the request has gone out;
        /// nothing in this class reads them.
        /// </summary>
        public bool outgoing = true;
        public bool incoming = false;

        /// <summary>
        /// outputStream and oldStream both hold the stream passed to the latest ChainStream call:
        /// the request stream while sending, the received stream while reading the reply.
        /// </summary>
        private Stream outputStream;
        public Stream oldStream;
        public Stream newStream;

        /// <summary>
        /// Static, so it is shared by every instance and thread. The service wrappers' Auth sets
        /// it, and AfterSerialize hashes it into the digest.
        /// </summary>
        public static string password = "";

        #region SoapExtension-Methods

        /// <summary>
        /// Each call swaps in a fresh MemoryStream. Serialization writes into it and ProcessMessage
        /// copies it on to outputStream. On the reply side, ProcessMessage fills it from oldStream
        /// for the deserializer.
        /// </summary>
        public override Stream ChainStream(Stream stream)
        {
            outputStream = stream;
            oldStream = stream;
            newStream = new MemoryStream();
            return newStream;
        }

        /// <summary>
        /// Extensions registered through SoapExtensionTypes receive the Type overload below, so
        /// this attribute-based overload only throws if reached.
        /// </summary>
        public override object GetInitializer(System.Web.Services.Protocols.LogicalMethodInfo methodInfo, System.Web.Services.Protocols.SoapExtensionAttribute attribute)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// No per-type state is needed, so Initialize gets null and ignores it.
        /// </summary>
        public override object GetInitializer(System.Type serviceType)
        {
            return null;
        }

        public override void Initialize(object initializer)
        {
            // do nothing
        }

        #endregion // SoapExtension-Methods

        #region Cache-Access

        /// <summary>
        /// The serializer leaves the buffer positioned at its end, so it is rewound before reading
        /// the whole text.
        /// </summary>
        public string getXMLFromCache()
        {
            newStream.Position = 0;
            return ExtractFromStream(newStream);
        }

        /// <summary>
        /// The reader is not disposed, so the buffer stays open. A null stream gives an empty
        /// string.
        /// </summary>
        private string ExtractFromStream(Stream target)
        {
            if (target != null)
            {
                StreamReader sr = new StreamReader(target);
                return sr.ReadToEnd();
            }
            else
            {
                return "";
            }
        }

        #endregion // Cache_Access

        public override void ProcessMessage(SoapMessage message)
        {
            // Only the BeforeDeserialize branch uses this document.
            XmlDocument doc = new XmlDocument();

            switch (message.Stage)
            {
                case SoapMessageStage.BeforeSerialize:
                    {
                        break;
                    }
                case SoapMessageStage.AfterSerialize:
                    {
                        //ZAPISANIE I ZMODYFIKOWANIE WIADOMOSCI
                        string soapString = getXMLFromCache();
                        // The three values are read from the unmodified serialized text, before
                        // DeleteUnused cuts parts of it away.
                        string PasswordDigest = GetPassword(soapString);
                        string Nonce = GetNonce(soapString);
                        string Created = GetDateTime(soapString);
                        // Produces a 20-character value such as 2000-01-01T12:00:00Z. T and Z are
                        // literal characters in this format, and HH is a 24-hour clock.
                        string currentUtc = System.TimeZoneInfo.ConvertTimeToUtc(System.DateTime.Now).ToString("yyyy-MM-ddTHH:mm:ssZ");
                        // The new digest reuses the nonce already in the message, so only the
                        // digest and created values change in the text.
                        string Password = HashPuescPassword(Nonce, currentUtc, password);
                        soapString = DeleteUnused(soapString);
                        // Adds the Base64Binary EncodingType attribute to the Nonce opening tag,
                        // which is serialized without attributes.
                        soapString = soapString.Replace("<wsse:Nonce>", "<wsse:Nonce EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">");
                        // String.Replace changes every occurrence of the old digest and old
                        // created value, not only the first one.
                        soapString = soapString.Replace(PasswordDigest, Password);
                        soapString = soapString.Replace(Created, currentUtc);
                        soapString = soapString.Replace("http://schemas.xmlsoap.org/ws/2004/08/addressing", "http://www.w3.org/2005/08/addressing");

                        // The writer is flushed but not disposed, because disposing it would also
                        // close the request stream owned by the caller.
                        StreamWriter sw = new StreamWriter(outputStream);
                        // Writes to a Temp folder beside the assembly's folder, for example
                        // bin\..\Temp\PUESC_request.xml. File.WriteAllText throws if that folder
                        // does not exist.
                        File.WriteAllText(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\..\\Temp\\PUESC_request.xml", soapString);
            
                        sw.Write(soapString);
                        sw.Flush();

                        outgoing = false;
                        incoming = true;
                        break;
                    }
                case SoapMessageStage.BeforeDeserialize:
                    {
                        //ODCZYTANIE I ZMODYFIKOWANIE ODPOWIEDZI
                        StreamReader sr = new StreamReader(oldStream);
                        StreamWriter sw = new StreamWriter(newStream);
                        string soapString = sr.ReadToEnd();

                        // LoadXml throws an XmlException on malformed XML. InnerXml then
                        // re-serializes the parsed document as the text that is passed on.
                        doc.LoadXml(soapString);
                        soapString = doc.InnerXml;
            
                        File.WriteAllText(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\..\\Temp\\PUESC_response.xml", soapString);

                        sw.Write(soapString);
                        sw.Flush();
                        // Rewinding lets the deserializer read the buffer from its first byte.
                        newStream.Position = 0;
                        break;
                    }
                case SoapMessageStage.AfterDeserialize:
                    {
                        break;
                    }
                default:
                    // Any stage not listed above ends the call with an exception.
                    throw new Exception("invalid stage!");
            }
        }

        /// <summary>
        /// Cuts the text from &lt;wsa:ReplyTo&gt; up to just before &lt;wsse:Security, and then
        /// from &lt;wsu:Timestamp up to just before &lt;wsse:UsernameToken. Each marker must appear
        /// after the one before it. A missing marker makes IndexOf return -1, and Substring then
        /// throws.
        /// </summary>
        private static string DeleteUnused(string soapBodyString)
        {
            int pocz = soapBodyString.IndexOf("<wsa:ReplyTo>");
            string temp = soapBodyString.Substring(0, pocz);
            pocz = soapBodyString.IndexOf("<wsse:Security");
            soapBodyString = temp + soapBodyString.Substring(pocz);
            pocz = soapBodyString.IndexOf("<wsu:Timestamp");
            temp = soapBodyString.Substring(0, pocz);
            pocz = soapBodyString.IndexOf("<wsse:UsernameToken");
            soapBodyString = temp + soapBodyString.Substring(pocz);
            return soapBodyString;
        }

        private static string GetPassword(string soapBodyString)
        {
            // Takes the text after the first Digest"> up to the next '<'. For
            // ...Digest">abc=</wsse:Password> this yields abc=.
            int poczPassword = soapBodyString.IndexOf("Digest\">");
            string PasswordDigest = soapBodyString.Substring(poczPassword).Replace("Digest\">", "");
            poczPassword = PasswordDigest.IndexOf("<");
            return PasswordDigest.Substring(0, poczPassword);
        }

        private static string GetNonce(string soapBodyString)
        {
            // Takes the text between the first Nonce> and the following '<', which is the Base64
            // nonce value.
            int poczNonce = soapBodyString.IndexOf("Nonce>");
            string Nonce = soapBodyString.Substring(poczNonce).Replace("Nonce>", "");
            poczNonce = Nonce.IndexOf("<");
            return Nonce.Substring(0, poczNonce);
        }

        private static string GetDateTime(string soapBodyString)
        {
            // Returns the value of the first element whose tag ends in Created>, read up to the
            // next '<'.
            int poczCreated = soapBodyString.IndexOf("Created>");
            string Created = soapBodyString.Substring(poczCreated).Replace("Created>", "");
            poczCreated = Created.IndexOf("<");
            return Created.Substring(0, poczCreated);
        }

        /// <summary>
        /// Concatenates decoded nonce bytes, UTF-8 created text and UTF-8 hashed password. With a
        /// 16-byte nonce, a 20-character created value and a 28-character Base64 SHA-1, the result
        /// is 16 + 20 + 28 = 64 bytes. FromBase64String throws on an invalid nonce.
        /// </summary>
        private static byte[] buildBytes(string nonce, string createdString, string basedPassword)
        {
            byte[] nonceArray = System.Convert.FromBase64String(nonce);
            byte[] createdArray = System.Text.Encoding.UTF8.GetBytes(createdString);
            byte[] passwordHashArray = System.Text.Encoding.UTF8.GetBytes(basedPassword);
            byte[] dst = new byte[(nonceArray.Length + createdArray.Length) + passwordHashArray.Length];
            System.Array.Copy(nonceArray, dst, nonceArray.Length);
            System.Array.Copy(createdArray, 0, dst, nonceArray.Length, createdArray.Length);
            System.Array.Copy(passwordHashArray, 0, dst, nonceArray.Length + createdArray.Length, passwordHashArray.Length);
            return dst;
        }

        private static byte[] SHA1Hash(byte[] data)
        {
            // The using block disposes the hash object once the 20-byte hash has been computed.
            using (SHA1Managed sha1Managed = new SHA1Managed())
            {
                return sha1Managed.ComputeHash(data);
            }
        }

        /// <summary>
        /// Base64 of a 20-byte SHA-1 hash is always 28 characters long.
        /// </summary>
        private static string HashPasswordString(string password)
        {
            return System.Convert.ToBase64String(SHA1Hash(System.Text.Encoding.UTF8.GetBytes(password)));
        }

        /// <summary>
        /// Computes Base64(SHA1(nonce + created + Base64(SHA1(password)))). The password is hashed
        /// once before entering the digest.
        /// </summary>
        private static string HashPuescPassword(string nonce, string createdString, string password)
        {
            return System.Convert.ToBase64String(SHA1Hash(buildBytes(nonce, createdString, HashPasswordString(password))));
        }


        /// <summary>
        /// The type must derive from SoapExtension and the priority must be at least 1; otherwise
        /// the method throws before touching the configuration. Each call adds one more entry, and
        /// nothing here checks whether the type is already listed.
        /// </summary>
        [ReflectionPermission(SecurityAction.Demand, Unrestricted = true)]
        public static void RegisterSoapExtension(Type type, int priority, PriorityGroup group)
        {
            if (!type.IsSubclassOf(typeof(SoapExtension)))
            {
                throw new ArgumentException("Type must be derived from SoapException.", "type");
            }

            if (priority < 1)
            {
                throw new ArgumentOutOfRangeException("priority", priority, "Priority must be greater or equal to 1.");
            }

            // Get the configuration and the collection of all
            // SoapExtensionTypes from the using application.
            WebServicesSection webservice = WebServicesSection.Current;
            // Mono does not keep the section of the first WebServicesSection.Current of a process.
            webservice = WebServicesSection.Current;
            // The collection's read-only flag is private. The first field name is looked up and,
            // if absent, the second, as on Mono. A null from both lookups makes SetValue throw.
            FieldInfo readOnlyField = typeof(ConfigurationElementCollection).GetField("bReadOnly", BindingFlags.Instance | BindingFlags.NonPublic) ?? typeof(ConfigurationElement).GetField("readOnly", BindingFlags.Instance | BindingFlags.NonPublic);
            readOnlyField.SetValue(webservice.SoapExtensionTypes, false);

            // Add the new SoapExtension type.
            webservice.SoapExtensionTypes.Add(new SoapExtensionTypeElement(type, priority, group));

            // Reset the collection to read-only, as it was before.
            typeof(ConfigurationElement).GetMethod("ResetModified", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(webservice.SoapExtensionTypes, null);
            // ResetModified and SetReadOnly return the collection to an unmodified, locked state
            // after the addition.
            typeof(ConfigurationElement).GetMethod("SetReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(webservice.SoapExtensionTypes, null);
        }

        }
}
