// Stand-in for WSE 3.0 (Microsoft.Web.Services3), which NuGet does not serve: the request's context.

namespace Microsoft.Web.Services3
{
    public class SoapContext
    {
        private readonly Security.Security security = new Security.Security();

        public Security.Security Security
        {
            get { return security; }
        }
    }
}
