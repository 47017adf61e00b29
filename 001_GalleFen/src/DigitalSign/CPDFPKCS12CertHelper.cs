using GalleFen.NativeMethod;
using System;

namespace GalleFen.DigitalSign
{
    /// <summary>
    /// Static helpers whose calls all run only when the license grants the signature feature;
    /// otherwise they trace a message and return false or null without touching native code.
    /// </summary>
    public class CPDFPKCS12CertHelper
    {
        /// <summary>
        /// Generate .p12 file method
        /// </summary>
        /// <param name="info"></param>
        /// <param name="password"></param>
        /// <param name="savePath"></param>
        /// <param name="usage"></param>
        /// <param name="is_2048">
        /// true: 2048-bit RSA
        /// false: 1024-bit RSA
        /// </param>
        /// <returns></returns>
        public static bool GeneratePKCS12Cert(string info, string password, string savePath, CPDFCertUsage usage, bool is_2048)
        {
            // A license refusal returns false, the same as a native failure, so callers can only
            // tell the two apart from the trace output.
            if (!CPDFSDKVerifier.Signature)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            // The usage enum is passed as its integer value, so its members must keep the
            // numbering the native side expects.
            return CPDFNative.GeneratePKCS12Cert(info, password, savePath, (int)usage, is_2048);
        }

        /// <summary>
        /// Check the password method of the document
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool CheckPKCS12Password(string filePath, string password)
        {
            if (!CPDFSDKVerifier.Signature)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            return CPDFNative.CheckPKCS12Password(filePath, password);
        }

        /// <summary>
        /// get certificate object method, which is used to obtain the digital certificate information in p12 files
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static CPDFSignatureCertificate GetCertificateWithPKCS12Path(string filePath, string password)
        {
            if (!CPDFSDKVerifier.Signature)
            {
                System.Diagnostics.Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return null;
            }
            // A zero pointer means no certificate could be read, for example after a wrong
            // password, and is mapped to null.
            IntPtr ptrCert = CPDFNative.GetX509ByPKCS12Cert(filePath, password);
            if (ptrCert == IntPtr.Zero)
            {
                return null;
            }
            return new CPDFSignatureCertificate(ptrCert);
        }
    }
}
