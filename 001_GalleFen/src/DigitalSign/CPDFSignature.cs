using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GalleFen.Import;
using GalleFen.NativeMethod;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;

namespace GalleFen.DigitalSign
{
    public class CPDFSignature
    {
        
        #region public members
        /// <summary>
        /// digital certificates trusted list of paths
        /// eg "D:/Trusted/"
        /// </summary>
        public static string SignCertTrustedFolder { get; set; } = "";

        /// <summary>
        /// digital signature list of signer
        /// </summary>
        public List<CPDFSigner> SignerList { get; private set; } = new List<CPDFSigner>();

        /// <summary>
        /// digital modify info list, this parameter is valid only when verify digital signature with document
        /// </summary>
        public List<CPDFModifyInfo> ModifyInfoList { get; private set; } = new List<CPDFModifyInfo>();

        /// <summary>
        /// digital signature form field name
        /// </summary>
        public string FieldName { get; private set; }

        /// <summary>
        /// digital signature signer name
        /// </summary>
        public string  Name { get; private set; }

        /// <summary>
        /// digital signature date
        /// </summary>
        public string  Date { get; private set; }

        /// <summary>
        /// digital signature filter type
        /// </summary>
        public string  Filter { get; private set; }

        /// <summary>
        /// digital signature filter sub type
        /// </summary>
        public string  SubFilter { get; private set; }

        /// <summary>
        /// digital signature reason
        /// </summary>
        public string  Reason { get; private set; }

        /// <summary>
        /// digital signature location
        /// </summary>
        public string Location { get; private set; }

        /// <summary>
        /// digital signature permissions
        /// </summary>
        public CPDFSignaturePermissions Permissions { get; private set; }

        #endregion

        #region internal members
        internal IntPtr SignaturePtr { get; private set; }

        #endregion

        #region private members
        private PtrCallback callback;

        private DiffInfoCallback infoCallback;
        #endregion

        #region constructor
        internal CPDFSignature(IntPtr signaturePtr)
        {
            SignaturePtr = signaturePtr;
            LoadData();
        }
        #endregion

        #region public methods
        /// <summary>
        /// whether the digital signature is valid
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            if (SignaturePtr != IntPtr.Zero)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// get digital signature signer list
        /// </summary>
        /// <param name="ptr"></param>
        private void GetSigners(IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
            {
                CPDFSigner signer = new CPDFSigner(ptr);
                SignerList.Add(signer);
            }
        }

        /// <summary>
        /// initialize data in digital signature
        /// </summary>
        private void LoadData()
        {
            if (!IsValid())
            {
                return;
            }
            SignerList = new List<CPDFSigner>();
            callback = new PtrCallback(GetSigners);
            CPDFNative.GetSigner(SignaturePtr, Marshal.GetFunctionPointerForDelegate(callback));

            bool bAllRootTrusted = false;
            foreach (CPDFSigner signer in SignerList)
            {
                //load certificate trust
                int signerPtrTrust = 0;
                IntPtr signerCertPtr = CPDFNative.GetSignCert(signer.SignerPtr);
                if (signerCertPtr != IntPtr.Zero)
                {
                    signerPtrTrust = CPDFNative.VerifyGetChain(SignaturePtr, signerCertPtr, SignCertTrustedFolder);
                }
                signer.LoadData();

                //load timestamp signature
                IntPtr timeStampSignaturePtr = CPDFNative.GetTimeStampSignature(signer.SignerPtr);
                if (timeStampSignaturePtr != IntPtr.Zero)
                {
                    signer.TimeStampSignature = new CPDFSignature(timeStampSignaturePtr);
                    signer.TimeStampSignature.VerifyTimestamp();
                }

                //Is the certificate signer trusted
                if (signerPtrTrust == 1)
                {
                    signer.IsCertTrusted = true;
                    foreach (CPDFSignatureCertificate certificate in signer.CertificateList)
                    {
                        certificate.IsTrusted = true;
                    }
                }
                else
                {
                    bAllRootTrusted = true;
                }
            }

            if (bAllRootTrusted)
            {
                CheckCertificateIsTrusted();
            }
         
            Name = GetName();

            Date = GetDate();

            FieldName = CPDFNative.GetSignatureFieldName(SignaturePtr);

            Filter = CPDFNative.GetSignatureFilter(SignaturePtr);
            Filter = Filter ?? "";

            SubFilter = CPDFNative.GetSignatureSubFilter(SignaturePtr);
            SubFilter = SubFilter ?? "";

            Reason = CPDFNative.GetSignatureReason(SignaturePtr);
            Reason = Reason ?? "";

            Location = CPDFNative.GetSignatureLocation(SignaturePtr);
            Location = Location ?? "";

            Permissions = (CPDFSignaturePermissions)CPDFNative.GetSignaturePermissions(SignaturePtr);
        }

        /// <summary>
        /// get signer name
        /// </summary>
        /// <returns></returns>
        private string GetName()
        {
            //1.The paragraph has a name field, which directly reads the name field.
            string strName = CPDFNative.GetSignatureName(SignaturePtr);
            if (!string.IsNullOrEmpty(strName))
            {
                return strName;
            }
            //2.If there is no name field, the name field of the certificate will be read out.
            if (SignerList.Count > 0)
            {
                IntPtr certPtr = CPDFNative.GetSignCert(SignerList[0].SignerPtr);
                if (certPtr != IntPtr.Zero)
                {
                    strName = CPDFNative.GetSignSubject(certPtr, (int)CPDFSignatureKeyType.CPDFSignatureKeyCommonName);
                }
            }
            if (strName == null)
            {
                strName = "";
            }
            return strName;
        }

