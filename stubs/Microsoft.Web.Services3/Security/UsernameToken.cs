// Stand-in for WSE 3.0 (Microsoft.Web.Services3), which NuGet does not serve: the WS-Security username token.

using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Microsoft.Web.Services3.Security.Tokens
{
    /// <summary>
    /// This stub has only SendHashed and SendPlainText, whereas the WSE 3.0 PasswordOption also
    /// offers SendNone, which sends the username without any password.
    /// </summary>
    public enum PasswordOption
    {
        SendHashed,
        SendPlainText
    }

    public class UsernameToken
    {
        private const string ProfileNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0";

        private readonly string username;
        private readonly string password;
        private readonly PasswordOption passwordOption;

        public UsernameToken(string username, string password, PasswordOption passwordOption)
        {
            this.username = username;
            this.password = password;
            this.passwordOption = passwordOption;
        }

        internal void AppendXml(XmlElement security, string created)
        {
            byte[] nonce = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(nonce);
            }

            string ns = WebServicesClientProtocol.WsseNamespace;
            XmlElement token = WebServicesClientProtocol.AddElement(security, "wsse", "UsernameToken", ns, null);
            WebServicesClientProtocol.AddElement(token, "wsse", "Username", ns, username);
            XmlElement passwordElement;
            if (passwordOption == PasswordOption.SendHashed)
            {
                passwordElement = WebServicesClientProtocol.AddElement(token, "wsse", "Password", ns, Digest(nonce, created));
                passwordElement.SetAttribute("Type", ProfileNamespace + "#PasswordDigest");
            }
            else
            {
                passwordElement = WebServicesClientProtocol.AddElement(token, "wsse", "Password", ns, password);
                passwordElement.SetAttribute("Type", ProfileNamespace + "#PasswordText");
            }
            WebServicesClientProtocol.AddElement(token, "wsse", "Nonce", ns, Convert.ToBase64String(nonce));
            WebServicesClientProtocol.AddElement(token, "wsu", "Created", WebServicesClientProtocol.WsuNamespace, created);
        }

        private string Digest(byte[] nonce, string created)
        {
            byte[] text = Encoding.UTF8.GetBytes(created + password);
            byte[] data = new byte[nonce.Length + text.Length];
            Array.Copy(nonce, data, nonce.Length);
            Array.Copy(text, 0, data, nonce.Length, text.Length);
            using (SHA1 sha1 = SHA1.Create())
            {
                return Convert.ToBase64String(sha1.ComputeHash(data));
            }
        }
    }
}
