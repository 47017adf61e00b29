// Stand-in for the native PDF engine GalleFen.dll: PKCS#12 files, X.509 certificates, trusted folders and signature
// verification, through OpenSSL.
#include "signature.h"
#include "annot.h"
#include <qpdf/QPDFFormFieldObjectHelper.hh>
#include <openssl/err.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/pkcs12.h>
#include <openssl/rand.h>
#include <openssl/ts.h>
#include <openssl/x509v3.h>
#include <dirent.h>
#include <algorithm>
#include <cstdio>
#include <ctime>
#include <fstream>
#include <map>
#include <sstream>

typedef void (*PtrCallback)(const void*);
typedef void (*StringMapCallback)(const char* key, const char* value);

SigCert::SigCert(X509* cert, const std::vector<X509*>& others) : x(cert), pool(others) {
    X509_up_ref(x);
    for (X509* c : pool) X509_up_ref(c);
}
SigCert::~SigCert() {
    X509_free(x);
    for (X509* c : pool) X509_free(c);
}

bool read_file(const std::string& path, std::string& bytes) {
    std::ifstream f(path, std::ios::binary);
    if (!f) return false;
    std::ostringstream s;
    s << f.rdbuf();
    bytes = s.str();
    return true;
}

static std::string hex(const unsigned char* p, size_t n) {
    static const char* digits = "0123456789ABCDEF";
    std::string out;
    for (size_t i = 0; i < n; ++i) { out += digits[p[i] >> 4]; out += digits[p[i] & 15]; }
    return out;
}

static std::string asn1_time(const ASN1_TIME* t) {
    struct tm tm {};
    if (!t || !ASN1_TIME_to_tm(t, &tm)) return "";
    char buf[32];
    strftime(buf, sizeof buf, "%Y-%m-%d %H:%M:%S", &tm);
    return buf;
}

// ---- PKCS#12 ----
bool load_p12(const std::string& path, const std::string& password, EVP_PKEY** key, X509** cert, std::vector<X509*>& ca) {
    FILE* f = fopen(path.c_str(), "rb");
    if (!f) return false;
    PKCS12* p12 = d2i_PKCS12_fp(f, nullptr);
    fclose(f);
    STACK_OF(X509)* chain = nullptr;
    bool ok = p12 && PKCS12_parse(p12, password.c_str(), key, cert, &chain) && *cert;
    PKCS12_free(p12);
    for (int i = 0; i < sk_X509_num(chain); ++i) ca.push_back(sk_X509_value(chain, i));
    sk_X509_free(chain);
    return ok;
}

static bool add_ext(X509* x, int nid, const char* value) {
    X509V3_CTX ctx;
    X509V3_set_ctx(&ctx, x, x, nullptr, nullptr, 0);
    X509_EXTENSION* ext = X509V3_EXT_conf_nid(nullptr, &ctx, nid, value);
    bool ok = ext && X509_add_ext(x, ext, -1);
    X509_EXTENSION_free(ext);
    return ok;
}

