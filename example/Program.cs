using System;
using System.IO;

// Sends a document to PUESC, fetches the reply by its sysRef, then the documents of yesterday and today.
// Usage: Example.exe url user password system file outputFolder

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 6)
            {
                Console.WriteLine("Usage: Example.exe url user password system file outputFolder");
                return;
            }

            string url = args[0];
            string user = args[1];
            string password = args[2];
            string system = args[3];
            string path = args[5].TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);

            string sysRef = wsPUESC.Main.AcceptDocument(user, password, system, args[4], url, null, null, null, 0, false);
            Console.WriteLine("AcceptDocument: " + sysRef);

            Console.WriteLine("GetDocumentBySysRef: " + wsPUESC.Main.GetDocumentBySysRef(user, password, system, url, sysRef, path, 30, null, null, null, 0, false));

            Console.WriteLine("GetDocuments: " + wsPUESC.Main.GetDocuments(user, password, system, url, path, DateTime.Today.AddDays(-1), DateTime.Today, false, null, null, null, 0, false));
        }
    }
}
