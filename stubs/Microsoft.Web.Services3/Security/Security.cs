// Stand-in for WSE 3.0 (Microsoft.Web.Services3), which NuGet does not serve: the tokens of a request's wsse:Security header.

using System.Collections.Generic;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3.Security
{
    /// <summary>
    /// Tokens holds only username tokens, unlike WSE 3.0, whose collection takes any kind of
    /// security token.
    /// </summary>
    public class Security
    {
        private readonly List<UsernameToken> tokens = new List<UsernameToken>();

        public List<UsernameToken> Tokens
        {
            get { return tokens; }
        }
    }
}