// info: the subject as key=value parts ("C=..,O=..,CN=..,emailAddress=..", '/' separators too); flag: CPDFCertUsage.
EXPORT bool GeneratePKCS12Cert(const char16_t* info, const char16_t* password, const char16_t* savePath, int flag,
                               BOOL32 is_2048) {
    X509* x = X509_new();
    X509_NAME* name = X509_get_subject_name(x);
    std::string text = utf8(info), part, cn;
    std::replace(text.begin(), text.end(), '/', ',');
    std::stringstream parts(text);
    while (std::getline(parts, part, ',')) {
        size_t eq = part.find('=');
        if (eq == std::string::npos) continue;
        std::string k = part.substr(0, eq), v = part.substr(eq + 1);
        k.erase(0, k.find_first_not_of(' '));
        if (k == "CN") cn = v;
        X509_NAME_add_entry_by_txt(name, k.c_str(), MBSTRING_UTF8, (const unsigned char*)v.c_str(), -1, -1, 0);
    }
    EVP_PKEY* key = EVP_RSA_gen(is_2048 ? 2048 : 1024);
    unsigned char serial[8];
    RAND_bytes(serial, sizeof serial);
    serial[0] &= 0x7F;
    BIGNUM* bn = BN_bin2bn(serial, sizeof serial, nullptr);
    BN_to_ASN1_INTEGER(bn, X509_get_serialNumber(x));
    BN_free(bn);
    X509_set_version(x, 2);
    X509_set_issuer_name(x, name);
    X509_gmtime_adj(X509_getm_notBefore(x), 0);
    X509_gmtime_adj(X509_getm_notAfter(x), 5L * 365 * 24 * 3600);
    X509_set_pubkey(x, key);
    std::string usage = flag & 1 ? "digitalSignature,nonRepudiation" : "";
    if (flag & 2) usage += std::string(usage.empty() ? "" : ",") + "keyEncipherment,dataEncipherment";
    bool ok = X509_NAME_entry_count(name) > 0 && key && add_ext(x, NID_basic_constraints, "CA:FALSE") &&
              (usage.empty() || add_ext(x, NID_key_usage, usage.c_str())) &&
              add_ext(x, NID_subject_key_identifier, "hash") && add_ext(x, NID_authority_key_identifier, "keyid") &&
              X509_sign(x, key, EVP_sha256());
    if (ok) {
        std::string pw = utf8(password);
        PKCS12* p12 = PKCS12_create(pw.c_str(), cn.c_str(), key, x, nullptr, 0, 0, 0, 0, 0);
        FILE* f = p12 ? fopen(utf8(savePath).c_str(), "wb") : nullptr;
        ok = f && i2d_PKCS12_fp(f, p12);
        if (f) fclose(f);
        PKCS12_free(p12);
    }
    EVP_PKEY_free(key);
    X509_free(x);
    return ok;
}

EXPORT bool CheckPKCS12Password(const char16_t* path, const char16_t* password) {
    FILE* f = fopen(utf8(path).c_str(), "rb");
    if (!f) return false;
    PKCS12* p12 = d2i_PKCS12_fp(f, nullptr);
    fclose(f);
    bool ok = p12 && PKCS12_verify_mac(p12, utf8(password).c_str(), -1);
    PKCS12_free(p12);
    return ok;
}

EXPORT SigCert* GetX509ByPKCS12Cert(const char16_t* path, const char16_t* password) {
    EVP_PKEY* key = nullptr;
    X509* cert = nullptr;
    std::vector<X509*> ca;
    SigCert* out = load_p12(utf8(path), utf8(password), &key, &cert, ca) ? new SigCert(cert, ca) : nullptr;
    EVP_PKEY_free(key);
    X509_free(cert);
    for (X509* c : ca) X509_free(c);
    return out;
}

// ---- certificate fields ----
EXPORT int GetSignVersion(SigCert* c) { return (int)X509_get_version(c->x) + 1; }

EXPORT char16_t* GetSignAlgOid(SigCert* c) {
    char buf[80];
    OBJ_obj2txt(buf, sizeof buf, OBJ_nid2obj(X509_get_signature_nid(c->x)), 1);
    return ret_u16(buf);
}

// index: C, ST, L, O, OU, CN, emailAddress (CPDFSignatureKeyType)
static char16_t* name_entry(X509_NAME* name, int index) {
    static const int nids[] = {NID_countryName, NID_stateOrProvinceName, NID_localityName, NID_organizationName,
                               NID_organizationalUnitName, NID_commonName, NID_pkcs9_emailAddress};
    int at = index >= 0 && index < 7 ? X509_NAME_get_index_by_NID(name, nids[index], -1) : -1;
    if (at < 0) return ret_u16("");
    unsigned char* s = nullptr;
    int n = ASN1_STRING_to_UTF8(&s, X509_NAME_ENTRY_get_data(X509_NAME_get_entry(name, at)));
    std::string v = n > 0 ? std::string((char*)s, n) : "";
    OPENSSL_free(s);
    return ret_u16(v);
}
EXPORT char16_t* GetSignSubject(SigCert* c, int index) { return name_entry(X509_get_subject_name(c->x), index); }
EXPORT char16_t* GetSignIssuer(SigCert* c, int index) { return name_entry(X509_get_issuer_name(c->x), index); }

