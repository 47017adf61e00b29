using System.IO;
using GalleFen.NativeMethod;
using GalleFen.PDFDocument;
using Xunit;

namespace GalleFen.Desk.Tests
{
    public class DocumentTests
    {
        [Fact]
        public void LicenceKeyIsRefusedAndNothingOpens()
        {
            string pdf = TestPdf.Write("Hello");
            Assert.NotEqual(LicenseErrorCode.E_LICENSE_SUCCESS, CPDFSDKVerifier.LicenseVerify("any-key"));
            Assert.Equal(LicenseIncorrectState.INCORRECT, CPDFSDKVerifier.LicenseState);
            Assert.False(CPDFSDKVerifier.EditorPage);
            Assert.Null(CPDFDocument.InitWithFilePath(pdf));
            Assert.Null(CPDFDocument.CreateDocument());
            Licensed.Grant();
        }

        [Fact]
        public void CreateInsertSaveReopen()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.CreateDocument();
            Assert.True(document.InsertPage(0, 300, 400, ""));
            Assert.True(document.InsertPage(1, 500, 200, ""));
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.WriteToFilePath(path));
            document.Release();

            CPDFDocument reopened = CPDFDocument.InitWithFilePath(path);
            Assert.Equal(2, reopened.PageCount);
            Assert.Equal(new System.Windows.Size(300, 400), reopened.GetPageSize(0));
            Assert.Equal(new System.Windows.Size(500, 200), reopened.PageAtIndex(1).PageSize);
            Assert.Equal(Path.GetFileNameWithoutExtension(path), reopened.FileName);
            reopened.Release();
        }

        [Fact]
        public void MissingAndNonPdfFilesDoNotOpen()
        {
            Licensed.Grant();
            Assert.Null(CPDFDocument.InitWithFilePath(TestPdf.TempPath(".pdf")));
            string notPdf = TestPdf.TempPath(".pdf");
            File.WriteAllText(notPdf, "plain text, not a PDF");
            Assert.Null(CPDFDocument.InitWithFilePath(notPdf));
        }
    }
}
