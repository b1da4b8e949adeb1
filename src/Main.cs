/*
 * Static entry points that each create a new WebServicePuesc, pass their arguments to the matching
 * call, and return its string result. This class keeps no state between calls. Any exception is
 * caught and returned as text starting with "- ", so callers must check the result for that prefix
 * rather than catch errors. GetDocumentBySysRef and GetDocumentBySysRef2 reach the same service
 * method, but the first always passes false for the flag that the second exposes as readed.
 */
using System;
using Microsoft.Web.Services3.Security.Tokens;
using wsPUESC.BCP_Gateway;
using wsPUESC.WebReference_Pull;

namespace wsPUESC
{
    public static class Main
    {
       
        public static string AcceptDocument(string username, string password, string system, string filename, string url, string proxyUser, string proxyPass, string proxyUrl, int proxyPort, bool defaultProxy)
        {
            string ret = "";

            try
            {
                // A new instance is created on every call, and nothing is held in this class
                // between calls.
                WebServicePuesc webService = new WebServicePuesc();
                ret = webService.AcceptDocument(username, password, system, filename, url, proxyUser, proxyPass, proxyUrl, proxyPort, defaultProxy);
            }
            catch (Exception e)
            {
                // Errors are reported inside the returned string: an exception with message
                // "timeout" becomes "- timeout".
                ret = "- " + e.Message;
            }

            return ret;
        }

        public static string GetDocumentBySysRef(string username, string password, string system, string url, string sysref, string path, int waitTime, string proxyUser, string proxyPass, string proxyUrl, int proxyPort, bool defaultProxy)
        {
            string ret = "";

            try
            {
                WebServicePuesc webService = new WebServicePuesc();
                // Passes false where GetDocumentBySysRef2 passes its readed argument; otherwise
                // the two calls are identical.
                ret = webService.GetDocumentBySysRef(username, password, system, url, sysref, path, waitTime, false, proxyUser, proxyPass, proxyUrl, proxyPort, defaultProxy);
            }
            catch (Exception e)
            {
                ret = "- " + e.Message;
            }

            return ret;
        }

        public static string GetDocumentBySysRef2(string username, string password, string system, string url, string sysref, string path, int waitTime, bool readed, string proxyUser, string proxyPass, string proxyUrl, int proxyPort, bool defaultProxy)
        {
            string ret = "";

            try
            {
                WebServicePuesc webService = new WebServicePuesc();
                ret = webService.GetDocumentBySysRef(username, password, system, url, sysref, path, waitTime, readed, proxyUser, proxyPass, proxyUrl, proxyPort, defaultProxy);
            }
            catch (Exception e)
            {
                ret = "- " + e.Message;
            }

            return ret;
        }

        public static string GetDocuments(string username, string password, string system, string url, string path, DateTime dateFrom, DateTime dateTo, bool readed, string proxyUser, string proxyPass, string proxyUrl, int proxyPort, bool defaultProxy)
        {
            string ret = "";

            try
            {
                WebServicePuesc webService = new WebServicePuesc();
                // The dateFrom to dateTo range is passed unchanged; this method does not check it.
                ret = webService.GetDocuments(username, password, system, url, path, dateFrom, dateTo, readed, proxyUser, proxyPass, proxyUrl, proxyPort, defaultProxy);
            }
            catch (Exception e)
            {
                ret = "- " + e.Message;
            }

            return ret;
        }

    }
}