EXPORT char16_t* GetSignSerialNumber(SigCert* c) {
    BIGNUM* bn = ASN1_INTEGER_to_BN(X509_get0_serialNumber(c->x), nullptr);
    char* h = BN_bn2hex(bn);
    std::string s = h;
    OPENSSL_free(h);
    BN_free(bn);
    return ret_u16(s);
}

// index 0: valid from, 1: valid to
EXPORT char16_t* GetSignValidDate(SigCert* c, int index) {
    return ret_u16(asn1_time(index == 0 ? X509_get0_notBefore(c->x) : X509_get0_notAfter(c->x)));
}

static std::string uri_of(const GENERAL_NAME* g) {
    if (g->type != GEN_URI) return "";
    return std::string((const char*)ASN1_STRING_get0_data(g->d.uniformResourceIdentifier),
                       ASN1_STRING_length(g->d.uniformResourceIdentifier));
}

// key: the access method (OCSP, CA Issuers), value: its location
EXPORT void GetAuthorityInfoAccess(SigCert* c, StringMapCallback callback) {
    auto* aia = (AUTHORITY_INFO_ACCESS*)X509_get_ext_d2i(c->x, NID_info_access, nullptr, nullptr);
    for (int i = 0; i < sk_ACCESS_DESCRIPTION_num(aia); ++i) {
        ACCESS_DESCRIPTION* ad = sk_ACCESS_DESCRIPTION_value(aia, i);
        char method[80];
        OBJ_obj2txt(method, sizeof method, ad->method, 0);
        callback(method, uri_of(ad->location).c_str());
    }
    AUTHORITY_INFO_ACCESS_free(aia);
}

EXPORT char16_t* GetSubjectKeyIdentifier(SigCert* c) {
    const ASN1_OCTET_STRING* id = X509_get0_subject_key_id(c->x);
    return ret_u16(id ? hex(ASN1_STRING_get0_data(id), ASN1_STRING_length(id)) : "");
}

EXPORT char16_t* GetAuthorityKeyIdentifier(SigCert* c) {
    const ASN1_OCTET_STRING* id = X509_get0_authority_key_id(c->x);
    return ret_u16(id ? hex(ASN1_STRING_get0_data(id), ASN1_STRING_length(id)) : "");
}

// CPDFSignatureKeyUsageType bits are the key usage bit string's
EXPORT int GetKeyUsage(SigCert* c) {
    return X509_get_extension_flags(c->x) & EXFLAG_KUSAGE ? (int)X509_get_key_usage(c->x) : 0;
}

EXPORT void GetCertificatePolicies(SigCert* c, PtrCallback callback) {
    auto* policies = (CERTIFICATEPOLICIES*)X509_get_ext_d2i(c->x, NID_certificate_policies, nullptr, nullptr);
    for (int i = 0; i < sk_POLICYINFO_num(policies); ++i) {
        char oid[80];
        OBJ_obj2txt(oid, sizeof oid, sk_POLICYINFO_value(policies, i)->policyid, 1);
        callback(oid);
    }
    CERTIFICATEPOLICIES_free(policies);
}

EXPORT void GetCRLDistributionPoints(SigCert* c, PtrCallback callback) {
    auto* points = (CRL_DIST_POINTS*)X509_get_ext_d2i(c->x, NID_crl_distribution_points, nullptr, nullptr);
    for (int i = 0; i < sk_DIST_POINT_num(points); ++i) {
        DIST_POINT_NAME* dp = sk_DIST_POINT_value(points, i)->distpoint;
        for (int k = 0; dp && dp->type == 0 && k < sk_GENERAL_NAME_num(dp->name.fullname); ++k) {
            std::string uri = uri_of(sk_GENERAL_NAME_value(dp->name.fullname, k));
            if (!uri.empty()) callback(uri.c_str());
        }
    }
    CRL_DIST_POINTS_free(points);
}

EXPORT void GetOCSPUrl(SigCert* c, PtrCallback callback) {
    STACK_OF(OPENSSL_STRING)* urls = X509_get1_ocsp(c->x);
    for (int i = 0; i < sk_OPENSSL_STRING_num(urls); ++i) callback(sk_OPENSSL_STRING_value(urls, i));
    X509_email_free(urls);
}

