// Stand-in for the native PDF engine GalleFen.dll: the page content editing model shared by edit.cpp and editimage.cpp.
#pragma once
#include "common.h"

// EditCharPlace_Cpp: a caret place in a text area. Here a section is one line of text, and
// char_index is the number of characters of the section before the caret (0..length).
struct EditCharPlace_Cpp { int section_index, line_index, run_index, char_index; };

struct EditStyle {
    std::string font = "Helvetica";  // family as GetFontList names it
    std::string res;                 // font resource of the page the text came from (empty: a standard font is written)
    float size = 12, r = 0, g = 0, b = 0, alpha = 1;
    bool bold = false, italic = false;
};
struct EditChar { char32_t ch; EditStyle st; };
struct EditSection { std::vector<EditChar> chars; int align = 2; };  // TextAlignType, AlignLeft = 2

struct EditPage;
// An edit area: a text block or a placed image. Areas are kept until the edit page is cleared,
// so that a handle the caller still holds stays valid after removal or undo.
struct EditArea {
    bool text = true;
    EditPage* ep = nullptr;
    // text: frame in page space (top < bottom), sections, style for typing into an empty area
    CRect frame{};
    std::vector<EditSection> secs;
    EditStyle def;
    float leading = 0;  // baseline distance, 0: 1.2 x font size
    // image: the image XObject, its placement (unit square to PDF user space), clip (PDF space) and opacity
    QPDFObjectHandle xobj;
    double m[6] = {1, 0, 0, 1, 0, 0};
    Box clip{};
    bool hasClip = false;
    float alpha = 1;
};

struct EditSnapshot {
    std::vector<EditArea*> live;
    std::vector<EditArea> data;
};

struct EditPage {
    Doc* doc;
    QPDFObjectHandle page;
    int type = 0;  // CPDFEditType: 1 text, 2 image, 3 both
    bool loaded = false, dirty = false;
    std::vector<EditArea*> areas;                 // live areas, in page order
    std::vector<std::unique_ptr<EditArea>> all;   // every area made, owned here
    std::vector<EditSnapshot> undo, redo;
    void* callbacks = nullptr;                    // EditPage_Callback, slot 6: UpdateUICallback(callbacks, pageIndex)
    struct Match { EditArea* area; EditCharPlace_Cpp start, end; int location, length; };
    std::vector<Match> found;
};

EditArea* edit_new_area(EditPage* ep, bool text);
// Before a change: keeps an undo step when asked; after it: marks the page changed and tells the caller's UI.
void edit_begin_change(EditPage* ep, bool addUndo);
void edit_changed(EditPage* ep);
// Image areas: frame and shown (clipped) rect in PDF space.
Box edit_image_frame(const EditArea* a);
Box edit_image_shown(const EditArea* a);
Box edit_box_intersect(const Box& a, const Box& b);
Box edit_transform_box(const double m[6], const Box& b);  // bounding box of b under m
std::string edit_num(double v);  // a number for content streams (no exponent)
void edit_mat_mul(const double a[6], const double b[6], double out[6]);
QPDFObjectHandle edit_resources(QPDFObjectHandle page, const char* kind);  // a kind of the page's resources, made when missing
std::string edit_alpha_gs(QPDFObjectHandle page, float alpha);              // ExtGState resource for an opacity
std::string edit_xobject_name(QPDFObjectHandle page, QPDFObjectHandle xobj);
std::string edit_image_content(EditPage* ep, const EditArea* a);
