// Stand-in for the native PDF engine GalleFen.dll: signature fields, signing (a PKCS#7 detached signature over the
// byte range of an incremental update) and incremental saving.
#include "signature.h"
#include "annot.h"
#include "image.h"
#include <qpdf/QPDFAcroFormDocumentHelper.hh>
#include <openssl/err.h>
#include <cstdio>
#include <ctime>
#include <fstream>
#include <map>
#include <sstream>

Signature::~Signature() { PKCS7_free(p7); }

QPDFObjectHandle sig_value(Signature* s) {
    QPDFObjectHandle v = QPDFFormFieldObjectHelper(s->field).getValue();
    return v.isDictionary() ? v : QPDFObjectHandle();
}

static Signature* make_signature(Doc* d, QPDFObjectHandle field, QPDFObjectHandle widget) {
    Signature* s = new Signature{d, field, widget};
    QPDFObjectHandle v = sig_value(s);
    if (v.isDictionary() && v.getKey("/Contents").isString()) {
        std::string c = v.getKey("/Contents").getStringValue();
        const unsigned char* p = (const unsigned char*)c.data();
        s->p7 = d2i_PKCS7(nullptr, &p, (long)c.size());
        if (s->p7 && !PKCS7_type_is_signed(s->p7)) PKCS7_free(s->p7), s->p7 = nullptr;
        ERR_clear_error();
    }
    return s;
}

// The document's signature fields that hold a signature value.
static std::vector<QPDFFormFieldObjectHelper> signed_fields(Doc* d) {
    std::vector<QPDFFormFieldObjectHelper> out;
    if (!d->pdf) return out;
    QPDFAcroFormDocumentHelper af(*d->pdf);
    for (auto& f : af.getFormFields())
        if (f.getFieldType() == "/Sig" && f.getValue().isDictionary()) out.push_back(f);
    return out;
}

EXPORT int GetSignatureCount(Doc* d) { return (int)signed_fields(d).size(); }

EXPORT Signature* InitSignature(Doc* d, int index) {
    auto fields = signed_fields(d);
    if (index < 0 || index >= (int)fields.size()) return nullptr;
    auto widgets = QPDFAcroFormDocumentHelper(*d->pdf).getAnnotationsForField(fields[index]);
    QPDFObjectHandle field = fields[index].getObjectHandle();
    return make_signature(d, field, widgets.empty() ? field : widgets[0].getObjectHandle());
}

// The signature of a signature widget (signed or not)
EXPORT Signature* InitSignature2(Annot* a) {
    if (!a || !a->obj.isDictionary()) return nullptr;
    QPDFObjectHandle field = a->obj;
    while (!field.hasKey("/T") && field.getKey("/Parent").isDictionary()) field = field.getKey("/Parent");
    return make_signature(a->doc, field, a->obj);
}

EXPORT void ReleaseSignature(Signature* s) { delete s; }

static QPDFObjectHandle widget_page(Signature* s) {
    for (auto& page : doc_pages(s->doc))
        for (auto& a : QPDFPageObjectHelper(page).getAnnotations())
            if (a.getObjectHandle().getObjGen() == s->widget.getObjGen()) return page;
    return QPDFObjectHandle::newNull();
}

EXPORT int GetSignaturePageIndex(Doc* d, Signature* s) {
    QPDFObjectHandle page = widget_page(s);
    return page.isNull() ? -1 : page_index(d, page);
}

EXPORT bool GetSignatureRect(Doc* d, Signature* s, CRect* rect) {
    QPDFObjectHandle page = widget_page(s);
    if (page.isNull() || !s->widget.getKey("/Rect").isRectangle()) return false;
    auto r = s->widget.getKey("/Rect").getArrayAsRectangle();
    *rect = to_page_space(page, {std::min(r.llx, r.urx), std::min(r.lly, r.ury), std::max(r.llx, r.urx), std::max(r.lly, r.ury)});
    return true;
}

static char16_t* value_text(Signature* s, const char* key) {
    QPDFObjectHandle v = sig_value(s);
    return ret_u16(v.isDictionary() ? pdf_text(v.getKey(key)) : "");
}
EXPORT char16_t* GetSignatureFieldName(Signature* s) { return ret_u16(QPDFFormFieldObjectHelper(s->field).getFullyQualifiedName()); }
EXPORT char16_t* GetSignatureName(Signature* s) { return value_text(s, "/Name"); }
EXPORT char16_t* GetSignatureTime(Signature* s) { return value_text(s, "/M"); }
EXPORT char16_t* GetSignatureFilter(Signature* s) { return value_text(s, "/Filter"); }
EXPORT char16_t* GetSignatureSubFilter(Signature* s) { return value_text(s, "/SubFilter"); }
EXPORT char16_t* GetSignatureReason(Signature* s) { return value_text(s, "/Reason"); }
EXPORT char16_t* GetSignatureLocation(Signature* s) { return value_text(s, "/Location"); }

