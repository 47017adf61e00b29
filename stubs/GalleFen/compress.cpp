// Stand-in for the native PDF engine GalleFen.dll: compress: a copy of the document whose images are re-encoded as
// JPEG at the quality asked (where that makes them smaller), with its objects packed into compressed object streams.
#include "pagemark.h"
#include <qpdf/Pl_Buffer.hh>
#include <qpdf/Pl_DCT.hh>
#include <algorithm>
#include <set>

typedef int (*GetPageIndex)(int);
struct CompressOpt {
    float quality;         // 0..100
    GetPageIndex onPage;   // told each page index as its images are done
    volatile bool cancel;
};

EXPORT CompressOpt* CompressFile_Init(float quality, GetPageIndex onPage) { return new CompressOpt{quality, onPage, false}; }
EXPORT void CompressFile_Cancel(CompressOpt* o) {
    if (o) o->cancel = true;
}

namespace {
struct Quality : Pl_DCT::CompressConfig {
    int quality;
    explicit Quality(int q) : quality(q) {}
    void apply(jpeg_compress_struct* c) override { jpeg_set_quality(c, quality, TRUE); }
};
}  // namespace

static void recompress(QPDFObjectHandle image, int quality) {
    int n = image_components(image);
    QPDFObjectHandle d = image.getDict();
    if (n != 1 && n != 3) return;
    std::shared_ptr<Buffer> samples;
    try {
        samples = image.getStreamData(qpdf_dl_all);
    } catch (std::exception&) {
        return;
    }
    int w = (int)mark_num(d, "/Width", 0), h = (int)mark_num(d, "/Height", 0);
    if (w <= 0 || h <= 0 || samples->getSize() < size_t(w) * h * n) return;
    Pl_Buffer out("jpeg");
    Quality config(quality);
    Pl_DCT dct("dct", &out, w, h, n, n == 1 ? JCS_GRAYSCALE : JCS_RGB, &config);
    dct.write(samples->getBuffer(), size_t(w) * h * n);
    dct.finish();
    auto jpeg = out.getBufferSharedPointer();
    if (jpeg->getSize() < image.getRawStreamData()->getSize())
        image.replaceStreamData(jpeg, QPDFObjectHandle::newName("/DCTDecode"), QPDFObjectHandle::newNull());
}

EXPORT bool CompressFile_Start2(Doc* d, CompressOpt* o, const char16_t* path) {
    if (!d || !d->pdf || !o) return false;
    try {
        // work on a copy: the open document stays as it is
        QPDFWriter copy(*d->pdf);
        copy.setOutputMemory();
        copy.setPreserveEncryption(false);
        copy.write();
        auto buffer = copy.getBufferSharedPointer();
        QPDF q;
        q.setSuppressWarnings(true);
        q.processMemoryFile("compress", (const char*)buffer->getBuffer(), buffer->getSize());
        auto pages = q.getAllPages();
        std::set<QPDFObjGen> done;
        int quality = std::min(100, std::max(1, (int)o->quality));
        for (size_t i = 0; i < pages.size(); ++i) {
            if (o->cancel) return false;
            if (o->onPage) o->onPage((int)i);
            QPDFPageObjectHelper(pages[i]).forEachImage(true, [&](QPDFObjectHandle& image, QPDFObjectHandle&, std::string const&) {
                if (done.insert(image.getObjGen()).second) recompress(image, quality);
            });
        }
        if (o->cancel) return false;
        QPDFWriter w(q, utf8(path).c_str());
        w.copyEncryptionParameters(*d->pdf);
        w.setObjectStreamMode(qpdf_o_generate);
        w.setRecompressFlate(true);
        w.write();
        return true;
    } catch (std::exception&) {
        return false;
    }
}
