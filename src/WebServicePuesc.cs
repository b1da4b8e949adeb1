/*
 * Sends documents to and fetches documents from the DocumentHandlingSvc SOAP service, returning
 * every outcome as a string. Each public method checks its arguments, calls Auth to build a
 * configured client, and wraps the remote call so that exceptions become text starting with "- ".
 * Auth also registers RequestSoapExtension and stores the password it uses to rewrite the digest.
 * GetSystemType maps a name to the target system enum for requests. The two fetch methods save
 * each received file under path and return an XML list of the saved names.
 */
using System;
using System.IO;
using System.Net;
using System.Web.Services;
using System.Xml;
using Microsoft.Web.Services3.Security.Tokens;
using wsPUESC.WebReference_Pull;


// WebServicePuesc - klasa obsługująca metody webservice PUESC

namespace wsPUESC
{
    public class WebServicePuesc
    {
   

        #region Funkcje wewnętrzne

        /// <summary>
        /// Sets TLS protocols for the whole process and registers RequestSoapExtension again on
        /// each call. It picks default credentials or an explicit proxy, then adds a hashed
        /// UsernameToken.
        /// </summary>
        private DocumentHandlingSvc Auth(string Username, string Password, string url, string proxyUser, string proxyPass, string proxyUrl, int proxyPort, bool defaultProxy)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            RequestSoapExtension.RegisterSoapExtension(typeof(RequestSoapExtension), 1, System.Web.Services.Configuration.PriorityGroup.Low);

            DocumentHandlingSvc soapService = new DocumentHandlingSvc();
            soapService.Url = url;
            soapService.PreAuthenticate = true;

            if (defaultProxy)
            {
                soapService.Credentials = CredentialCache.DefaultCredentials;
            }
            else
            {
                NetworkCredential proxyCredentials = null;
                if (!string.IsNullOrEmpty(proxyUser) || !string.IsNullOrEmpty(proxyPass))
                {
                    proxyCredentials = new NetworkCredential(proxyUser, proxyPass);
                }

                if (!string.IsNullOrEmpty(proxyUrl))
                {
                    soapService.Proxy = new WebProxy(proxyUrl, proxyPort) { Credentials = proxyCredentials };
                }
            }

            // The plain password goes into RequestSoapExtension's static field, which is read when
            // this client's request is serialized.
            UsernameToken usernametoken = new UsernameToken(Username, Password, PasswordOption.SendHashed);
            soapService.RequestSoapContext.Security.Tokens.Add(usernametoken);
            RequestSoapExtension.password = Password;
            return soapService;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and PoUS maps to POUS. Any other name, including
        /// null or "aes", falls back to SZPROT.
        /// </summary>
        private static systemType GetSystemType(string name)
        {
            if (name == "AES")
            {
                return systemType.AES;
            }
            else if (name == "PoUS")
            {
                return systemType.POUS;
            }
            else if (name == "AIS")
            {
                return systemType.AIS;
            }
            else if (name == "EBT")
            {
                return systemType.EBT;
            }
            else if (name == "EMCSPL2")
            {
                return systemType.EMCSPL2;
            }
            else if (name == "HERMES2")
            {
                return systemType.HERMES2;
            }
            else if (name == "INTRASTAT")
            {
                return systemType.INTRASTAT;
            }
            else if (name == "ISZTAR4")
            {
                return systemType.ISZTAR4;
            }
            else if (name == "NCTS2")
            {
                return systemType.NCTS2;
            }
            else if (name == "OSOZ2")
            {
                return systemType.OSOZ2;
            }
            else if (name == "PODMIOT")
            {
                return systemType.PODMIOT;
            }
            else if (name == "SENT")
            {
                return systemType.SENT;
            }
            else if (name == "SZPROT")
            {
                return systemType.SZPROT;
            }
            else if (name == "ZEFIR2")
            {
                return systemType.ZEFIR2;
            }

            return systemType.SZPROT;
        }
        #endregion