// CPDFSignaturePermissions are the DocMDP /P values (0: none)
EXPORT int GetSignaturePermissions(Signature* s) {
    QPDFObjectHandle v = sig_value(s), refs = v.isDictionary() ? v.getKey("/Reference") : QPDFObjectHandle();
    for (int i = 0; refs.isArray() && i < refs.getArrayNItems(); ++i) {
        QPDFObjectHandle p = refs.getArrayItem(i).getKey("/TransformParams").getKey("/P");
        if (p.isInteger()) return p.getIntValueAsInt();
    }
    return 0;
}

// Reason, location and permissions are written by AddSignature.
EXPORT bool SetSignaturePermissions(Doc*, Signature* s, int permission) {
    s->permission = permission;
    return true;
}
EXPORT bool SetSignatureReason(Signature* s, const char16_t* reason) {
    s->reason = utf8(reason);
    return true;
}
EXPORT bool SetSignatureLocation(Signature* s, const char16_t* location) {
    s->location = utf8(location);
    return true;
}

// ---- incremental update: the objects that differ from the file's, a cross-reference section and a trailer ----
static std::string object_text(QPDFObjectHandle o) {
    if (!o.isStream()) return o.unparseResolved();
    auto data = o.getRawStreamData();
    QPDFObjectHandle dict = o.getDict().shallowCopy();
    dict.replaceKey("/Length", QPDFObjectHandle::newInteger((long long)data->getSize()));
    return dict.unparse() + "\nstream\n" + std::string((const char*)data->getBuffer(), data->getSize()) + "\nendstream";
}

bool incremental_update(Doc* d, std::string& bytes) {
    size_t start = bytes.rfind("startxref");
    if (!d->pdf || d->encrypted || d->repaired || start == std::string::npos) return false;
    QPDF before;
    before.setSuppressWarnings(true);
    before.processMemoryFile("loaded file", bytes.data(), bytes.size(), d->openPw.c_str());
    std::ostringstream s;
    s << "\n";
    std::map<int, std::pair<size_t, int>> xref;
    int size = before.getTrailer().getKey("/Size").isInteger() ? before.getTrailer().getKey("/Size").getIntValueAsInt() : 1;
    for (auto& o : d->pdf->getAllObjects()) {
        QPDFObjGen og = o.getObjGen();
        std::string now = object_text(o);
        if (now == object_text(before.getObjectByObjGen(og))) continue;
        xref[og.getObj()] = {bytes.size() + (size_t)s.tellp(), og.getGen()};
        size = std::max(size, og.getObj() + 1);
        s << og.getObj() << " " << og.getGen() << " obj\n" << now << "\nendobj\n";
    }
    if (xref.empty()) return true;
    size_t at = bytes.size() + (size_t)s.tellp();
    s << "xref\n";
    for (auto& e : xref) {
        char line[40];
        snprintf(line, sizeof line, "%d 1\n%010zu %05d n \n", e.first, e.second.first, e.second.second);
        s << line;
    }
    QPDFObjectHandle trailer = QPDFObjectHandle::newDictionary(), old = d->pdf->getTrailer();
    trailer.replaceKey("/Size", QPDFObjectHandle::newInteger(size));
    trailer.replaceKey("/Root", d->pdf->getRoot());
    for (const char* key : {"/Info", "/ID"})
        if (old.hasKey(key)) trailer.replaceKey(key, old.getKey(key));
    trailer.replaceKey("/Prev", QPDFObjectHandle::newInteger(atoll(bytes.c_str() + start + 9)));
    s << "trailer\n" << trailer.unparse() << "\nstartxref\n" << at << "\n%%EOF\n";
    bytes += s.str();
    return true;
}

static bool write_file(const std::string& path, const std::string& bytes) {
    std::string tmp = path + ".saving";
    {
        std::ofstream f(tmp, std::ios::binary);
        if (!f.write(bytes.data(), bytes.size())) return false;
    }
    return rename(tmp.c_str(), path.c_str()) == 0;
}

// SaveDocument's incremental save: the loaded file with an update appended.
bool save_incremental(Doc* d, const std::string& path) {
    std::string bytes;
    if (d->setPassword || !read_file(d->path, bytes)) return false;
    try {
        return incremental_update(d, bytes) && write_file(path, bytes);
    } catch (std::exception&) {
        return false;
    }
}