EXPORT char16_t* GetBasicConstraints(SigCert* c) {
    int at = X509_get_ext_by_NID(c->x, NID_basic_constraints, -1);
    if (at < 0) return ret_u16("");
    BIO* b = BIO_new(BIO_s_mem());
    X509V3_EXT_print(b, X509_get_ext(c->x, at), 0, 0);
    char* p;
    long n = BIO_get_mem_data(b, &p);
    std::string s(p, n);
    BIO_free(b);
    return ret_u16(s);
}

EXPORT char16_t* GetPublicKey(SigCert* c) {
    const ASN1_BIT_STRING* bits = X509_get0_pubkey_bitstr(c->x);
    return ret_u16(hex(ASN1_STRING_get0_data(bits), ASN1_STRING_length(bits)));
}

static std::string der(X509* x) {
    unsigned char* p = nullptr;
    int n = i2d_X509(x, &p);
    std::string s(n > 0 ? (char*)p : "", n > 0 ? n : 0);
    OPENSSL_free(p);
    return s;
}

EXPORT char16_t* GetX509Data(SigCert* c) {
    std::string d = der(c->x);
    std::string out(4 * ((d.size() + 2) / 3) + 1, '\0');
    out.resize(EVP_EncodeBlock((unsigned char*)&out[0], (const unsigned char*)d.data(), (int)d.size()));
    return ret_u16(out);
}

static char16_t* digest(SigCert* c, const EVP_MD* md) {
    unsigned char buf[EVP_MAX_MD_SIZE];
    unsigned int n = 0;
    X509_digest(c->x, md, buf, &n);
    return ret_u16(hex(buf, n));
}
EXPORT char16_t* GetSHA1Digest(SigCert* c) { return digest(c, EVP_sha1()); }
EXPORT char16_t* GetMD5Digest(SigCert* c) { return digest(c, EVP_md5()); }

// The issuers above the certificate, nearest first, found among the certificates that came with it.
EXPORT void GetSignCertChain(SigCert* c, PtrCallback callback) {
    if (c->chain.empty()) {
        X509* at = c->x;
        while (X509_check_issued(at, at) != X509_V_OK && c->chain.size() < c->pool.size()) {
            auto issuer = std::find_if(c->pool.begin(), c->pool.end(),
                                       [&](X509* p) { return X509_cmp(p, at) && X509_check_issued(p, at) == X509_V_OK; });
            if (issuer == c->pool.end()) break;
            c->chain.emplace_back(new SigCert(*issuer, c->pool));
            at = *issuer;
        }
    }
    for (auto& link : c->chain) callback(link.get());
}

EXPORT bool ExportToFilePath(SigCert* c, const char16_t* path, int format) {
    std::string d = der(c->x);
    std::ofstream f(utf8(path), std::ios::binary);
    return f.write(d.data(), d.size()).good();
}

// ---- trusted certificates: a folder of certificate files (DER or PEM) ----
static std::vector<std::pair<std::string, X509*>> folder_certs(const std::string& folder) {
    std::vector<std::pair<std::string, X509*>> out;
    DIR* dir = opendir(folder.c_str());
    if (!dir) return out;
    while (dirent* e = readdir(dir)) {
        std::string path = folder + (folder.back() == '/' || folder.back() == '\\' ? "" : "/") + e->d_name, bytes;
        if (e->d_name[0] == '.' || !read_file(path, bytes)) continue;
        const unsigned char* p = (const unsigned char*)bytes.data();
        X509* x = d2i_X509(nullptr, &p, (long)bytes.size());
        if (!x) {
            BIO* b = BIO_new_mem_buf(bytes.data(), (int)bytes.size());
            x = PEM_read_bio_X509(b, nullptr, nullptr, nullptr);
            BIO_free(b);
        }
        if (x) out.push_back({path, x});
    }
    closedir(dir);
    return out;
}

// The file of the folder that holds one of the certificates, or "".
static char16_t* find_in_folder(const std::vector<X509*>& wanted, const std::string& folder) {
    std::string found;
    for (auto& f : folder_certs(folder)) {
        for (X509* w : wanted)
            if (found.empty() && X509_cmp(f.second, w) == 0) found = f.first;
        X509_free(f.second);
    }
    return ret_u16(found);
}

