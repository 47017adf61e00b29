using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GalleFen.DigitalSign;
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFDocument;
using Xunit;

namespace GalleFen.Desk.Tests
{
    public class SignatureTests
    {
        private const string Password = "p12-secret";

        private static string NewP12()
        {
            string p12 = TestPdf.TempPath(".p12");
            Assert.True(CPDFPKCS12CertHelper.GeneratePKCS12Cert(
                "C=DE,O=GalleFen Tests,CN=Alice Signer,emailAddress=alice@example.com", Password, p12, CPDFCertUsage.CPDFCertUsageAll, true));
            return p12;
        }

        private static string NewFolder()
        {
            string folder = TestPdf.TempPath("") + "/";
            Directory.CreateDirectory(folder);
            return folder;
        }

        // A two-page file signed on page 2 in a field "Approval".
        private static string SignedFile(string p12, CPDFSignaturePermissions permissions)
        {
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("page 1 text", "page 2 text"));
            var widget = (CPDFSignatureWidget)document.PageAtIndex(1).CreateWidget(C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS);
            widget.SetRect(new CRect(100, 300, 250, 250));
            widget.SetFieldName("Approval");
            Assert.True(widget.UpdateApWithText("Alice Signer", "Helvetica", "#000080", 0));
            string signed = TestPdf.TempPath(".pdf");
            Assert.True(document.WriteSignatureToFilePath(widget, signed, p12, Password, "Berlin", "Reviewed", permissions));
            document.Release();
            return signed;
        }

        [Fact]
        public void Pkcs12Certificate()
        {
            Licensed.Grant();
            string p12 = NewP12();
            Assert.True(CPDFPKCS12CertHelper.CheckPKCS12Password(p12, Password));
            CPDFSignatureCertificate certificate = CPDFPKCS12CertHelper.GetCertificateWithPKCS12Path(p12, Password);

            Assert.Equal(3, certificate.Version);
            Assert.Equal(CPDFSignatureAlgorithmType.CPDFSignatureAlgorithmTypeSHA256RSA, certificate.SignatureAlgorithmType);
            Assert.Equal("C=DE,O=GalleFen Tests,CN=Alice Signer,emailAddress=alice@example.com", certificate.Subject);
            Assert.Equal("Alice Signer", certificate.IssuerDict["CN"]);
            Assert.True((certificate.KeyUsage & (int)CPDFSignatureKeyUsageType.CPDFSignatureKeyUsageTypeDigitalSignature) != 0);
            Assert.Equal("CA:FALSE", certificate.BasicConstraints);
            Assert.True(DateTime.Parse(certificate.ValidityStarts) < DateTime.Parse(certificate.ValidityEnds));

            // the exported DER file and the base64 data are the same certificate, as another X.509 reader sees it
            string exported = TestPdf.TempPath(".cer");
            Assert.True(certificate.ExportToFilePath(exported));
            var x509 = new X509Certificate2(File.ReadAllBytes(exported));
            Assert.Equal(x509.Thumbprint, certificate.SHA1Digest);
            Assert.Equal(x509.SerialNumber.TrimStart('0'), certificate.SerialNumber.TrimStart('0'));
            Assert.Equal(x509.RawData, Convert.FromBase64String(certificate.X509Data));

            CPDFSignature.SignCertTrustedFolder = NewFolder();
            certificate.CheckCertificateIsTrusted();
            Assert.False(certificate.IsTrusted);
            Assert.True(certificate.AddToTrustedCertificates());
            CPDFSignatureCertificate again = CPDFPKCS12CertHelper.GetCertificateWithPKCS12Path(p12, Password);
            again.CheckCertificateIsTrusted();
            Assert.True(again.IsTrusted);
        }

