using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GalleFen.Import;
using GalleFen.NativeMethod;
using GalleFen.PDFAnnotation;
using GalleFen.PDFDocument;

namespace GalleFen.DigitalSign
{
    public class CPDFSigner
    {
        #region public members
        /// <summary>
        /// result of signer verify
        /// </summary>
        public bool IsSignVerified { get; internal set; }

        /// <summary>
        /// List of signer certificates；where the first certificate is the digital signature certificate
        /// </summary>
        public List<CPDFSignatureCertificate> CertificateList { get; private set; } = new List<CPDFSignatureCertificate>();

        /// <summary>
        /// whether the digital signature certificate is a trusted certificate
        /// </summary>
        public bool IsCertTrusted { get; internal set; }

        /// <summary>
        /// timestamp signature
        /// </summary>
        public CPDFSignature TimeStampSignature { get; internal set; }

        /// <summary>
        /// authentication date
        /// </summary>
        public string AuthenDate { get; internal set; }

        #endregion

        #region init
        internal CPDFSigner(IntPtr signerPtr)
        {
            SignerPtr = signerPtr;
        }
        #endregion

        #region internal member
        internal IntPtr SignerPtr { get; private set; }
        #endregion
        #region  private members
        /// <summary>
        /// Held in a field so the delegate stays reachable while native code holds the function
        /// pointer made from it.
        /// </summary>
        private PtrCallback callback;

        #endregion

        #region private methods
        /// <summary>
        /// get signer certificate chain
        /// </summary>
        /// <param name="ptr"></param>
        private void GetCertificates(IntPtr ptr)
        {
            // Zero pointers from the chain callback are skipped. Each accepted entry is inserted
            // at index 0, so entries end up in the reverse of callback order.
            if (ptr != IntPtr.Zero)
            {
                CPDFSignatureCertificate certificateChain = new CPDFSignatureCertificate(ptr);
                certificateChain.Signer = this;
                CertificateList.Insert(0, certificateChain);
            }
        }

        /// <summary>
        /// initialize data in digital signature
        /// </summary>
        internal void LoadData()
        {
            // Replaced rather than cleared, so calling this again does not pile up duplicate
            // certificates.
            CertificateList = new List<CPDFSignatureCertificate>();
            IntPtr certPtr = CPDFNative.GetSignCert(SignerPtr);
            if (certPtr != IntPtr.Zero)
            {
                callback = new PtrCallback(GetCertificates);
                CPDFNative.GetSignCertChain(certPtr, Marshal.GetFunctionPointerForDelegate(callback));

                CPDFSignatureCertificate certificate = new CPDFSignatureCertificate(certPtr);
                certificate.Signer = this;
                // The signer's own certificate is appended after any chain entries the callback
                // added.
                CertificateList.Add(certificate);
            }
        }


        /// <summary>
        /// whether the digital signer is valid
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // Only checks the handle; after Release it reports false.
            if (SignerPtr != IntPtr.Zero)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Releases every listed certificate and zeroes the handle. The list itself is kept, so its
        /// entries must not be used afterwards.
        /// </summary>
        public void Release()
        {
            foreach (var item in CertificateList)
            {
                item.Release();
            }
            SignerPtr = IntPtr.Zero;
        }
        #endregion
    }
}