        /// <summary>
        /// Checks run in this order, and the first failure returns its message: system, user,
        /// password, url, filename, then file existence. On success it returns the server's sysRef;
        /// errors come back as text starting with "- ".
        /// </summary>
        public string AcceptDocument(string username, string password, string system, string filename, string url, string proxyUser, string proxyPass, string proxyUrl, int proxyPort, bool defaultProxy) 
        {
            if (string.IsNullOrEmpty(system))
            {
                return "- nie podano systemu docelowego";
            }
            if (string.IsNullOrEmpty(username))
            {
                return "- nie podano użytkownika";
            }
            if (string.IsNullOrEmpty(password))
            {
                return "- nie podano systemu hasła";
            }
            if (string.IsNullOrEmpty(url))
            {
                return "- nie podano adresu serwisu";
            }
            if (string.IsNullOrEmpty(filename))
            {
                return "- nie podano pliku do wysyłki";
            }
            if (!File.Exists(filename))
            {
                return "- wskazany plik nie istnieje";
            }
            
            DocumentHandlingSvc svc = Auth(username, password, url, proxyUser, proxyPass, proxyUrl, proxyPort, defaultProxy);
            try
            {
                AcceptDocumentRequest adr = new AcceptDocumentRequest();
                adr.document = new documentType();

                adr.document.targetSystems = new systemType[1];
                adr.document.targetSystems[0] = GetSystemType(system);
                adr.document.content = new contentType();
                // Only the file name part is sent, so C:\in\a.xml is sent as a.xml, together with
                // all of the file's bytes as application/xml.
                adr.document.content.filename = Path.GetFileName(filename);
                adr.document.content.mime = mimeType.applicationxml;
                adr.document.content.Value = File.ReadAllBytes(filename);
                return svc.AcceptDocument(adr).result.sysRef;
            }
            catch (Exception e)
            {
                return "- " + e.Message;
            }
        }

        /// <summary>
        /// Polls until at least one document arrives or waitTime seconds of sleeping have passed.
        /// It returns a fixed message when nothing arrived, or an XML list of the saved files. Only
        /// the main content of each document is saved here.
        /// </summary>
        public string GetDocumentBySysRef(string username, string password, string system, string url, string sysref, string path, int waitTime, bool readed, string proxyUser, string proxyPass, string proxyUrl, int proxyPort, bool defaultProxy) 
        {
            if (string.IsNullOrEmpty(username))
            {
                return "- nie podano użytkownika";
            }
            if (string.IsNullOrEmpty(password))
            {
                return "- nie podano systemu hasła";
            }
            if (string.IsNullOrEmpty(url))
            {
                return "- nie podano adresu serwisu";
            }
            
            DocumentHandlingSvc svc = Auth(username, password, url, proxyUser, proxyPass, proxyUrl, proxyPort, defaultProxy);
            try
            {
                GetDocumentsRequest gdr = new GetDocumentsRequest();

                gdr.targetSystem = GetSystemType(system);

                gdr.korelacjaSysref = sysref;

                // The pobrany filter is sent as "0" only when readed is true and is left unset
                // otherwise.
                if (readed)
                {
                    gdr.pobrany = "0";
                }

                int czasOczekiwania = 0;

                GetDocumentsResponse gdresp = null;
                // Each empty reply is followed by a 5-second sleep. With waitTime 12, calls
                // happen, sleeps raise the count to 5, 10 and 15, and the loop ends after the
                // third call because 15 is not less than 12. waitTime 0 still makes one call and,
                // if that reply is empty, one sleep.
                do
                {
                    gdresp = svc.GetDocuments(gdr);
                    if (gdresp.documentsCount < 1)
                    {
                        // Czekaj 5 sek.
                        System.Threading.Thread.Sleep(5000);
                        czasOczekiwania = czasOczekiwania + 5;
                    }
                } while ((czasOczekiwania < waitTime) && (gdresp.documentsCount < 1));

                if (gdresp.documentsCount < 1)
                    return "Brak nowych komunikatów do pobrania";

                //Zapisanie dokumentow do pliko i stworzenie xml
                XmlDocument xsummary = new XmlDocument();
                xsummary.LoadXml("<dokumenty/>");

                foreach (documentType dok in gdresp.document)
                {
                    XmlElement eDok = xsummary.CreateElement("dokument");
                    xsummary.DocumentElement.AppendChild(eDok);

                    XmlAttribute attr = xsummary.CreateAttribute("nazwa");
                    eDok.Attributes.Append(attr);
                    // The saved name is the local time as yyyyMMddhhmmss.fffffff. plus the
                    // server's file name. hh is a 12-hour clock.
                    attr.Value = System.DateTime.Now.ToString("yyyyMMddhhmmss.fffffff.") + dok.content.filename;

                    // path is joined by plain concatenation, so it needs its own trailing
                    // separator: C:\out\ gives C:\out\<name>.
                    File.WriteAllBytes(path + attr.Value, dok.content.Value);
                }
                return xsummary.InnerXml;
            }
            catch (Exception e)
            {
                return "- " + e.Message;
            }
        }


