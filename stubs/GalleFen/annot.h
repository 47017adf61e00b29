// Stand-in for the native PDF engine GalleFen.dll: what the annotation, form widget and XFDF parts share.
#pragma once
#include "common.h"

// C_ANNOTATION_TYPE of an annotation dictionary (its /Subtype), and the /Subtype of a type.
int annot_type(QPDFObjectHandle a);
std::string annot_subtype(int type);
// Annotations of a page that the SDK lists (popups are left out).
std::vector<QPDFObjectHandle> page_annots(QPDFObjectHandle page);
// Puts an annotation dictionary on a page (made indirect, /P set, added to /Annots); returns the indirect object.
QPDFObjectHandle annot_put(QPDFObjectHandle page, QPDFObjectHandle dict);
// Takes an annotation (and its popup) off its page; a widget also leaves the form's fields.
void annot_remove(QPDFObjectHandle page, QPDFObjectHandle annot);

// Colours as PDF arrays (gray, RGB or CMYK read as RGB).
bool color_get(QPDFObjectHandle dict, const char* key, float* rgb);
void color_set(QPDFObjectHandle dict, const char* key, float r, float g, float b);
QPDFObjectHandle color_array(const float* rgb);
// Default appearance strings: "/Helvetica 12 Tf 1 0 0 rg".
struct DA {
    std::string font = "Helvetica";
    float size = 12;
    float rgb[3] = {0, 0, 0};
};
DA da_read(QPDFObjectHandle dict);
void da_write(QPDFObjectHandle dict, const DA& da);
// The standard font of that name (Helvetica when it is not one of the 14), and a font resource dictionary for it.
std::string std_font_name(const std::string& name);
QPDFObjectHandle std_font(QPDF& q, const std::string& name);

// Appearance streams: /AP /N of `annot` made from `content` (PDF user space), with the fonts/XObjects/opacity given.
void ap_set(QPDFObjectHandle annot, const std::string& content, QPDFObjectHandle resources);
// Makes the normal appearance of an annotation from its properties (widgets: their field's look).
bool annot_make_ap(QPDFObjectHandle page, QPDFObjectHandle annot);
bool widget_make_ap(QPDFObjectHandle annot);
// Operators showing one line of text in a standard font (PDF user space baseline start).
std::string ap_text(const std::string& fontRes, const DA& da, double x, double y, const std::string& utf8text);
double text_width(const std::string& utf8text, double size);

// A key of a dictionary that may be missing (null, without qpdf's warning for a key of a non-dictionary).
inline QPDFObjectHandle sub(QPDFObjectHandle dict, const std::string& key) {
    return dict.isDictionary() ? dict.getKey(key) : QPDFObjectHandle::newNull();
}

// Numbers of an array; a rectangle of a dictionary in PDF space.
std::vector<double> numbers(QPDFObjectHandle array);
QPDFObjectHandle number_array(const std::vector<double>& v);