EXPORT char16_t* CertPathInPath(SigCert* c, const char16_t* folder) { return find_in_folder({c->x}, utf8(folder)); }

// The certificate or one of its issuers
EXPORT char16_t* IsExistsAtPath(SigCert* c, const char16_t* folder) {
    GetSignCertChain(c, [](const void*) {});
    std::vector<X509*> wanted = {c->x};
    for (auto& link : c->chain) wanted.push_back(link->x);
    return find_in_folder(wanted, utf8(folder));
}

// 1 when the certificate chains up to a certificate of the trusted folder
EXPORT int VerifyGetChain(Signature*, SigCert* c, const char16_t* folder) {
    X509_STORE* store = X509_STORE_new();
    for (auto& f : folder_certs(utf8(folder))) {
        X509_STORE_add_cert(store, f.second);
        X509_free(f.second);
    }
    STACK_OF(X509)* untrusted = sk_X509_new_null();
    for (X509* p : c->pool) sk_X509_push(untrusted, p);
    X509_STORE_CTX* ctx = X509_STORE_CTX_new();
    X509_STORE_CTX_init(ctx, store, c->x, untrusted);
    X509_STORE_CTX_set_flags(ctx, X509_V_FLAG_PARTIAL_CHAIN);
    int ok = X509_verify_cert(ctx) == 1;
    X509_STORE_CTX_free(ctx);
    sk_X509_free(untrusted);
    X509_STORE_free(store);
    return ok;
}

// ---- signers of a signature value ----
EXPORT void GetSigner(Signature* s, PtrCallback callback) {
    if (s->signers.empty() && s->p7) {
        STACK_OF(X509)* all = s->p7->d.sign->cert;
        std::vector<X509*> pool;
        for (int i = 0; i < sk_X509_num(all); ++i) pool.push_back(sk_X509_value(all, i));
        STACK_OF(X509)* found = PKCS7_get0_signers(s->p7, nullptr, 0);
        for (int i = 0; i < sk_X509_num(found); ++i)
            s->signers.emplace_back(new Signer{std::unique_ptr<SigCert>(new SigCert(sk_X509_value(found, i), pool)), s->doc,
                                               sk_PKCS7_SIGNER_INFO_value(PKCS7_get_signer_info(s->p7), i)});
        sk_X509_free(found);
        ERR_clear_error();
    }
    for (auto& signer : s->signers) callback(signer.get());
}

EXPORT SigCert* GetSignCert(Signer* signer) { return signer->cert.get(); }

// The RFC 3161 timestamp token of the signer's unsigned attributes, as a signature that the caller releases; null
// without one.
EXPORT Signature* GetTimeStampSignature(Signer* signer) {
    ASN1_TYPE* t = PKCS7_get_attribute(signer->info, NID_id_smime_aa_timeStampToken);
    const unsigned char* p = t && t->type == V_ASN1_SEQUENCE ? t->value.sequence->data : nullptr;
    PKCS7* token = p ? d2i_PKCS7(nullptr, &p, t->value.sequence->length) : nullptr;
    ERR_clear_error();
    if (!token || !PKCS7_type_is_signed(token)) return PKCS7_free(token), nullptr;
    Signature* s = new Signature{signer->doc, QPDFObjectHandle::newDictionary(), QPDFObjectHandle::newDictionary()};
    s->p7 = token;
    s->stamped.assign((const char*)ASN1_STRING_get0_data(signer->info->enc_digest), ASN1_STRING_length(signer->info->enc_digest));
    return s;
}

// 1 when the timestamp token is signed by a certificate that chains up to the trusted folder and its message imprint
// is the hash of the signature value it stamps.
EXPORT int VerifyTimestamp(Signature* s, Signer*, const char16_t* folder) {
    X509_STORE* store = X509_STORE_new();
    for (auto& f : folder_certs(utf8(folder))) {
        X509_STORE_add_cert(store, f.second);
        X509_free(f.second);
    }
    X509_STORE_set_flags(store, X509_V_FLAG_PARTIAL_CHAIN);
    TS_VERIFY_CTX* ctx = TS_VERIFY_CTX_new();
    TS_VERIFY_CTX_set_store(ctx, store);
    TS_VERIFY_CTX_set_flags(ctx, TS_VFY_SIGNATURE | TS_VFY_VERSION | TS_VFY_DATA);
    TS_VERIFY_CTX_set_data(ctx, BIO_new_mem_buf(s->stamped.data(), (int)s->stamped.size()));
    int ok = !s->stamped.empty() && TS_RESP_verify_token(ctx, s->p7) == 1;
    TS_VERIFY_CTX_free(ctx);
    ERR_clear_error();
    return ok;
}

