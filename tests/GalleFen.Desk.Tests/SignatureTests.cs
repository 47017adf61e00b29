using System;
using System.Diagnostics;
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
            byte[] signedBytes = File.ReadAllBytes(signed);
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
            // verified with the signed bytes back in the file, then changed again: no longer verified
            File.WriteAllBytes(tampered, signedBytes);
            signature.VerifySignatureWithDocument(document);
            Assert.True(signature.SignerList.Single().IsSignVerified);
            File.WriteAllBytes(tampered, bytes);
            signature.VerifySignatureWithDocument(document);
            Assert.False(signature.SignerList.Single().IsSignVerified);
            document.Release();
        }

        // DER: the end of the element at 'at', and where its body starts
        private static int End(byte[] d, int at, out int start)
        {
            int n = d[at + 1], k = n > 0x80 ? n - 0x80 : 0, len = k == 0 ? n : 0;
            for (int i = 0; i < k; i++) len = len << 8 | d[at + 2 + i];
            start = at + 2 + k;
            return start + len;
        }

        private static int LastChild(byte[] d, int at)
        {
            int start, end = End(d, at, out start), last = start;
            for (int c = start; c < end; c = End(d, c, out _)) last = c;
            return last;
        }

        private static byte[] Der(byte tag, byte[] body)
        {
            byte[] len = BitConverter.GetBytes(body.Length).Reverse().SkipWhile(b => b == 0).ToArray();
            byte[] head = body.Length < 0x80 ? new[] { tag, (byte)body.Length } : new[] { tag, (byte)(0x80 | len.Length) }.Concat(len).ToArray();
            return head.Concat(body).ToArray();
        }

        // The element at 'at' with 'tail' added to the end of its last descendant 'depth' levels down.
        private static byte[] AppendToLast(byte[] d, int at, int depth, byte[] tail)
        {
            int start, end = End(d, at, out start), keep = depth == 0 ? end : LastChild(d, at);
            byte[] rest = depth == 0 ? tail : AppendToLast(d, keep, depth - 1, tail);
            return Der(d[at], d.Skip(start).Take(keep - start).Concat(rest).ToArray());
        }

        [Fact]
        public void TimestampIsReadAndVerified()
        {
            Licensed.Grant();
            string signed = SignedFile(NewP12(), CPDFSignaturePermissions.CPDFSignaturePermissionsNone);
            byte[] file = File.ReadAllBytes(signed);
            int at = Encoding.ASCII.GetString(file).LastIndexOf("/Contents <") + 11;
            byte[] cms = Enumerable.Range(0, 8192).Select(i => Convert.ToByte(Encoding.ASCII.GetString(file, at + 2 * i, 2), 16)).ToArray();

            // a local TSA stamps the signer's signature value (ContentInfo/[0]/SignedData/SignerInfos/SignerInfo/signature)
            string tsa = NewFolder();
            int value = 0;
            for (int i = 0; i < 5; i++) value = LastChild(cms, value);
            int end = End(cms, value, out int start);
            File.WriteAllBytes(tsa + "value.bin", cms.Skip(start).Take(end - start).ToArray());
            File.WriteAllText(tsa + "tsa.cnf", "[tsa]\ndefault_tsa = t\n[t]\nserial = serial\ndefault_policy = 1.2.3.4\ndigests = sha256\nsigner_digest = sha256\n");
            Process openssl = Process.Start(new ProcessStartInfo("sh", "-c \"openssl req -x509 -newkey rsa:2048 -nodes -subj '/CN=Test TSA'" +
                " -addext extendedKeyUsage=critical,timeStamping -keyout tsa.key -out tsa.crt && openssl ts -query -data value.bin -sha256 -cert -out q.tsq" +
                " && openssl ts -reply -config tsa.cnf -queryfile q.tsq -signer tsa.crt -inkey tsa.key -token_out -out token.der\"")
                { WorkingDirectory = tsa, UseShellExecute = false });
            openssl.WaitForExit();
            Assert.Equal(0, openssl.ExitCode);

            // the token as the signer's unsigned attribute id-aa-timeStampToken, written back into /Contents
            byte[] oid = { 6, 11, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 1, 9, 16, 2, 14 };
            byte[] attribute = Der(0xA1, Der(0x30, oid.Concat(Der(0x31, File.ReadAllBytes(tsa + "token.der"))).ToArray()));
            byte[] stamped = AppendToLast(cms, 0, 4, attribute);
            Encoding.ASCII.GetBytes(BitConverter.ToString(stamped.Concat(new byte[8192 - stamped.Length]).ToArray()).Replace("-", "")).CopyTo(file, at);
            File.WriteAllBytes(signed, file);

            CPDFSignature.SignCertTrustedFolder = tsa;
            CPDFDocument document = CPDFDocument.InitWithFilePath(signed);
            CPDFSignature signature = document.GetSignatureList().Single();
            signature.VerifySignatureWithDocument(document);
            Assert.True(signature.SignerList.Single().IsSignVerified);
            CPDFSignature timestamp = signature.SignerList.Single().TimeStampSignature;
            Assert.Equal("Test TSA", timestamp.Name);
            Assert.StartsWith(DateTime.UtcNow.Year + "-", timestamp.Date);
            Assert.True(timestamp.SignerList.Single().IsSignVerified);

            // a TSA that is not trusted: the timestamp is not verified
            CPDFSignature.SignCertTrustedFolder = NewFolder();
            signature.VerifySignatureWithDocument(document);
            Assert.False(timestamp.SignerList.Single().IsSignVerified);
            document.Release();
        }
    }
}
