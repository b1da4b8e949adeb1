/*
 * Wraps one gateway operation, GetDocuments, behind a method that reports results as strings. Auth
 * sets process-wide TLS protocols, registers RequestSoapExtension, configures proxy or default
 * credentials, attaches a hashed UsernameToken and stores the password for the extension's digest.
 * GetDocuments validates its inputs, authenticates and sends a request carrying dateFrom.
 */
using System;
using System.Net;
using System.Web.Services;
using Microsoft.Web.Services3.Security.Tokens;
using wsPUESC.BCP_Gateway;

// Klasa obsługująca metody webservice PUESC

namespace wsPUESC
{
    public class WebServiceBCP
    {
   

        #region Funkcje wewnętrzne

        /// <summary>
        /// ServicePointManager.SecurityProtocol is a process-wide setting, so this changes TLS for
        /// every later connection in the process. Auth runs outside the callers' try blocks, so its
        /// exceptions reach the caller directly.
        /// </summary>
        private GatewayService Auth(string Username, string Password, string url, string proxyUser, string proxyPass, string proxyUrl, int proxyPort, bool defaultProxy)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            RequestSoapExtension.RegisterSoapExtension(typeof(RequestSoapExtension), 1, System.Web.Services.Configuration.PriorityGroup.Low);

            GatewayService soapService = new GatewayService();
            soapService.Url = url;

            soapService.PreAuthenticate = true;

            // With defaultProxy the current user's default credentials are set on the service, and
            // any proxy arguments are ignored.
            if (defaultProxy)
            {
                soapService.Credentials = CredentialCache.DefaultCredentials;
            }
            else
            {
                NetworkCredential proxyCredentials = null;
                // Proxy credentials are created only when a user or a password is given. The proxy
                // itself is set only when proxyUrl is non-empty.
                if (!string.IsNullOrEmpty(proxyUser) || !string.IsNullOrEmpty(proxyPass))
                {
                    proxyCredentials = new NetworkCredential(proxyUser, proxyPass);
                }

                if (!string.IsNullOrEmpty(proxyUrl))
                {
                    soapService.Proxy = new WebProxy(proxyUrl, proxyPort) { Credentials = proxyCredentials };
                }
            }

            // The token puts a hashed password into the request header. RequestSoapExtension later
            // recomputes that digest, so it also needs the plain password in its static field.
            UsernameToken usernametoken = new UsernameToken(Username, Password, PasswordOption.SendHashed);
            soapService.RequestSoapContext.Security.Tokens.Add(usernametoken);
            RequestSoapExtension.password = Password;
            return soapService;
        }

        #endregion


        /// <summary>
        /// Returns an empty string on success. Failures are returned as text starting with "- ",
        /// either from the input checks or from a caught exception's message.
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

            GatewayService svc = Auth(username, password, url, proxyUser, proxyPass, proxyUrl, proxyPort, defaultProxy);
            try
            {
                GetDocumentsType dt = new GetDocumentsType();
                dt.dateFrom = dateFrom;
                dt.dateFromSpecified = true;

                // The identifier and agency are sent as empty strings, and only dateFrom is marked
                // as specified.
                dt.identifier = "";
                dt.correspondentAgency = "";

                svc.GetDocuments(dt);

                return "";
            }
            catch (Exception e)
            {
                return "- " + e.Message;
            }
        }

    }
}