EXPORT bool IsSameAnnotDict(Signature* s, Annot* a) {
    return a && (a->obj.getObjGen() == s->widget.getObjGen() || a->obj.getObjGen() == s->field.getObjGen());
}

EXPORT char16_t* GetPKCS7Time(Signature* s) {
    TS_TST_INFO* tst = s->p7 ? PKCS7_to_TS_TST_INFO(s->p7) : nullptr;  // a timestamp token's time
    ERR_clear_error();
    if (tst) {
        std::string t = asn1_time(TS_TST_INFO_get_time(tst));
        TS_TST_INFO_free(tst);
        return ret_u16(t);
    }
    STACK_OF(PKCS7_SIGNER_INFO)* infos = s->p7 ? PKCS7_get_signer_info(s->p7) : nullptr;
    if (sk_PKCS7_SIGNER_INFO_num(infos) < 1) return ret_u16("");
    ASN1_TYPE* t = PKCS7_get_signed_attribute(sk_PKCS7_SIGNER_INFO_value(infos, 0), NID_pkcs9_signingTime);
    return ret_u16(t && t->type == V_ASN1_UTCTIME ? asn1_time(t->value.utctime) : "");
}

// ---- the signed revision against the file as it is now ----
static std::vector<long long> byte_range(Signature* s) {
    std::vector<long long> r;
    QPDFObjectHandle v = sig_value(s);
    if (v.isDictionary() && v.getKey("/ByteRange").isArray())
        for (auto& n : v.getKey("/ByteRange").getArrayAsVector()) r.push_back(n.isInteger() ? n.getIntValue() : -1);
    return r;
}

static int widget_type(QPDFObjectHandle a) {
    QPDFFormFieldObjectHelper f(a);
    std::string ft = f.getFieldType();
    if (ft == "/Btn") return f.isPushbutton() ? 0 : f.isRadioButton() ? 2 : 1;
    if (ft == "/Ch") return f.getFlags() & (1 << 17) ? 4 : 5;
    return ft == "/Tx" ? 3 : ft == "/Sig" ? 6 : -1;
}

static std::string page_text_of(QPDFObjectHandle page) {
    QPDFObjectHandle dict = page.shallowCopy();
    dict.removeKey("/Annots");
    std::string out = dict.unparse();
    for (auto& c : QPDFPageObjectHelper(page).getPageContents()) {
        auto data = c.getRawStreamData();
        out.append((const char*)data->getBuffer(), data->getSize());
    }
    return out;
}

static void add_diff(Signature* s, int type, int page, QPDFObjectHandle annot, const std::string& info) {
    s->diffTexts.push_back(utf16(info));
    bool a = annot.isDictionary();
    s->diffs.push_back({type, page, a ? annot_type(annot) : 0, a && annot_type(annot) == 20 ? widget_type(annot) : -1, nullptr});
}