        [Fact]
        public void WrongPkcs12PasswordIsRefused()
        {
            Licensed.Grant();
            string p12 = NewP12();
            Assert.False(CPDFPKCS12CertHelper.CheckPKCS12Password(p12, "wrong"));
            Assert.Null(CPDFPKCS12CertHelper.GetCertificateWithPKCS12Path(p12, "wrong"));
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("text"));
            var widget = (CPDFSignatureWidget)document.PageAtIndex(0).CreateWidget(C_WIDGET_TYPE.WIDGET_SIGNATUREFIELDS);
            string signed = TestPdf.TempPath(".pdf");
            Assert.False(document.WriteSignatureToFilePath(widget, signed, p12, "wrong", "", "", CPDFSignaturePermissions.CPDFSignaturePermissionsNone));
            Assert.False(File.Exists(signed));
        }

        [Fact]
        public void SignListAndRemove()
        {
            Licensed.Grant();
            string signed = SignedFile(NewP12(), CPDFSignaturePermissions.CPDFSignaturePermissionsFillSign);

            CPDFDocument document = CPDFDocument.InitWithFilePath(signed);
            CPDFSignature signature = document.GetSignatureList().Single();
            Assert.Equal("Approval", signature.FieldName);
            Assert.Equal("Alice Signer", signature.Name);
            Assert.Equal("Reviewed", signature.Reason);
            Assert.Equal("Berlin", signature.Location);
            Assert.Equal("Adobe.PPKLite", signature.Filter);
            Assert.Equal("adbe.pkcs7.detached", signature.SubFilter);
            Assert.Equal(CPDFSignaturePermissions.CPDFSignaturePermissionsFillSign, signature.Permissions);
            Assert.StartsWith("D:" + DateTime.UtcNow.Year, signature.Date);
            Assert.Equal("alice@example.com", signature.SignerList.Single().CertificateList.Single().SubjectDict["emailAddress"]);
            Assert.Equal(1, signature.GetPageIndex(document));
            Assert.Equal("Approval", signature.GetSignatureWidget(document).GetFieldName());
            CRect bound = signature.GetPageBound(document);
            Assert.Equal(new[] { 100f, 250f, 250f, 300f }, new[] { bound.left, bound.top, bound.right, bound.bottom });

            Assert.True(document.RemoveSignature(signature, true));
            Assert.Empty(document.GetSignatureList());
            document.Release();
        }

        [Fact]
        public void VerifySignedAndChangedCopies()
        {
            Licensed.Grant();
            string p12 = NewP12();
            string signed = SignedFile(p12, CPDFSignaturePermissions.CPDFSignaturePermissionsForbidChange);
            CPDFSignature.SignCertTrustedFolder = NewFolder();

            CPDFDocument document = CPDFDocument.InitWithFilePath(signed);
            CPDFSignature signature = document.GetSignatureList().Single();
            signature.VerifySignatureWithDocument(document);
            CPDFSigner signer = signature.SignerList.Single();
            Assert.True(signer.IsSignVerified);
            Assert.False(signer.IsCertTrusted);
            Assert.Empty(signature.ModifyInfoList);
            Assert.True(signer.CertificateList.Single().AddToTrustedCertificates());
            signature.VerifySignatureWithDocument(document);
            Assert.True(signer.IsCertTrusted);

            // a page added and saved in place after signing: the change is found, and the permissions forbid it
            Assert.True(document.InsertPage(2, 300, 300, ""));
            Assert.True(document.WriteToLoadedPath());
            document.Release();
            document = CPDFDocument.InitWithFilePath(signed);
            signature = document.GetSignatureList().Single();
            signature.VerifySignatureWithDocument(document);
            CPDFModifyInfo change = signature.ModifyInfoList.Single();
            Assert.Equal(CPDFModifyType.CPDFModifyAddPage, change.Type);
            Assert.Equal(2, change.PageIndex);
            Assert.False(signature.SignerList.Single().IsSignVerified);
            document.Release();

            // bytes changed inside the signed range: the signature no longer matches the document
            string tampered = TestPdf.TempPath(".pdf");
            byte[] bytes = File.ReadAllBytes(signed);
            bytes[Encoding.GetEncoding(28591).GetString(bytes).IndexOf("page 1 text")] = (byte)'P';
            File.WriteAllBytes(tampered, bytes);
            document = CPDFDocument.InitWithFilePath(tampered);
            signature = document.GetSignatureList().Single();
            signature.VerifySignatureWithDocument(document);
            Assert.False(signature.SignerList.Single().IsSignVerified);
            Assert.Equal(CPDFModifyType.CPDFModifyDocument, signature.ModifyInfoList.Single().Type);
            document.Release();
        }
    }
}
