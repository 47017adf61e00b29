using System;
using GalleFen.NativeMethod;
using GalleFen.PDFDocument;

namespace CoreExample
{
    /// <summary>
    /// Verifies the licence key given, then opens the PDF given and prints its page count and page sizes.
    /// Usage: CoreExample.exe LICENSE_KEY FILE.pdf
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: CoreExample.exe LICENSE_KEY FILE.pdf");
                return 2;
            }
            LicenseErrorCode licence = CPDFSDKVerifier.LicenseVerify(args[0]);
            Console.WriteLine("Licence: " + licence);
            CPDFDocument document = CPDFDocument.InitWithFilePath(args[1]);
            if (document == null)
            {
                Console.WriteLine("The document could not be opened (licence state: " + CPDFSDKVerifier.LicenseState + ").");
                return 1;
            }
            Console.WriteLine(document.FileName + ": " + document.PageCount + " pages");
            for (int i = 0; i < document.PageCount; i++)
                Console.WriteLine("  page " + (i + 1) + ": " + document.GetPageSize(i));
            document.Release();
            return 0;
        }
    }
}
