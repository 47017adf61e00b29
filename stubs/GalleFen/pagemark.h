// Stand-in for the native PDF engine GalleFen.dll: what the watermark, header/footer, Bates, background, compress
// and convert parts share: content streams that the SDK adds to pages, page selections, images (image.h).
#pragma once
#include "image.h"

// Page indexes of a page string of these parts ("0-2,5,8": 0-based, as CPDFHeaderFooter.SetPages shows); empty: every page.
std::vector<int> mark_pages(const std::string& pages, int pageCount);
// Adds content to a page in a stream of its own whose dictionary carries `key` (e.g. /GFWatermark) with `tag`.
void mark_add(QPDFObjectHandle page, const std::string& key, QPDFObjectHandle tag, const std::string& content, bool front);
// Removes from every page the streams carrying `key` (only those whose tag has this /ID, when id >= 0).
void mark_remove(Doc* d, const std::string& key, int id = -1);
// Resource names on the page: an ExtGState with this opacity, an XObject.
std::string mark_opacity(QPDFObjectHandle page, float opacity);
std::string mark_xobject(QPDFObjectHandle page, QPDFObjectHandle xobj);
// The resource name on the page of an optional content group (a /Properties entry), for /OC name BDC ... EMC.
std::string mark_oc(QPDFObjectHandle page, QPDFObjectHandle ocg);
// Operators showing a line of text in the standard font `font` (Helvetica for a name that is none) with its baseline
// start at PDF (x, y), turned by `degrees`.
std::string mark_text(QPDFObjectHandle page, const std::string& font, const std::string& utf8text, double size, double x,
                      double y, double degrees, const float rgb[3]);
// Approximate width of a text line, with the glyph width page_chars uses.
double mark_text_width(const std::string& utf8text, double size);
// A copy of a direct object (a settings dictionary) that shares nothing with it.
QPDFObjectHandle mark_copy(QPDF& q, QPDFObjectHandle h);
// A number of a settings dictionary, or `def` when it holds none.
double mark_num(QPDFObjectHandle dict, const std::string& key, double def);
// The three numbers of an [r g b] array (0..1).
void mark_rgb(QPDFObjectHandle color, float rgb[3]);