// ---- signing ----
// The signature value goes into the field; the loaded file gets an update holding it, and the PKCS#7 detached
// signature of that file's bytes (all but /Contents, as /ByteRange tells) fills /Contents.
EXPORT bool AddSignature(Doc* d, Signature* s, const char16_t* password, const char16_t* certPath,
                         const char16_t* loadedPath, const char16_t* savePath) {
    EVP_PKEY* key = nullptr;
    X509* cert = nullptr;
    std::vector<X509*> ca;
    std::string bytes;
    bool ok = load_p12(utf8(certPath), utf8(password), &key, &cert, ca) && d->pdf && read_file(utf8(loadedPath), bytes);
    const size_t room = 8192;
    QPDF& q = *d->pdf;
    QPDFObjectHandle v;
    if (ok) {
        char date[40], cn[256] = "";
        time_t now = time(nullptr);
        strftime(date, sizeof date, "D:%Y%m%d%H%M%S+00'00'", gmtime(&now));
        X509_NAME_get_text_by_NID(X509_get_subject_name(cert), NID_commonName, cn, sizeof cn);
        v = q.makeIndirectObject(QPDFObjectHandle::parse(
            "<< /Type /Sig /Filter /Adobe.PPKLite /SubFilter /adbe.pkcs7.detached"
            " /ByteRange [0 9999999999 9999999999 9999999999] >>"));
        v.replaceKey("/Contents", QPDFObjectHandle::newString(std::string(room, '\0')));
        v.replaceKey("/M", QPDFObjectHandle::newString(date));
        v.replaceKey("/Name", pdf_string(cn));
        if (!s->reason.empty()) v.replaceKey("/Reason", pdf_string(s->reason));
        if (!s->location.empty()) v.replaceKey("/Location", pdf_string(s->location));
        if (s->permission > 0) {
            v.replaceKey("/Reference", QPDFObjectHandle::parse(
                "[<< /Type /SigRef /TransformMethod /DocMDP /TransformParams << /Type /TransformParams /P " +
                std::to_string(s->permission) + " /V /1.2 >> >>]"));
            q.getRoot().replaceKey("/Perms", QPDFObjectHandle::newDictionary());
            q.getRoot().getKey("/Perms").replaceKey("/DocMDP", v);
        }
        s->field.replaceKey("/FT", QPDFObjectHandle::newName("/Sig"));
        s->field.replaceKey("/V", v);
        QPDFObjectHandle acro = q.getRoot().getKey("/AcroForm");
        if (acro.isDictionary()) acro.replaceKey("/SigFlags", QPDFObjectHandle::newInteger(3));
        try {
            ok = incremental_update(d, bytes);
        } catch (std::exception&) {
            ok = false;
        }
    }
    // the update holds the value once: its /ByteRange and /Contents are filled in place
    char objHead[40];
    if (ok) snprintf(objHead, sizeof objHead, "\n%d %d obj\n", v.getObjectID(), v.getGeneration());
    size_t obj = ok ? bytes.rfind(objHead) : std::string::npos;
    size_t range = obj == std::string::npos ? obj : bytes.find("9999999999", obj);
    size_t contents = obj == std::string::npos ? obj : bytes.find(std::string(2 * room, '0'), obj);
    ok = range != std::string::npos && contents != std::string::npos;
    if (ok) {
        size_t open = bytes.rfind('[', range), close = bytes.find(']', range);
        size_t a = contents - 1, b = contents + 2 * room + 1;
        std::string text = "0 " + std::to_string(a) + " " + std::to_string(b) + " " + std::to_string(bytes.size() - b);
        text.resize(close - open - 1, ' ');
        bytes.replace(open + 1, text.size(), text);
        std::string data = bytes.substr(0, a) + bytes.substr(b);
        BIO* in = BIO_new_mem_buf(data.data(), (int)data.size());
        STACK_OF(X509)* chain = sk_X509_new_null();
        for (X509* c : ca) sk_X509_push(chain, c);
        PKCS7* p7 = PKCS7_sign(cert, key, chain, in, PKCS7_DETACHED | PKCS7_BINARY);
        unsigned char* der = nullptr;
        int n = p7 ? i2d_PKCS7(p7, &der) : 0;
        ok = n > 0 && (size_t)n <= room;
        if (ok) {
            static const char* digits = "0123456789ABCDEF";
            for (int i = 0; i < n; ++i) {
                bytes[contents + 2 * i] = digits[der[i] >> 4];
                bytes[contents + 2 * i + 1] = digits[der[i] & 15];
            }
            v.replaceKey("/ByteRange", QPDFObjectHandle::parse("[" + text + "]"));
            v.replaceKey("/Contents", QPDFObjectHandle::newString(std::string((char*)der, n) + std::string(room - n, '\0')));
            ok = write_file(utf8(savePath), bytes);
        }
        OPENSSL_free(der);
        PKCS7_free(p7);
        sk_X509_free(chain);
        BIO_free(in);
    }
    ERR_clear_error();
    EVP_PKEY_free(key);
    X509_free(cert);
    for (X509* c : ca) X509_free(c);
    return ok;
}