// Compares the signed revision (the bytes up to the end of the byte range) with the whole file.
static void find_changes(Signature* s, const std::string& file, long long signedEnd) {
    QPDF before, after;
    before.setSuppressWarnings(true);
    after.setSuppressWarnings(true);
    before.processMemoryFile("signed revision", file.data(), (size_t)signedEnd, s->doc->openPw.c_str());
    after.processMemoryFile("document", file.data(), file.size(), s->doc->openPw.c_str());
    auto oldPages = before.getAllPages(), newPages = after.getAllPages();
    std::map<QPDFObjGen, int> oldByGen;
    for (size_t i = 0; i < oldPages.size(); ++i) oldByGen[oldPages[i].getObjGen()] = (int)i;
    for (size_t i = 0; i < newPages.size(); ++i) {
        auto old = oldByGen.find(newPages[i].getObjGen());
        if (old == oldByGen.end()) { add_diff(s, ModifyAddPage, (int)i, {}, ""); continue; }
        QPDFObjectHandle was = oldPages[old->second];
        oldByGen.erase(old);
        if (page_text_of(was) != page_text_of(newPages[i])) add_diff(s, ModifyPage, (int)i, {}, "");
        std::map<QPDFObjGen, QPDFObjectHandle> oldAnnots;
        for (auto& a : QPDFPageObjectHelper(was).getAnnotations()) oldAnnots[a.getObjectHandle().getObjGen()] = a.getObjectHandle();
        for (auto& ah : QPDFPageObjectHelper(newPages[i]).getAnnotations()) {
            QPDFObjectHandle a = ah.getObjectHandle();
            auto o = oldAnnots.find(a.getObjGen());
            std::string name = pdf_text(a.getKey("/Subtype"));
            if (o == oldAnnots.end()) add_diff(s, ModifyAddAnnotation, (int)i, a, name);
            else {
                bool widget = name == "Widget";
                if (o->second.unparseResolved() != a.unparseResolved() ||
                    (widget && QPDFFormFieldObjectHelper(o->second).getValue().unparseResolved() !=
                                   QPDFFormFieldObjectHelper(a).getValue().unparseResolved()))
                    add_diff(s, widget ? ModifyFillForm : ModifyAnnotation, (int)i, a, name);
                oldAnnots.erase(o);
            }
        }
        for (auto& o : oldAnnots) add_diff(s, ModifyDeleteAnnotation, (int)i, o.second, pdf_text(o.second.getKey("/Subtype")));
    }
    for (auto& p : oldByGen) add_diff(s, ModifyDeletePage, p.second, {}, "");
}

// 1 when the signature value is a valid PKCS#7 signature of the file's byte range; the changes made after signing
// are found on the way (a range that no longer matches the file is a change of unknown kind).
EXPORT int VerifySigner(Signature* s, Signer*, const char16_t* filePath) {
    s->diffs.clear();
    s->diffTexts.clear();
    std::string file;
    std::vector<long long> r = byte_range(s);
    bool ok = s->p7 && read_file(utf8(filePath), file) && r.size() == 4 && r[0] == 0 && r[1] >= 0 && r[2] >= r[1] &&
              r[3] >= 0 && r[2] + r[3] <= (long long)file.size();
    if (ok) {
        std::string data = file.substr(0, r[1]) + file.substr(r[2], r[3]);
        BIO* in = BIO_new_mem_buf(data.data(), (int)data.size());
        ok = PKCS7_verify(s->p7, nullptr, nullptr, in, nullptr, PKCS7_NOVERIFY | PKCS7_BINARY) == 1;
        BIO_free(in);
        ERR_clear_error();
    }
    try {
        if (ok) find_changes(s, file, r[2] + r[3]);
    } catch (std::exception&) {
        ok = false;
    }
    if (!ok) add_diff(s, ModifyDocument, -1, {}, "");
    for (size_t i = 0; i < s->diffs.size(); ++i) s->diffs[i].info = s->diffTexts[i].c_str();
    return ok ? 1 : 0;
}

// 1 when the changes made after signing are ones the signature's permissions (DocMDP /P) allow:
// none for 1, form filling for 2, form filling and annotations for 3; any without permissions.
EXPORT int VerifyDocument(Doc*, Signature* s, const char16_t* filePath) {
    int p = 0;
    QPDFObjectHandle refs = sig_value(s).isDictionary() ? sig_value(s).getKey("/Reference") : QPDFObjectHandle();
    for (int i = 0; refs.isArray() && i < refs.getArrayNItems(); ++i) {
        QPDFObjectHandle P = refs.getArrayItem(i).getKey("/TransformParams").getKey("/P");
        if (P.isInteger()) p = P.getIntValueAsInt();
    }
    for (auto& d : s->diffs) {
        bool allowed = p == 0 || (p >= 2 && d.type == ModifyFillForm) ||
                       (p == 3 && d.type >= ModifyAddAnnotation && d.type <= ModifyAnnotation);
        if (!allowed) return 0;
    }
    return 1;
}

EXPORT void GetSignatureDiffInfo(Signature* s, void (*callback)(DiffInfo_Cpp)) {
    for (auto& d : s->diffs) callback(d);
}