        /// <summary>
        /// Requests documents in the dateFrom to dateTo range for one target system. When none are
        /// returned, the server's documentsInfo text is passed back; otherwise each document and
        /// attachment is saved and listed.
        /// </summary>
        public string GetDocuments(string username, string password, string system, string url, string path, DateTime dateFrom, DateTime dateTo, bool readed, string proxyUser, string proxyPass, string proxyUrl, int proxyPort, bool defaultProxy)
        {
            if (string.IsNullOrEmpty(username))
            {
                return "- nie podano użytkownika";
            }
            if (string.IsNullOrEmpty(password))
            {
                return "- nie podano systemu hasła";
            }
            if (string.IsNullOrEmpty(url))
            {
                return "- nie podano adresu serwisu";
            }

            DocumentHandlingSvc svc = Auth(username, password, url, proxyUser, proxyPass, proxyUrl, proxyPort, defaultProxy);
            try
            {
                GetDocumentsRequest gdr = new GetDocumentsRequest();
                gdr.dataOd = dateFrom;
                gdr.dataOdSpecified = true;
                gdr.dataDo = dateTo;
                gdr.dataDoSpecified = true;

                gdr.targetSystem = GetSystemType(system);
                gdr.targetSystemSpecified = true;

                // readed true sends pobrany "1", false sends "2".
                if (readed)
                {
                    gdr.pobrany = "1";
                }
                else
                    gdr.pobrany = "2";

                GetDocumentsResponse message = svc.GetDocuments(gdr);

                if (message.documentsCount < 1)
                    return message.documentsInfo;

                //Zapisanie dokumentow do pliko i stworzenie xml
                XmlDocument xsummary = new XmlDocument();
                xsummary.LoadXml("<dokumenty/>");

                foreach (documentType dok in message.document)
                {
                    XmlElement eDok = xsummary.CreateElement("dokument");
                    xsummary.DocumentElement.AppendChild(eDok);

                    XmlAttribute attr = xsummary.CreateAttribute("nazwa");
                    eDok.Attributes.Append(attr);
                    attr.Value = System.DateTime.Now.ToString("yyyyMMddhhmmss.fffffff.") + dok.content.filename;

                    File.WriteAllBytes(path + attr.Value, dok.content.Value);

                    // Attachments are saved with the same timestamp-prefixed naming and listed as
                    // zalacznik elements inside their document's element.
                    if (dok.attachments != null)
                    {
                        foreach (contentType att in dok.attachments)
                        {
                            XmlElement eAtt = xsummary.CreateElement("zalacznik");
                            eDok.AppendChild(eAtt);

                            attr = xsummary.CreateAttribute("nazwa");
                            eAtt.Attributes.Append(attr);
                            attr.Value = System.DateTime.Now.ToString("yyyyMMddhhmmss.fffffff.") + att.filename;

                            File.WriteAllBytes(path + attr.Value, att.Value);
                        }
                    }
                }
                return xsummary.InnerXml;
            }
            catch (Exception e)
            {
                return "- " + e.Message;
            }

        }

    }
}
