// Stand-in for the native PDF engine GalleFen.dll: licence, document lifecycle, security and save, page handles.
#include "common.h"
#include <qpdf/QPDFExc.hh>
#include <cstdio>

// ---- licence: a licence server's stand-in, it always refuses ----
static const short E_LICENSE_INVALID = -100;
static const short E_LICENSE_PERMISSION_DENY = -105;

EXPORT short SDKInitialize(const char16_t*, BOOL32, void*, void*) { return E_LICENSE_INVALID; }
EXPORT short SDKCheckPermission(int) { return E_LICENSE_PERMISSION_DENY; }

// ---- document ----
enum { ErrSuccess = 0, ErrUnknown = 1, ErrFile = 2, ErrFormat = 3, ErrPassword = 4 };

EXPORT Doc* InitDocument() { return new Doc(); }
EXPORT void ClearDocument(Doc* d) { delete d; }

EXPORT bool CreateDocument(Doc* d) {
    d->pdf = std::make_shared<QPDF>();
    d->pdf->emptyPDF();
    d->locked = d->encrypted = false;
    return true;
}

EXPORT int LoadDocument(Doc* d, const char16_t* path, const char16_t* password) {
    std::string p = utf8(path), pw = utf8(password);
    FILE* f = fopen(p.c_str(), "rb");
    if (!f) return ErrFile;
    fclose(f);
    auto pdf = std::make_shared<QPDF>();
    pdf->setSuppressWarnings(true);
    d->path = p;
    try {
        pdf->processFile(p.c_str(), pw.c_str());
        pdf->getAllPages();
    } catch (QPDFExc& e) {
        if (e.getErrorCode() == qpdf_e_password) {
            d->pdf.reset();
            d->locked = d->encrypted = true;
            return ErrPassword;
        }
        return ErrFormat;
    } catch (std::exception&) {
        return ErrFormat;
    }
    d->pdf = pdf;
    d->locked = false;
    d->encrypted = pdf->isEncrypted();
    d->openPw = pw;
    d->repaired = pdf->anyWarnings();
    return ErrSuccess;
}

EXPORT bool IsEncrypted(Doc* d) { return d->encrypted; }
EXPORT bool IsLocked(Doc* d) { return d->locked; }
EXPORT bool HasRepaired(Doc* d) { return d->repaired; }
EXPORT bool CanSaveIncrementally(Doc* d) { return d->pdf && !d->path.empty(); }
EXPORT int GetPageCount(Doc* d) { return (int)doc_pages(d).size(); }

static bool allowed(QPDF& q, int i) {
    switch (i) {
        case 0: return q.allowPrintLowRes();
        case 1: return q.allowPrintHighRes();
        case 2: return q.allowExtractAll();
        case 3: return q.allowModifyOther();
        case 4: return q.allowModifyAssembly();
        case 5: return q.allowModifyAnnotation();
        default: return q.allowModifyForm();
    }
}

// Permission_Cpp: seven 4-byte BOOLs in the order of the C# struct
EXPORT void GetPermissionsInfo(Doc* d, BOOL32* info) {
    for (int i = 0; i < 7; ++i) info[i] = d->pdf ? allowed(*d->pdf, i) : 0;
}

static bool owner_unlocked(Doc* d) {
    if (!d->pdf || !d->pdf->isEncrypted()) return true;
    return d->pdf->ownerPasswordMatched();
}

// CPDFPermissions: 0 none, 1 user, 2 owner
EXPORT int GetPermissions(Doc* d) {
    if (!d->pdf || !d->pdf->isEncrypted()) return 0;
    return owner_unlocked(d) ? 2 : 1;
}

EXPORT bool CheckOwnerPassword(Doc* d, const char* ownerPw) {
    if (!d->pdf || d->path.empty()) return false;
    if (!d->pdf->isEncrypted()) return true;
    QPDF probe;
    probe.setSuppressWarnings(true);
    try {
        probe.processFile(d->path.c_str(), str8(ownerPw).c_str());
        return probe.ownerPasswordMatched();
    } catch (std::exception&) {
        return false;
    }
}

// Permission_Cpp comes by value, as the C# declaration passes it
struct Permission_Cpp { BOOL32 allows[7]; };
EXPORT void SetPassword(Doc* d, const char* userPw, const char* ownerPw, Permission_Cpp permission) {
    d->setPassword = true;
    d->userPw = str8(userPw);
    d->ownerPw = str8(ownerPw);
    for (int i = 0; i < 7; ++i) d->permissions[i] = permission.allows[i];
}

EXPORT void SetEncryptAlgorithm(Doc* d, int level) { d->encryptLevel = level; }

// CPDFDocumentEncryptionLevel: 0 RC4, 1 AES128, 2 AES256, 3 none
EXPORT int GetEncryptAlgorithm(Doc* d) {
    if (!d->pdf || !d->pdf->isEncrypted()) return 3;
    int R = 0, P = 0, V = 0;
    QPDF::encryption_method_e stream, string, file;
    d->pdf->isEncrypted(R, P, V, stream, string, file);
    if (V >= 5) return 2;
    return stream == QPDF::e_aes ? 1 : 0;
}

enum { SaveIncremental = 1, SaveNoIncremental = 2, SaveRemoveSecurity = 3 };