EXPORT bool RemoveSignature(Doc* d, Signature* s, BOOL32 isRemoveAP) {
    QPDFObjectHandle v = sig_value(s);
    if (!v.isDictionary()) return false;
    s->field.removeKey("/V");
    if (isRemoveAP) s->widget.removeKey("/AP");
    QPDFObjectHandle perms = d->pdf->getRoot().getKey("/Perms");
    if (perms.isDictionary() && perms.getKey("/DocMDP").getObjGen() == v.getObjGen()) perms.removeKey("/DocMDP");
    return true;
}

// ---- appearance of a signature field: typed text, an image, handwritten strokes ----
static Box widget_box(Annot* a) {
    auto r = a->obj.getKey("/Rect").isRectangle() ? a->obj.getKey("/Rect").getArrayAsRectangle() : QPDFObjectHandle::Rectangle();
    return {std::min(r.llx, r.urx), std::min(r.lly, r.ury), std::max(r.llx, r.urx), std::max(r.lly, r.ury)};
}

// The text on one line, as large as the field allows, centred.
EXPORT bool UpdateApWithText(Annot* a, const char* text, const char* fontName, float r, float g, float b, int rotation) {
    Box box = widget_box(a);
    std::string t = str8(text);
    double w = box.urx - box.llx, h = box.ury - box.lly, width1 = std::max(text_width(t, 1), 0.5);
    DA da;
    da.font = str8(fontName);
    da.size = (float)std::min(h * 0.7, w * 0.9 / width1);
    da.rgb[0] = r, da.rgb[1] = g, da.rgb[2] = b;
    QPDFObjectHandle res = QPDFObjectHandle::newDictionary(), fonts = QPDFObjectHandle::newDictionary();
    fonts.replaceKey("/GFSig", std_font(*a->obj.getOwningQPDF(), da.font));
    res.replaceKey("/Font", fonts);
    ap_set(a->obj, ap_text("/GFSig", da, box.llx + (w - width1 * da.size) / 2, box.lly + (h - da.size * 0.7) / 2, t), res);
    return true;
}

// BGRA pixels (4 bytes each) as an image (image_from_bgra), placed in the field as scaleType says
// (C_Scale_Type: fitXY stretches, center and matrix keep the size, centerCrop fills, the others fit; start/end align).
EXPORT bool UpdateAPWithImageData(Annot* a, const unsigned char* bgra, int width, int height, int scaleType, int rotation) {
    if (!bgra || width <= 0 || height <= 0) return false;
    QPDFObjectHandle image = image_from_bgra(*a->obj.getOwningQPDF(), bgra, width, height);
    Box box = widget_box(a);
    double W = box.urx - box.llx, H = box.ury - box.lly, sx = W / width, sy = H / height;
    if (scaleType == 4 || scaleType == 7) sx = sy = 1;
    else if (scaleType != 0) sx = sy = scaleType == 5 ? std::max(sx, sy) : std::min(sx, sy);
    double x = (W - width * sx) / 2, y = (H - height * sy) / 2;
    if (scaleType == 2) x = 0, y = H - height * sy;
    if (scaleType == 3) x = W - width * sx, y = 0;
    std::ostringstream c;
    c << "q " << box.llx << " " << box.lly << " " << W << " " << H << " re W n " << width * sx << " 0 0 " << height * sy
      << " " << box.llx + x << " " << box.lly + y << " cm /GFImage Do Q\n";
    QPDFObjectHandle res = QPDFObjectHandle::parse("<< /XObject << >> >>");
    res.getKey("/XObject").replaceKey("/GFImage", image);
    ap_set(a->obj, c.str(), res);
    return true;
}

// Strokes: lines[i] points each, points in page space (x, y pairs).
EXPORT bool UpdateApWithInk(Page* p, Annot* a, const int* lines, int linesLen, const float* points, float width, float r,
                            float g, float b) {
    std::ostringstream c;
    c << width << " w 1 J 1 j " << r << " " << g << " " << b << " RG\n";
    for (int i = 0, at = 0; i < linesLen; at += lines[i++])
        for (int k = 0; k < lines[i]; ++k) {
            double x, y;
            point_from_page_space(p->obj, {points[2 * (at + k)], points[2 * (at + k) + 1]}, x, y);
            c << x << " " << y << (k == 0 ? " m\n" : k + 1 < lines[i] ? " l\n" : " l S\n");
        }
    ap_set(a->obj, c.str(), QPDFObjectHandle::newDictionary());
    return true;
}