        /// <summary>
        /// get signature time
        /// </summary>
        /// <returns></returns>
        private string GetDate()
        {
            //1.The paragraph has a date field, which directly reads the date field.
            string strDate = CPDFNative.GetSignatureTime(SignaturePtr);
            if (!string.IsNullOrEmpty(strDate))
            {
                return strDate;
            }
            //2.If there is no date field, read the signing date.
            return CPDFNative.GetPKCS7Time(SignaturePtr);
        }

        /// <summary>
        /// verify signature timestamp
        /// </summary>
        private void VerifyTimestamp()
        {
            if (SignaturePtr == IntPtr.Zero || SignerList.Count == 0)
            {
                return;
            }

            CPDFSigner signer = SignerList[0];
            int ret = CPDFNative.VerifyTimestamp(SignaturePtr, signer.SignerPtr, SignCertTrustedFolder);
            if (ret == 1)
            {
                signer.IsSignVerified = true;
            }
            else
            {
                signer.IsSignVerified = false;
            }
        }

        /// <summary>
        /// check certificate is trusted
        /// </summary>
        private void CheckCertificateIsTrusted()
        {
            if (SignaturePtr == IntPtr.Zero || SignerList.Count == 0)
            {
                return;
            }
            CPDFSigner signer = SignerList[0];
            IntPtr signerCertPtr = CPDFNative.GetSignCert(signer.SignerPtr);
            if (signerCertPtr == IntPtr.Zero)
            {
                return;
            }

            //whether the certificate is in the trusted certificate directory
            var rootCertPath = CPDFNative.IsExistsAtPath(signerCertPtr, SignCertTrustedFolder);
            if (System.IO.File.Exists(rootCertPath))
            {
                signer.IsCertTrusted = true;
                foreach (CPDFSignatureCertificate certificate in signer.CertificateList)
                {
                    certificate.IsTrusted = true;
                }
            }
            else
            {
                signer.IsCertTrusted = false;
                signer.CertificateList[signer.CertificateList.Count - 1].IsTrusted = false;
            }
        }

        /// <summary>
        /// get modify infos
        /// </summary>
        /// <param name="info"></param>
        private void GetModifyInfos(DiffInfo_Cpp info)
        {
            CPDFModifyInfo model = new CPDFModifyInfo();
            model.Type = info.type;
            model.PageIndex = info.pageindex;
            model.AnnotationType = (PDFAnnotation.C_ANNOTATION_TYPE)info.annot_subtype;
            model.FormType = (C_WIDGET_TYPE)info.annot_formtype;
            model.Info = info.info;
            ModifyInfoList.Add(model);
        }

        /// <summary>
        /// get the page index in digital signature
        /// <param name="document">document</param>
        /// <returns></returns>
        public int GetPageIndex(CPDFDocument document)
        {
            if (!IsValid())
            {
                return -1;
            }
            return CPDFNative.GetSignaturePageIndex(document.DocumentPtr, SignaturePtr);
        }

        /// <summary>
        /// get the signature field content in the digital signature
        /// <param name="document">document</param>
        /// <returns></returns>
        public CRect GetPageBound(CPDFDocument document)
        {
            CRect rect = new CRect();
            if (!IsValid())
            {
                return rect;
            }
            rect = new CRect();
            CPDFNative.GetSignatureRect(document.DocumentPtr, SignaturePtr, ref rect);
            return rect;
        }
        /// <summary>
        /// verify signer and digital signature permissions with base document
        /// <param name="document">document</param>
        /// </summary>
        public void VerifySignatureWithDocument(CPDFDocument document)
        {
            if (document == null || !IsValid())
            {
                return;
            }
            if (SignerList.Count > 0)
            {
                CPDFSigner signer = SignerList[0];
                int ret = CPDFNative.VerifySigner(SignaturePtr, signer.SignerPtr, document.FilePath);
                signer.IsSignVerified = false;
                if (ret == 1) //authen succussful
                {
                    int ret2 = CPDFNative.VerifyDocument(document.DocumentPtr, SignaturePtr, document.FilePath);
                    if (ret2 == 1)
                    {
                        signer.IsSignVerified = true;
                    }
                    else
                    {
                        signer.IsSignVerified = false;
                    }
                }
                signer.AuthenDate = DateTime.Now.ToString();

                // Is the certificate trusted
                CheckCertificateIsTrusted();

                //timestamp signature verify
                if (signer.TimeStampSignature != null)
                {
                    signer.TimeStampSignature.VerifyTimestamp();
                }
            }
            ModifyInfoList = new List<CPDFModifyInfo>();
            infoCallback = new DiffInfoCallback(GetModifyInfos);
            CPDFNative.GetSignatureDiffInfo(SignaturePtr, Marshal.GetFunctionPointerForDelegate(infoCallback));
        }
        /// <summary>
        /// get signature form
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public CPDFSignatureWidget GetSignatureWidget(CPDFDocument document)
        {
            if (document == null || !IsValid())
            {
                return null;
            }
            var sigPageIndex = GetPageIndex(document);
            CPDFPage page = document.PageAtIndex(sigPageIndex, false);
            if (page == null)
            {
                return null;
            }
            var list = page.GetAnnotations();
            foreach (CPDFAnnotation annot in list)
            {
                if (annot is CPDFSignatureWidget widget)
                {
                    if (CPDFNative.IsSameAnnotDict(SignaturePtr, widget.AnnotPtr))
                    {
                        return widget as CPDFSignatureWidget;
                    }
                }
            }
            return null;
        }

        public void Release()
        {
            foreach (var signer in SignerList)
            {
                signer.Release();
            }
            if (SignaturePtr != IntPtr.Zero)
            {
                CPDFNative.ReleaseSignature(SignaturePtr);
                SignaturePtr = IntPtr.Zero;
            }
        }
        #endregion
    }
}
