using GalleFen.Import;
using GalleFen.NativeMethod;
using GalleFen.PDFAnnotation;
using GalleFen.Tool;
using GalleFen.Utils;
using System;

namespace GalleFen.DigitalSign {
    /// <summary>
    /// OCSP(Online Certificate Status Protocol)PDF Digital Signature Validation result;
    /// </summary>
    public enum CPDFSignatureOCSPStatus
    {
        /// <summary>
        ///Digital signature for PDF documents without OCSP detection
        /// </summary>
        CPDFSignatureOCSPStatusNone = -2,
        /// <summary>
        ///Failed to connect to the OCSP server during PDF digital signature validation
        /// </summary>
        CPDFSignatureOCSPStatusFail = -1,
        /// <summary>
        ///The certificate is not revoked
        /// </summary>
        CPDFSignatureOCSPStatusGood = 0,
        /// <summary>
        ///The certificate has been revoked
        /// </summary>
        CPDFSignatureOCSPStatusRevoked,
    }

    /// <summary>
    /// Digital signature permissions for PDF 
    /// </summary>
    public enum CPDFSignaturePermissions {
        /// <summary>
        /// No restrictions on PDF document before and after signature
        /// </summary>
        CPDFSignaturePermissionsNone = 0,
        /// <summary>
        /// Prohibited to modify the content of PDF documents after signing
        /// </summary>
        CPDFSignaturePermissionsForbidChange,
        /// <summary>
        /// Forms in PDF documents are allowed to be filled only after signing
        /// </summary>
        CPDFSignaturePermissionsFillSign,
        /// <summary>
        ///Annotations are allowed in PDF documents and form fields are filled after signing
        /// </summary>
        CPDFSignaturePermissionsAnnotationFillSign,
    }
    /// <summary>
    /// PDF digital signature certificate availability state value
    /// </summary>
    public enum CPDFCertUsage
    {
        CPDFCertUsageDigsig = 1,
        CPDFCertUsageData = 1 << 1,
        CPDFCertUsageAll = CPDFCertUsageDigsig | CPDFCertUsageData,
    }

    /// <summary>    
    /// PDF digital signature key usage constant
    /// </summary>
    [Flags]
    public enum CPDFSignatureKeyUsageType {
        CPDFSignatureKeyUsageTypeEncipherOnly = 1,
        CPDFSignatureKeyUsageTypeCRLSignature = 1 << 1,
        CPDFSignatureKeyUsageTypeCertificateSignature = 1 << 2,
        CPDFSignatureKeyUsageTypeKeyAgreement = 1 << 3,
        CPDFSignatureKeyUsageTypeDataEncipherment = 1 << 4,
        CPDFSignatureKeyUsageTypeKeyEncipherment = 1 << 5,
        CPDFSignatureKeyUsageTypeNonRepudiation = 1 << 6,
        CPDFSignatureKeyUsageTypeDigitalSignature = 1 << 7,
        CPDFSignatureKeyUsageTypeDecipherOnly = 1 << 15,
    }

    /// <summary>
    /// PDF file modification types
    /// </summary>
    public enum CPDFModifyType
    {
        /// <summary>
        /// None modification 
        /// </summary>
        CPDFModifyNone,
        /// <summary>
        /// Add a page
        /// </summary>
        CPDFModifyAddPage,
        /// <summary>
        ///  Delete a page
        /// </summary>
        CPDFModifyDeletePage,
        /// <summary>
        /// Page modification
        /// </summary>
        CPDFModifyPage,
        /// <summary>
        /// Add a annotation
        /// </summary>
        CPDFModifyAddAnnotation,
        /// <summary>
        /// Delete a annotation
        /// </summary>
        CPDFModifyDeleteAnnotation,
        /// <summary>
        /// Modify a annotation
        /// </summary>
        CPDFModifyAnnotation,
        /// <summary>
        /// Fill Form Data
        /// </summary>
        CPDFModifyFillForm,
        /// <summary>
        /// Adding a root node affects all references to the PDF. It is judged as not modifying the document and digital signature affect
        /// </summary>
        CPDFModifyRootIncrease,
        /// <summary>
        /// Unknown reason triggering document modification
        /// </summary>
        CPDFModifyDocument,
    }

    /// <summary>
    /// Validation algorithm for digital signatures
    /// </summary>
    public enum CPDFSignatureAlgorithmType
    {
        /// <summary>
        /// RSA verification algorithm
        /// </summary>
        CPDFSignatureAlgorithmTypeRSA_RSA,
        /// <summary>
        /// MD2 algorithm verification algorithm for RSA
        /// </summary>
        CPDFSignatureAlgorithmTypeMD2RSA,
        /// <summary>
        /// MD4 algorithm verification algorithm of RSA
        /// </summary>
        CPDFSignatureAlgorithmTypeMD4RSA,
        /// <summary>
        /// MD5 algorithm verification algorithm of RSA
        /// </summary>
        CPDFSignatureAlgorithmTypeMD5RSA,
        /// <summary>
        /// SHA1 algorithm verification algorithm of RSA
        /// </summary>
        CPDFSignatureAlgorithmTypeSHA1RSA,
        /// <summary>
        /// SHA256 algorithm verification algorithm of RSA
        /// </summary>
        CPDFSignatureAlgorithmTypeSHA256RSA,
        /// <summary>
        /// SM3 algorithm verification algorithm of SM2
        /// </summary>
        CPDFSignatureAlgorithmTypeSM3SM2,
    }
}

namespace GalleFen.DigitalSign
{
    /// <summary>
    /// Subject keys of a certificate, in the order C, ST, L, O, OU, CN, emailAddress.
    /// </summary>
    public enum CPDFSignatureKeyType
    {
        CPDFSignatureKeyCountryName = 0,
        CPDFSignatureKeyStateOrProvinceName,
        CPDFSignatureKeyLocalityName,
        CPDFSignatureKeyOrganizationName,
        CPDFSignatureKeyOrganizationalUnitName,
        CPDFSignatureKeyCommonName,
        CPDFSignatureKeyEmailAddress
    }

    /// <summary>
    /// File format of an exported certificate.
    /// </summary>
    public enum CPDFCertTypeEnum
    {
        Cert_DER = 0
    }
}
