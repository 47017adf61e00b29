using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GalleFen.PDFDocument;
using Xunit;

namespace GalleFen.Desk.Tests
{
    public class CompressAndPdfATests
    {
        [Fact]
        public void CompressWritesACopyWithTheSamePagesAndCallsBackPerPage()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text", "page 2 text", "page 3 text"));
            var pages = new List<int>();
            CPDFDocument.GetPageIndexDelegate onPage = index => { pages.Add(index); return 0; };
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.CompressFile(50, path, onPage));
            Assert.Equal(new[] { 0, 1, 2 }, pages);
            Assert.Equal(3, document.PageCount);
            document.Release();

            CPDFDocument compressed = CPDFDocument.InitWithFilePath(path);
            Assert.Equal(3, compressed.PageCount);
            Assert.Equal("page 3 text", compressed.PageAtIndex(2).GetString());
            compressed.Release();
        }

        [Fact]
        public void CancelledCompressWritesNothing()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            CPDFDocument.GetPageIndexDelegate onPage = index => 0;
            IntPtr compressOpt = document.CompressFile_Init(80, onPage);
            Assert.NotEqual(IntPtr.Zero, compressOpt);
            document.CompressFile_Cancel(compressOpt);
            string path = TestPdf.TempPath(".pdf");
            Assert.False(document.CompressFile_Start(compressOpt, path));
            Assert.False(File.Exists(path));
            document.Release();
        }

        [Fact]
        public void PdfACopyDeclaresItsPartCarriesTheOutputIntentAndEmbedsItsFonts()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            Assert.Equal(CPDFType.CPDFTypePDF, document.GetPDFType());
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.WritePDFAToFilePath(CPDFType.CPDFTypePDFA2b, path));
            document.Release();

            string saved = Encoding.ASCII.GetString(File.ReadAllBytes(path));
            Assert.Contains("<pdfaid:part>2</pdfaid:part>", saved);
            Assert.Contains("/OutputIntents", saved);
            Assert.Contains("/DestOutputProfile", saved);
            Assert.Contains("/FontFile", saved);
            Assert.Contains("/Widths", saved);
            CPDFDocument reopened = CPDFDocument.InitWithFilePath(path);
            Assert.Equal(CPDFType.CPDFTypePDFA2b, reopened.GetPDFType());
            Assert.Equal("page 1 text", reopened.PageAtIndex(0).GetString());
            reopened.Release();
        }
    }
}
