using GalleFen.Import;
using GalleFen.NativeMethod;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalleFen.DigitalSign
{
    /// <summary>
    ///  digital signature certificate class
    /// </summary>
    public class CPDFSignatureCertificate
    {
        #region public members
        /// <summary>
        /// certificate version
        /// </summary>
        public int Version { get; private set; }

        /// <summary>
        /// certificate signature algorithm OID
        /// </summary>
        public string SignatureAlgorithmOID { get; private set; }

        /// <summary>
        /// certificate signature algorithm type
        /// </summary>
        public CPDFSignatureAlgorithmType SignatureAlgorithmType { get; private set; }

        /// <summary>
        /// certificate subject
        /// </summary>
        public string Subject { get; private set; }

        /// <summary>
        /// certificate subject dictionary
        /// </summary>
        public Dictionary<string, string> SubjectDict { get; private set; }

        /// <summary>
        ///  certificate issuer
        /// </summary>
        public string Issuer { get; private set; }

        /// <summary>
        ///  certificate issuer dictionary
        /// </summary>
        public Dictionary<string, string> IssuerDict { get; private set; }

        /// <summary>
        /// certificate serial number
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// certificate valid starts date
        /// </summary>
        public string ValidityStarts { get; private set; }

        /// <summary>
        ///  certificate valid ends date
        /// </summary>
        public string ValidityEnds { get; private set; }

        /// <summary>
        /// digital certificate verification status query server information
        /// </summary>
        public List<Dictionary<string, string>> AuthorityInfoAccess { get; private set; }

        /// <summary>
        /// certificate subject Key Identifier
        /// </summary>
        public string SubjectKeyIdentifier { get; private set; }

        /// <summary>
        ///  certificate key usage
        /// </summary>
        public int KeyUsage { get; private set; }

        /// <summary>
        ///  certificate certificate policies
        /// </summary>
        public List<string> CertificatePolicies { get; private set; }

        /// <summary>
        ///  certificate issuer Key Identifier
        /// </summary>
        public string AuthorityKeyIdentifier { get; private set; }

        /// <summary>
        /// certificate certificate issuer CRL distribution points
        /// </summary>
        public List<string> CRLDistributionPoints { get; private set; }

        /// <summary>
        /// certificate CA base constraints
        /// </summary>
        public string BasicConstraints { get; private set; }

        /// <summary>
        /// certificate public key
        /// </summary>
        public string PublicKey { get; private set; }

        /// <summary>
        /// certificate base64 format
        /// </summary>
        public String X509Data { get; private set; }

        /// <summary>
        /// certificate sha1Digest digest value
        /// </summary>
        public string SHA1Digest { get; private set; }

        /// <summary>
        /// certificate md5Digest digest value
        /// </summary>
        public string MD5Digest { get; private set; }

        /// <summary>
        ///  certificate ocsp Url
        /// </summary>
        public List<string> OcspURL { get; private set; }

        /// <summary>
        /// certificate ocsp status
        /// </summary>
        public CPDFSignatureOCSPStatus OcspStatus { get; private set; } = CPDFSignatureOCSPStatus.CPDFSignatureOCSPStatusNone;

        /// <summary>
        /// certificate is trusted root
        /// </summary>
        public bool IsTrusted { get; internal set; }

        public CPDFSigner Signer { get; internal set; }
        #endregion

        #region internal members
        internal IntPtr SignCertPtr { get; private set; }

        #endregion

        #region private members
        private PtrCallback ptrCallback;
        private StringMapCallback mapCallback;
        private readonly string[] strKeyEnum = { "C", "ST", "L", "O", "OU", "CN", "emailAddress" };
        private List<string> strList = new List<string>();
        private Dictionary<string, string> strMap = new Dictionary<string, string>();

        #endregion

        #region constructor
        internal CPDFSignatureCertificate(IntPtr signCertPtr)
        {
            SignCertPtr = signCertPtr;
            LoadData();
        }
        #endregion

        #region private methods
        /// <summary>
        /// initialize data in digital signature certificates
        /// </summary>
        private void LoadData()
        {
            Version = GetVersion();

            SignatureAlgorithmOID = GetSignatureAlgorithmOID();

            SignatureAlgorithmType = GetSignatureAlgorithmType();

            Subject = GetSubject();

            SubjectDict = GetSubjectDict();

            Issuer = GetIssuer();

            IssuerDict = GetIssuerDict();

            SerialNumber = GetSerialNumber();

            ValidityStarts = GetValidityStarts();

            ValidityEnds = GetValidityEnds();
            
            GetAuthorityInfoAccess();

            SubjectKeyIdentifier = GetSubjectKeyIdentifier();

            KeyUsage = GetKeyUsage();

            CertificatePolicies = GetCertificatePolicies();

            AuthorityKeyIdentifier = GetAuthorityKeyIdentifier();

            CRLDistributionPoints = GetCRLDistributionPoints();

            BasicConstraints = GetBasicConstraints();

            PublicKey = GetPublicKey();

            X509Data = GetX509Data();

            SHA1Digest = GetSHA1Digest();

            MD5Digest = GetMD5Digest();

            OcspURL = GetOcspUrl();
        }

        /// <summary>
        /// whether the certificate is valid.
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            if (SignCertPtr != IntPtr.Zero)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// get string value 
        /// </summary>
        /// <param name="value"></param>
        private void GetStrValue(IntPtr value)
        {
            strList.Add(Marshal.PtrToStringAnsi(value));
        }

        /// <summary>
        /// get map
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void GetStrMap(string key, string value)
        {
            if (strMap.ContainsKey(key))
            {
                AuthorityInfoAccess.Add(strMap);
                strMap = new Dictionary<string, string>();
            }
            strMap.Add(key, value);
        }

        /// <summary>
        /// get certificate version
        /// </summary>
        /// <returns></returns>
        private int GetVersion()
        {
            if (!IsValid())
            {
                return -1;
            }
            return CPDFNative.GetSignVersion(SignCertPtr);
        }

        /// <summary>
        /// get certificate signature algorithm oid
        /// </summary>
        /// <returns></returns>
        private string GetSignatureAlgorithmOID()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetSignAlgOid(SignCertPtr);
        }

        /// <summary>
        /// get signature algorithm type
        /// </summary>
        /// <returns></returns>
        private CPDFSignatureAlgorithmType GetSignatureAlgorithmType()
        {
            if (!IsValid())
            {
                return CPDFSignatureAlgorithmType.CPDFSignatureAlgorithmTypeRSA_RSA;
            }
            string oid = CPDFNative.GetSignAlgOid(SignCertPtr);
            switch (oid)
            {
                case "1.2.840.113549.1.1.1":
                    return CPDFSignatureAlgorithmType.CPDFSignatureAlgorithmTypeRSA_RSA;
                case "1.2.840.113549.1.1.2":
                    return CPDFSignatureAlgorithmType.CPDFSignatureAlgorithmTypeMD2RSA;
                case "1.2.840.113549.1.1.3":
                    return CPDFSignatureAlgorithmType.CPDFSignatureAlgorithmTypeMD4RSA;
                case "1.2.840.113549.1.1.4":
                    return CPDFSignatureAlgorithmType.CPDFSignatureAlgorithmTypeMD5RSA;
                case "1.2.840.113549.1.1.5":
                    return CPDFSignatureAlgorithmType.CPDFSignatureAlgorithmTypeSHA1RSA;
                case "1.2.840.113549.1.1.11":
                    return CPDFSignatureAlgorithmType.CPDFSignatureAlgorithmTypeSHA256RSA;
                case "1.2.156.10197.1.501":
                    return CPDFSignatureAlgorithmType.CPDFSignatureAlgorithmTypeSM3SM2;
                default:
                    return CPDFSignatureAlgorithmType.CPDFSignatureAlgorithmTypeRSA_RSA;
            }

        }

        /// <summary>
        /// get certificate subject
        /// </summary>
        /// <returns></returns>
        private string GetSubject()
        {
            if (!IsValid())
            {
                return "";
            }
            string strSubject = "";
            for (int i = 0; i < (int)CPDFSignatureKeyType.CPDFSignatureKeyEmailAddress + 1; i++)
            {
                string strKeyValue = CPDFNative.GetSignSubject(SignCertPtr, i);
                if (!string.IsNullOrEmpty(strKeyValue))
                {
                    if (string.IsNullOrEmpty(strSubject))
                    {
                        strSubject += strKeyEnum[i] + "=" + strKeyValue;
                    }
                    else
                    {
                        strSubject += "," + strKeyEnum[i] + "=" + strKeyValue;
                    }
                }
            }
            return strSubject;
        }

        /// <summary>
        /// get certificate subject dictionary
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetSubjectDict()
        {
            if (!IsValid())
            {
                return new Dictionary<string, string>();
            }
            Dictionary<string, string> subjectDict = new Dictionary<string, string>();
            for (int i = 0; i < (int)CPDFSignatureKeyType.CPDFSignatureKeyEmailAddress + 1; i++)
            {
                string strKeyValue = CPDFNative.GetSignSubject(SignCertPtr, i);
                if (!string.IsNullOrEmpty(strKeyValue))
                {
                    subjectDict.Add(strKeyEnum[i], strKeyValue);
                }
            }
            return subjectDict;
        }

        /// <summary>
        /// get certificate issuer
        /// </summary>
        /// <returns></returns>
        private string GetIssuer()
        {
            if (!IsValid())
            {
                return "";
            }
            string strIssuer = "";
            for (int i = 0; i < (int)CPDFSignatureKeyType.CPDFSignatureKeyEmailAddress + 1; i++)
            {
                string strKeyValue = CPDFNative.GetSignIssuer(SignCertPtr, i);
                if (!string.IsNullOrEmpty(strKeyValue))
                {
                    if (string.IsNullOrEmpty(strIssuer))
                    {
                        strIssuer += strKeyEnum[i] + "=" + strKeyValue;
                    }
                    else
                    {
                        strIssuer += "," + strKeyEnum[i] + "=" + strKeyValue;
                    }
                }
            }
            return strIssuer;
        }

        /// <summary>
        /// get certificate issuer dictionary
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetIssuerDict()
        {
            if (!IsValid())
            {
                return new Dictionary<string, string>();
            }
            Dictionary<string, string> issuerDict = new Dictionary<string, string>();
            for (int i = 0; i < (int)CPDFSignatureKeyType.CPDFSignatureKeyEmailAddress + 1; i++)
            {
                string strKeyValue = CPDFNative.GetSignIssuer(SignCertPtr, i);
                if (!string.IsNullOrEmpty(strKeyValue))
                {
                    issuerDict.Add(strKeyEnum[i], strKeyValue);
                }
            }
            return issuerDict;
        }

        /// <summary>
        /// get certificate serial number
        /// </summary>
        /// <returns></returns>
        private string GetSerialNumber()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetSignSerialNumber(SignCertPtr);
        }

        /// <summary>
        /// get certificate valid starts date
        /// </summary>
        /// <returns></returns>
        private string GetValidityStarts()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetSignValidDate(SignCertPtr, 0);
        }

        /// <summary>
        /// get certificate valid ends date
        /// </summary>
        /// <returns></returns>
        private string GetValidityEnds()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetSignValidDate(SignCertPtr, 1);
        }

        /// <summary>
        /// get download url and contact information of the issuer of the digital certificate.
        /// </summary>
        private void GetAuthorityInfoAccess()
        {
            if (!IsValid())
            {
                return;
            }
            AuthorityInfoAccess = new List<Dictionary<string, string>>();
            mapCallback = new StringMapCallback(GetStrMap);
            CPDFNative.GetAuthorityInfoAccess(SignCertPtr, Marshal.GetFunctionPointerForDelegate(mapCallback));
            if (strMap.Count > 0)
            {
                AuthorityInfoAccess.Add(strMap);
            }
        }

        /// <summary>
        ///  get certificate subject Key Identifier
        /// </summary>
        /// <returns></returns>
        private string GetSubjectKeyIdentifier()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetSubjectKeyIdentifier(SignCertPtr);
        }

        /// <summary>
        /// get certificate key usage
        /// </summary>
        /// <returns></returns>
        private int GetKeyUsage()
        {
            if (!IsValid())
            {
                return (int)CPDFSignatureKeyUsageType.CPDFSignatureKeyUsageTypeDigitalSignature;
            }
            return CPDFNative.GetKeyUsage(SignCertPtr);
        }

        /// <summary>
        /// get certificate certificate policies
        /// </summary>
        /// <returns></returns>
        private List<string> GetCertificatePolicies()
        {
            if (!IsValid())
            {
                return new List<string>();
            }
            strList = new List<string>();
            ptrCallback = new PtrCallback(GetStrValue);
            CPDFNative.GetCertificatePolicies(SignCertPtr, Marshal.GetFunctionPointerForDelegate(ptrCallback));
            return strList;
        }

        /// <summary>
        /// get certificateIssuer Key Identifier
        /// </summary>
        /// <returns></returns>
        private string GetAuthorityKeyIdentifier()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetAuthorityKeyIdentifier(SignCertPtr);
        }

        /// <summary>
        /// get certificateIssuer CRL distribution points
        /// </summary>
        /// <returns></returns>
        private List<string> GetCRLDistributionPoints()
        {
            if (!IsValid())
            {
                return new List<string>();
            }
            strList = new List<string>();
            ptrCallback = new PtrCallback(GetStrValue);
            CPDFNative.GetCRLDistributionPoints(SignCertPtr, Marshal.GetFunctionPointerForDelegate(ptrCallback));
            return strList;
        }

        /// <summary>
        /// get certificate CA base constraints
        /// </summary>
        /// <returns></returns>
        private string GetBasicConstraints()
        {
            if (!IsValid())
            {
                return "";
            }
            string basicConstraints = CPDFNative.GetBasicConstraints(SignCertPtr);
            if (string.IsNullOrEmpty(basicConstraints))
            {
                return "";
            }
            return basicConstraints;
        }

        /// <summary>
        /// get certificate public key
        /// </summary>
        /// <returns></returns>
        private string GetPublicKey()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetPublicKey(SignCertPtr);
        }

        /// <summary>
        /// get certificate base64 format
        /// </summary>
        /// <returns></returns>
        private String GetX509Data()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetX509Data(SignCertPtr);
        }

        /// <summary>
        /// get certificate sha1Digest digest value
        /// </summary>
        /// <returns></returns>
        private string GetSHA1Digest()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetSHA1Digest(SignCertPtr);
        }

        /// <summary>
        /// get certificate md5Digest digest value
        /// </summary>
        /// <returns></returns>
        private string GetMD5Digest()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetMD5Digest(SignCertPtr);
        }

        /// <summary>
        /// get certificate ocsp Url
        /// </summary>
        /// <returns></returns>
        private List<string> GetOcspUrl()
        {
            if (!IsValid())
            {
                return new List<string>();
            }
            strList = new List<string>();
            ptrCallback = new PtrCallback(GetStrValue);
            CPDFNative.GetOCSPUrl(SignCertPtr, Marshal.GetFunctionPointerForDelegate(ptrCallback));
            return strList;
        }

        /// <summary>
        /// get certificate ocsp status
        /// </summary>
        /// <param name="responseData"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        private CPDFSignatureOCSPStatus GetOcspStatus(byte[] responseData, int len)
        {
            if (!IsValid())
            {
                return CPDFSignatureOCSPStatus.CPDFSignatureOCSPStatusFail;
            }
            return (CPDFSignatureOCSPStatus)CPDFNative.VerifyOCSPResponse(SignCertPtr, responseData, len);
        }

        #endregion

        #region public methods
        /// <summary>
        /// save the current certificate as an X.509 format certificate file
        /// eg "D:/page.crt", "D:/page.cer"
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool ExportToFilePath(string filePath)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.ExportToFilePath(SignCertPtr, filePath, (int)CPDFCertTypeEnum.Cert_DER);
        }

        /// <summary>
        /// add current certificate to the trusted certificate directory
        /// </summary>
        /// <returns></returns>
        public bool AddToTrustedCertificates()
        {
            if (!IsValid())
            {
                return false;
            }
            string certPath = CPDFNative.CertPathInPath(SignCertPtr, CPDFSignature.SignCertTrustedFolder);
            //whether the certificate is in the trusted certificate directory
            if (System.IO.File.Exists(certPath))
            {
                IsTrusted = true;
                return true;
            }
            //certificate not in trusted certificate directory
            string newFileName = Guid.NewGuid().ToString();
            string newCertPath = CPDFSignature.SignCertTrustedFolder + newFileName + ".crt";
            bool bSaveToPath = ExportToFilePath(newCertPath);
            if (bSaveToPath)
            {
                IsTrusted = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// check certificate is trusted
        /// </summary>
        public void CheckCertificateIsTrusted()
        {
            //whether the certificate is in the trusted certificate directory
            var certPath = CPDFNative.IsExistsAtPath(SignCertPtr, CPDFSignature.SignCertTrustedFolder);
            if (System.IO.File.Exists(certPath))
            {
                IsTrusted = true;
            }
        }

        public void Release()
        {
            SignCertPtr = IntPtr.Zero; 
        }
        #endregion
    }
}
