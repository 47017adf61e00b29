using System;
using System.IO;
using RenvoNor.Converter;

// Converts a PDF with the conversion library: load the engine, verify the licence, convert.
// Usage: Conversion <licence key> <input.pdf> <format> [password]
//   format: Word, PPT, Excel, Txt, Csv, Img, Rtf, Html, JsonTable, JsonText, JsonPDF, PDFSearchable
internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("Usage: Conversion <licence key> <input.pdf> <format> [password]");
            return 2;
        }

        string libraryFolder = FindLibraryFolder();
        if (!CPDFConverter.InitLibrary(libraryFolder))
        {
            Console.WriteLine("The conversion engine could not be loaded from " + libraryFolder);
            return 1;
        }

        ConvertError licence = CPDFConverter.LicenseVerify(args[0]);
        Console.WriteLine("Licence: " + licence);
        if (licence != ConvertError.e_ErrSuccess)
        {
            return 1;
        }

        var type = (CPDFConvertType)Enum.Parse(typeof(CPDFConvertType), "CPDFConvertType" + args[2], true);
        CPDFConverter converter = CPDFConvertFactroy.CreateConverter(type, args[1], args.Length > 3 ? args[3] : "");
        Console.WriteLine("Pages: " + converter.GetPagesCount());

        string folder = Path.GetDirectoryName(Path.GetFullPath(args[1]));
        string name = null;
        OnProgress progress = page => Console.WriteLine("Converted page " + page);
        ConvertError result = converter switch
        {
            CPDFConverterWord c => c.Convert(folder, ref name, null, null, progress),
            CPDFConverterPPT c => c.Convert(folder, ref name, null, null, progress),
            CPDFConverterExcel c => c.Convert(folder, ref name, null, null, progress),
            CPDFConverterTxt c => c.Convert(folder, ref name, null, null, progress),
            CPDFConverterCsv c => c.Convert(folder, ref name, null, null, progress),
            CPDFConverterImg c => c.Convert(folder, ref name, null, null, progress),
            CPDFConverterRTF c => c.Convert(folder, ref name, null, null, progress),
            CPDFConverterHTML c => c.Convert(folder, ref name, null, null, progress),
            CPDFConverterJsonTable c => c.Convert(folder, ref name, null, null, progress),
            CPDFConverterJsonText c => c.Convert(folder, ref name, null, null, progress),
            CPDFConverterJsonPDF c => c.Convert(folder, ref name, null, null, progress),
            CPDFConverterSearchablePDF c => c.Convert(folder, ref name, null, null, progress),
            _ => ConvertError.e_ErrUnknown
        };
        Console.WriteLine("Result: " + result + ", output " + Path.Combine(folder, name ?? ""));
        return result == ConvertError.e_ErrSuccess ? 0 : 1;
    }

    // The native stand-ins are built into stubs/build/lib of the repository (InitLibrary reads its x64 or x86 subfolder).
    private static string FindLibraryFolder()
    {
        for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string lib = Path.Combine(dir.FullName, "stubs", "build", "lib");
            if (Directory.Exists(lib)) return lib;
        }
        return Path.Combine("stubs", "build", "lib");
    }
}