EXPORT bool SaveDocument(Doc* d, const char16_t* path, int type, int64_t) {
    if (!d->pdf) return false;
    std::string p = utf8(path), tmp = p + ".saving";
    if (type == SaveIncremental && save_incremental(d, p)) return true;
    try {
        {
            QPDFWriter w(*d->pdf, tmp.c_str());
            w.setStaticID(false);
            if (type == SaveRemoveSecurity) {
                w.setPreserveEncryption(false);
            } else if (d->setPassword) {
                const int* a = d->permissions;
                std::string user = d->userPw, owner = d->ownerPw.empty() ? d->userPw : d->ownerPw;
                if (d->encryptLevel == 2)
                    w.setR6EncryptionParameters(user.c_str(), owner.c_str(), true, a[2], a[4], a[5], a[6], a[3],
                                                a[1] ? qpdf_r3p_full : a[0] ? qpdf_r3p_low : qpdf_r3p_none, true);
                else if (d->encryptLevel == 1)
                    w.setR4EncryptionParametersInsecure(user.c_str(), owner.c_str(), true, a[2], a[4], a[5], a[6], a[3],
                                                        a[1] ? qpdf_r3p_full : a[0] ? qpdf_r3p_low : qpdf_r3p_none, true, true);
                else if (d->encryptLevel == 0)
                    w.setR3EncryptionParametersInsecure(user.c_str(), owner.c_str(), true, a[2], a[4], a[5], a[6], a[3],
                                                        a[1] ? qpdf_r3p_full : a[0] ? qpdf_r3p_low : qpdf_r3p_none);
                else
                    w.setPreserveEncryption(false);
            }
            w.write();
        }
        return rename(tmp.c_str(), p.c_str()) == 0;
    } catch (std::exception&) {
        remove(tmp.c_str());
        return false;
    }
}

// ---- pages of the document ----
EXPORT void GetPageSize(Doc* d, int index, double* width, double* height) {
    QPDFObjectHandle page = doc_page(d, index);
    if (page.isNull()) { *width = *height = 0; return; }
    Box b = page_box(page, "/CropBox");
    bool turned = page_rotation(page) % 2 == 1;
    *width = turned ? b.ury - b.lly : b.urx - b.llx;
    *height = turned ? b.urx - b.llx : b.ury - b.lly;
}

// Blank pages; an image given by path is placed by the page-organising part (InsertPageImage).
bool insert_page_image(Doc* d, QPDFObjectHandle page, const std::string& imagePath, const unsigned char* data, int mode);

static QPDFObjectHandle new_page(Doc* d, int index, double width, double height) {
    QPDF& q = *d->pdf;
    QPDFObjectHandle page = q.makeIndirectObject(QPDFObjectHandle::parse(
        "<< /Type /Page /Resources << >> /MediaBox [0 0 " + QUtil::double_to_string(width, 2) + " " +
        QUtil::double_to_string(height, 2) + "] >>"));
    page.replaceKey("/Contents", QPDFObjectHandle::newStream(&q, ""));
    auto pages = q.getAllPages();
    if (index < 0 || index >= (int)pages.size()) q.addPage(page, false);
    else q.addPageAt(page, true, pages[index]);
    return q.getAllPages()[index < 0 || index >= (int)pages.size() ? pages.size() : index];
}

EXPORT bool InsertPage(Doc* d, int index, double width, double height, const char16_t* imagePath, int mode) {
    if (!d->pdf || width <= 0 || height <= 0) return false;
    QPDFObjectHandle page = new_page(d, index, width, height);
    std::string path = utf8(imagePath);
    return path.empty() || insert_page_image(d, page, path, nullptr, mode);
}

EXPORT bool InsertPageWithBitmap(Doc* d, int index, double width, double height, const unsigned char* data, int mode) {
    if (!d->pdf || width <= 0 || height <= 0) return false;
    QPDFObjectHandle page = new_page(d, index, width, height);
    return !data || insert_page_image(d, page, "", data, mode);
}

// ---- page handles ----
EXPORT Page* InitPage(Doc* d, int index) {
    QPDFObjectHandle page = doc_page(d, index);
    if (page.isNull()) return nullptr;
    return new Page{d, page};
}
EXPORT Page* InitPageWithoutParse(Doc* d, int index) { return InitPage(d, index); }
EXPORT void ParsePage(Page*) {}
EXPORT void ClearPage(Page* p) { delete p; }
EXPORT int GetPageRotation(Page* p) { return p ? page_rotation(p->obj) : 0; }

EXPORT void GetBounds(Page* p, CRect* r) { *r = to_page_space(p->obj, page_box(p->obj, "/MediaBox")); }
EXPORT void GetCropBounds(Page* p, CRect* r) { *r = to_page_space(p->obj, page_box(p->obj, "/CropBox")); }
EXPORT void GetSize(Page* p, CSize* s) {
    double w, h;
    GetPageSize(p->doc, page_index(p->doc, p->obj), &w, &h);
    *s = {float(w), float(h)};
}

static const char* box_key(int box) {
    static const char* keys[] = {"/MediaBox", "/CropBox", "/BleedBox", "/TrimBox", "/ArtBox"};
    return box >= 0 && box < 5 ? keys[box] : "/MediaBox";
}
EXPORT void GetBoundsForBox(Page* p, int box, CRect* r) { *r = to_page_space(p->obj, page_box(p->obj, box_key(box))); }
EXPORT void SetBoundsForBox(Page* p, int box, CRect r) { page_set_box(p->obj, box_key(box), from_page_space(p->obj, r)); }
