// Stand-in for the native PDF engine GalleFen.dll: action and destination handles, shared by outlines, links and widgets.
#pragma once
#include "common.h"

// An action handle (CPDFAction.ActionPtr) holds a PDF action dictionary. InitAction makes a free one; a handle made from
// the /A of an outline, a link or a widget holds the dictionary stored there, so edits through it land in the document.
// Storing a handle's action: dict.replaceKey("/A", action->obj). The action entry points work on any such handle.
struct Action {
    QPDFObjectHandle obj;
};
inline Action* action_new(QPDFObjectHandle dict) { return new Action{dict}; }
// File of GoToR and Launch: a string or a file specification dictionary.
inline std::string action_file(QPDFObjectHandle action) {
    QPDFObjectHandle f = action.getKey("/F");
    if (f.isDictionary()) f = f.hasKey("/UF") ? f.getKey("/UF") : f.getKey("/F");
    return pdf_text(f);
}

// Destinations: [page /XYZ left top zoom], positions in PDF user space (y upward); a GoToR destination names its page
// by index. dest_read also reads named destinations and the other fit kinds; false when the page is not found.
bool dest_read(Doc* d, QPDFObjectHandle dest, int& pageIndex, float& x, float& y, float& zoom);
// Null when the page is out of range.
QPDFObjectHandle dest_make(Doc* d, int pageIndex, float x, float y, float zoom, bool remote = false);
