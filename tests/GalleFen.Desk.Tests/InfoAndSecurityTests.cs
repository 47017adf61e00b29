using GalleFen.PDFDocument;
using Xunit;

namespace GalleFen.Desk.Tests
{
    public class InfoAndSecurityTests
    {
        [Fact]
        public void DocumentInfoSurvivesSaveAndReopen()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            CPDFInfo info = document.GetInfo();
            info.Title = "Rapport annuel";
            info.Author = "Zoë";
            info.Keywords = "pdf, info";
            info.CreationDate = "D:20240102030405Z";
            info.ModificationDate = "D:20250607080910Z";
            Assert.True(document.SetInfo(info));
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.WriteToFilePath(path));
            document.Release();

            CPDFDocument retitled = CPDFDocument.InitWithFilePath(path);
            Assert.True(retitled.SetInfo(new CPDFInfo { Title = "Rapport" }));
            Assert.Equal("Zoë", retitled.GetInfo().Author);
            retitled.Release();
            CPDFDocument reopened = CPDFDocument.InitWithFilePath(path);
            CPDFInfo read = reopened.GetInfo();
            Assert.Equal("Rapport annuel", read.Title);
            Assert.Equal("Zoë", read.Author);
            Assert.Equal("pdf, info", read.Keywords);
            Assert.Equal("D:20240102030405Z", read.CreationDate);
            Assert.Equal("D:20250607080910Z", read.ModificationDate);
            Assert.Equal("1.7", read.Version);
            reopened.Release();
        }

        [Fact]
        public void EditingIsRefusedWithoutLicence()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text"));
            Licensed.Grant(false);
            Assert.False(document.SetInfo(new CPDFInfo { Title = "refused" }));
            Assert.False(document.InsertPage(0, 100, 100, ""));
            Assert.False(document.Decrypt(TestPdf.TempPath(".pdf")));
            Licensed.Grant();
            Assert.Equal("", document.GetInfo().Title);
            Assert.Equal(1, document.PageCount);
            document.Release();
        }

        private static string WriteProtected(CPDFPermissionsInfo permissions)
        {
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text", "page 2 text"));
            document.Encrypt("user-pw", "owner-pw", permissions, CPDFDocumentEncryptionLevel.CPDFDocumentEncryptionLevelAES256);
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.WriteToFilePath(path));
            document.Release();
            return path;
        }

        [Fact]
        public void EncryptedFileAsksForPasswordKeepsPermissionsAndDecrypts()
        {
            Licensed.Grant();
            string path = WriteProtected(new CPDFPermissionsInfo
            {
                AllowsPrinting = true, AllowsHighQualityPrinting = false, AllowsCopying = false,
                AllowsDocumentChanges = false, AllowsDocumentAssembly = true, AllowsCommenting = true, AllowsFormFieldEntry = true
            });

            CPDFDocument document = CPDFDocument.InitWithFilePath(path);
            Assert.True(document.IsLocked);
            Assert.True(document.IsEncrypted);
            Assert.Equal(CPDFDocumentError.CPDFDocumentPasswordError, document.ErrorType);
            Assert.True(document.UnlockWithPassword("user-pw"));
            Assert.Equal(2, document.PageCount);
            Assert.Equal(CPDFDocumentEncryptionLevel.CPDFDocumentEncryptionLevelAES256, document.GetEncryptAlgorithm());
            CPDFPermissionsInfo permissions = document.GetPermissionsInfo();
            Assert.True(permissions.AllowsPrinting);
            Assert.False(permissions.AllowsHighQualityPrinting);
            Assert.False(permissions.AllowsCopying);
            Assert.False(permissions.AllowsDocumentChanges);
            Assert.True(permissions.AllowsDocumentAssembly);
            Assert.True(permissions.AllowsCommenting);
            Assert.True(permissions.AllowsFormFieldEntry);
            Assert.True(document.CheckOwnerPassword("owner-pw"));
            Assert.True(document.GetPermissionsInfo().AllowsCopying);

            string plain = TestPdf.TempPath(".pdf");
            Assert.True(document.Decrypt(plain));
            document.Release();
            CPDFDocument copy = CPDFDocument.InitWithFilePath(plain);
            Assert.False(copy.IsLocked);
            Assert.False(copy.IsEncrypted);
            Assert.Equal(2, copy.PageCount);
            Assert.Equal(CPDFDocumentEncryptionLevel.CPDFDocumentEncryptionLevelNoEncryptAlgo, copy.GetEncryptAlgorithm());
            copy.Release();
        }

        [Fact]
        public void WrongPasswordsAreRefused()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(WriteProtected(new CPDFPermissionsInfo { AllowsCopying = false }));
            Assert.False(document.UnlockWithPassword("not-it"));
            Assert.True(document.IsLocked);
            Assert.True(document.UnlockWithPassword("user-pw"));
            Assert.False(document.CheckOwnerPassword("user-pw"));
            Assert.False(document.GetPermissionsInfo().AllowsCopying);
            document.Release();
        }
    }
}
