// Stand-in for the native PDF engine GalleFen.dll: what its digital signature parts share (certificates, signature
// fields, signers, revisions).
#pragma once
#include "common.h"
#include <openssl/pkcs7.h>
#include <openssl/x509.h>

// A certificate handle: an X.509 certificate and the certificates that came with it (P12 CA list, PKCS#7 set),
// from which its chain of issuers is built.
struct SigCert {
    X509* x;
    std::vector<X509*> pool;
    std::vector<std::unique_ptr<SigCert>> chain;
    SigCert(X509* cert, const std::vector<X509*>& others);  // takes a reference on each
    ~SigCert();
};

struct Signer {
    std::unique_ptr<SigCert> cert;
    Doc* doc;
    PKCS7_SIGNER_INFO* info;  // in its signature's PKCS#7
};

// DiffInfo_Cpp of the C# side: a change found after signing (CPDFModifyType).
struct DiffInfo_Cpp {
    int type, pageindex, annot_subtype, annot_formtype;
    const char16_t* info;
};
enum { ModifyNone, ModifyAddPage, ModifyDeletePage, ModifyPage, ModifyAddAnnotation, ModifyDeleteAnnotation,
       ModifyAnnotation, ModifyFillForm, ModifyRootIncrease, ModifyDocument };

// A signature field handle: the field and its widget, what AddSignature is to write, what verification found.
struct Signature {
    Doc* doc;
    QPDFObjectHandle field, widget;
    std::string reason, location;
    int permission = 0;
    PKCS7* p7 = nullptr;  // the signed value's /Contents, or a timestamp token
    std::string stamped;  // a timestamp token's: the signature value it stamps
    std::vector<std::unique_ptr<Signer>> signers;
    std::vector<DiffInfo_Cpp> diffs;
    std::vector<std::u16string> diffTexts;
    ~Signature();
};

QPDFObjectHandle sig_value(Signature* s);  // the field's /V signature dictionary, or null
bool read_file(const std::string& path, std::string& bytes);
// The PKCS#12 file's key, certificate and CA list; false on a wrong password or an unreadable file.
bool load_p12(const std::string& path, const std::string& password, EVP_PKEY** key, X509** cert,
              std::vector<X509*>& ca);
// Appends to the bytes of the file the document was loaded from an update that holds every object changed since.
bool incremental_update(Doc* d, std::string& bytes);
