// Stand-in for the native PDF engine GalleFen.dll: outlines, bookmarks, actions and destinations.
#include "action.h"
#include <qpdf/QPDFOutlineDocumentHelper.hh>
#include <algorithm>
#include <deque>

// ---- destinations ----
bool dest_read(Doc* d, QPDFObjectHandle dest, int& pageIndex, float& x, float& y, float& zoom) {
    if (!d || !d->pdf) return false;
    if (dest.isName() || dest.isString()) dest = QPDFOutlineDocumentHelper(*d->pdf).resolveNamedDest(dest);
    if (dest.isDictionary()) dest = dest.getKey("/D");
    if (!dest.isArray() || dest.getArrayNItems() < 2) return false;
    QPDFObjectHandle target = dest.getArrayItem(0);
    pageIndex = target.isInteger() ? target.getIntValueAsInt() : page_index(d, target);
    if (pageIndex < 0) return false;
    auto num = [&](int i) {
        QPDFObjectHandle v = i < dest.getArrayNItems() ? dest.getArrayItem(i) : QPDFObjectHandle::newNull();
        return v.isNumber() ? float(v.getNumericValue()) : 0.f;
    };
    std::string kind = pdf_text(dest.getArrayItem(1));
    x = y = zoom = 0;
    if (kind == "XYZ") { x = num(2); y = num(3); zoom = num(4); }
    else if (kind == "FitH" || kind == "FitBH") y = num(2);
    else if (kind == "FitV" || kind == "FitBV") x = num(2);
    else if (kind == "FitR") { x = num(2); y = num(5); }
    return true;
}

QPDFObjectHandle dest_make(Doc* d, int pageIndex, float x, float y, float zoom, bool remote) {
    QPDFObjectHandle target = remote ? QPDFObjectHandle::newInteger(pageIndex) : doc_page(d, pageIndex);
    if (target.isNull() || pageIndex < 0) return QPDFObjectHandle::newNull();
    return QPDFObjectHandle::newArray({target, QPDFObjectHandle::newName("/XYZ"), QPDFObjectHandle::newReal(x, 2),
                                       QPDFObjectHandle::newReal(y, 2), QPDFObjectHandle::newReal(zoom, 2)});
}

// ---- actions (C_ACTION_TYPE order) ----
static const char* const action_names[] = {"", "GoTo", "GoToR", "GoToE", "Launch", "Thread", "URI", "Sound", "Movie",
                                           "Hide", "Named", "SubmitForm", "ResetForm", "ImportData", "JavaScript",
                                           "SetOCGState", "Rendition", "Trans", "GoTo3DView"};
static const int action_count = sizeof(action_names) / sizeof(action_names[0]);

EXPORT Action* InitAction() { return action_new(QPDFObjectHandle::newDictionary()); }
EXPORT void ClearAction(Action* a) { delete a; }

EXPORT int GetActionType(Action* a) {
    std::string s = pdf_text(a->obj.getKey("/S"));
    for (int i = 1; i < action_count; ++i)
        if (s == action_names[i]) return i;
    return 0;
}

EXPORT bool SetActionType(Action* a, int type) {
    if (type < 1 || type >= action_count) return false;
    a->obj.replaceKey("/Type", QPDFObjectHandle::newName("/Action"));
    a->obj.replaceKey("/S", QPDFObjectHandle::newName(std::string("/") + action_names[type]));
    return true;
}

static bool remote(Action* a) { return pdf_text(a->obj.getKey("/S")) == "GoToR"; }

EXPORT bool GetDestination(Action* a, Doc* d, int* pageIndex, float* x, float* y, float* zoom) {
    return dest_read(d, a->obj.getKey("/D"), *pageIndex, *x, *y, *zoom);
}

EXPORT bool SetDestination(Action* a, Doc* d, int pageIndex, float x, float y, float zoom) {
    QPDFObjectHandle dest = dest_make(d, pageIndex, x, y, zoom, remote(a));
    if (dest.isNull()) return false;
    a->obj.replaceKey("/D", dest);
    return true;
}

EXPORT char16_t* GetFilePath(Action* a) { return ret_u16(action_file(a->obj)); }

EXPORT bool SetFilePath(Action* a, const char16_t* path) {
    a->obj.replaceKey("/F", pdf_string(utf8(path)));
    return true;
}

EXPORT char16_t* GetUriPath(Action* a) {
    QPDFObjectHandle uri = a->obj.getKey("/URI");
    return ret_u16(uri.isString() ? uri.getStringValue() : "");
}

EXPORT bool SetUriPath(Action* a, const char* uri) {
    a->obj.replaceKey("/URI", QPDFObjectHandle::newString(str8(uri)));
    return true;
}

EXPORT char16_t* GetNamedAction(Action* a) { return ret_u16(pdf_text(a->obj.getKey("/N"))); }

EXPORT bool SetNamedAction(Action* a, const char* name) {
    a->obj.replaceKey("/N", QPDFObjectHandle::newName("/" + str8(name)));
    return true;
}

// ---- outlines: the catalog's /Outlines tree ----
struct Outline {
    Doc* doc;
    QPDFObjectHandle obj;  // null when the outline does not exist
};

static Outline* outline(Doc* d, QPDFObjectHandle o) {
    return new Outline{d, o.isDictionary() ? o : QPDFObjectHandle::newNull()};
}

EXPORT bool IsValid(Outline* o) { return o && o->obj.isDictionary(); }
EXPORT void ClearOutline(Outline* o) { delete o; }

EXPORT Outline* GetOutlineRoot(Doc* d) {
    return outline(d, d->pdf ? d->pdf->getRoot().getKey("/Outlines") : QPDFObjectHandle::newNull());
}

EXPORT Outline* NewOutlineRoot(Doc* d) {
    if (!d->pdf) return outline(d, QPDFObjectHandle::newNull());
    QPDFObjectHandle root = d->pdf->makeIndirectObject(QPDFObjectHandle::parse("<< /Type /Outlines /Count 0 >>"));
    d->pdf->getRoot().replaceKey("/Outlines", root);
    return outline(d, root);
}

EXPORT Outline* GetFirst(Outline* o) { return outline(o->doc, IsValid(o) ? o->obj.getKey("/First") : o->obj); }
EXPORT Outline* GetNext(Outline* o) { return outline(o->doc, IsValid(o) ? o->obj.getKey("/Next") : o->obj); }
EXPORT char16_t* GetTitle(Outline* o) { return ret_u16(IsValid(o) ? pdf_text(o->obj.getKey("/Title")) : ""); }

EXPORT void SetTitle(Outline* o, const char16_t* title) {
    if (IsValid(o)) o->obj.replaceKey("/Title", pdf_string(utf8(title)));
}

static std::vector<QPDFObjectHandle> children(QPDFObjectHandle node) {
    std::vector<QPDFObjectHandle> out;
    for (QPDFObjectHandle c = node.getKey("/First"); c.isDictionary(); c = c.getKey("/Next")) out.push_back(c);
    return out;
}

// Items keep their open or closed state (the sign of /Count); returns the descendants shown when the node is open.
static int recount(QPDFObjectHandle node, bool isRoot) {
    bool closed = !isRoot && node.getKey("/Count").isInteger() && node.getKey("/Count").getIntValue() < 0;
    int shown = 0;
    for (auto& c : children(node)) {
        int sub = recount(c, false);
        bool childClosed = c.getKey("/Count").isInteger() && c.getKey("/Count").getIntValue() < 0;
        shown += 1 + (childClosed ? 0 : sub);
    }
    if (!isRoot && shown == 0) node.removeKey("/Count");
    else node.replaceKey("/Count", QPDFObjectHandle::newInteger(closed ? -shown : shown));
    return shown;
}

// Links a parent's children in the given order, then recounts the tree.
static void relink(Doc* d, QPDFObjectHandle parent, const std::vector<QPDFObjectHandle>& list) {
    for (size_t i = 0; i < list.size(); ++i) {
        QPDFObjectHandle c = list[i];
        c.replaceKey("/Parent", parent);
        if (i > 0) c.replaceKey("/Prev", list[i - 1]); else c.removeKey("/Prev");
        if (i + 1 < list.size()) c.replaceKey("/Next", list[i + 1]); else c.removeKey("/Next");
    }
    if (list.empty()) { parent.removeKey("/First"); parent.removeKey("/Last"); }
    else { parent.replaceKey("/First", list.front()); parent.replaceKey("/Last", list.back()); }
    recount(d->pdf->getRoot().getKey("/Outlines"), true);
}

static void detach(Doc* d, QPDFObjectHandle item) {
    QPDFObjectHandle parent = item.getKey("/Parent");
    if (!parent.isDictionary()) return;
    auto list = children(parent);
    list.erase(std::remove_if(list.begin(), list.end(), [&](QPDFObjectHandle& c) { return c.getObjGen() == item.getObjGen(); }),
               list.end());
    relink(d, parent, list);
    item.removeKey("/Parent"); item.removeKey("/Prev"); item.removeKey("/Next");
}

static void insert_at(Doc* d, QPDFObjectHandle parent, QPDFObjectHandle item, int index) {
    auto list = children(parent);
    list.insert(list.begin() + std::max(0, std::min(index, (int)list.size())), item);
    relink(d, parent, list);
}

EXPORT Outline* InsertChildAtIndex(Doc* d, Outline* parent, int index) {
    if (!IsValid(parent)) return outline(d, QPDFObjectHandle::newNull());
    QPDFObjectHandle item = d->pdf->makeIndirectObject(QPDFObjectHandle::parse("<< /Title () >>"));
    insert_at(d, parent->obj, item, index);
    return outline(d, item);
}

// The child ends at the index among the parent's children once it has left its former place.
EXPORT bool MoveChildAtIndex(Doc* d, Outline* parent, Outline* child, int index) {
    if (!IsValid(parent) || !IsValid(child) || index < 0) return false;
    for (QPDFObjectHandle p = parent->obj; p.isDictionary(); p = p.getKey("/Parent"))
        if (p.getObjGen() == child->obj.getObjGen()) return false;  // not under itself
    detach(d, child->obj);
    insert_at(d, parent->obj, child->obj, index);
    return true;
}

EXPORT bool RemoveFromParent(Doc* d, Outline* o) {
    if (!IsValid(o) || !o->obj.getKey("/Parent").isDictionary()) return false;
    detach(d, o->obj);
    return true;
}

// An outline has an action (/A) or a destination (/Dest); setting one drops the other.
EXPORT Action* GetOutlineAction(Outline* o) {
    QPDFObjectHandle a = IsValid(o) ? o->obj.getKey("/A") : QPDFObjectHandle::newNull();
    return a.isDictionary() ? action_new(a) : nullptr;
}

EXPORT void SetOutlineAction(Outline* o, Action* a) {
    if (!IsValid(o) || !a) return;
    o->obj.replaceKey("/A", a->obj);
    o->obj.removeKey("/Dest");
}

EXPORT int GetOutlineDestination(Doc* d, Outline* o, int* pageIndex, float* x, float* y, float* zoom) {
    if (!IsValid(o)) return 0;
    QPDFObjectHandle dest = o->obj.getKey("/Dest"), a = o->obj.getKey("/A");
    if (dest.isNull() && a.isDictionary() && pdf_text(a.getKey("/S")) == "GoTo") dest = a.getKey("/D");
    return dest_read(d, dest, *pageIndex, *x, *y, *zoom);
}

EXPORT void SetOutlineDestination(Doc* d, Outline* o, int pageIndex, float x, float y, float zoom) {
    QPDFObjectHandle dest = dest_make(d, pageIndex, x, y, zoom);
    if (!IsValid(o) || dest.isNull()) return;
    o->obj.replaceKey("/Dest", dest);
    o->obj.removeKey("/A");
}

// ---- bookmarks: PDF has none, so each is kept on its page under /GFBookmark << /Title /Date >> ----
struct Bookmark_Cpp {
    int pageIndex;
    const char16_t* title;
    const char16_t* date;
};
static std::deque<std::u16string> bookmark_strings;  // the list's strings, kept until the next LoadBookmarkList

EXPORT int GetBookmarkCount(Doc* d) {
    int n = 0;
    for (auto& page : doc_pages(d)) n += page.getKey("/GFBookmark").isDictionary();
    return n;
}

EXPORT void LoadBookmarkList(Doc* d, Bookmark_Cpp* list) {
    bookmark_strings.clear();
    auto pages = doc_pages(d);
    for (size_t i = 0, n = 0; i < pages.size(); ++i) {
        QPDFObjectHandle b = pages[i].getKey("/GFBookmark");
        if (!b.isDictionary()) continue;
        bookmark_strings.push_back(utf16(pdf_text(b.getKey("/Title"))));
        bookmark_strings.push_back(utf16(pdf_text(b.getKey("/Date"))));
        list[n++] = {(int)i, bookmark_strings[bookmark_strings.size() - 2].c_str(), bookmark_strings.back().c_str()};
    }
}

static bool put_bookmark(Doc* d, int pageIndex, const char16_t* title, const char16_t* date, bool replace) {
    QPDFObjectHandle page = doc_page(d, pageIndex);
    if (page.isNull() || page.getKey("/GFBookmark").isDictionary() != replace) return false;
    QPDFObjectHandle b = QPDFObjectHandle::newDictionary();
    b.replaceKey("/Title", pdf_string(utf8(title)));
    b.replaceKey("/Date", pdf_string(utf8(date)));
    page.replaceKey("/GFBookmark", b);
    return true;
}

EXPORT void AddBookmark(Doc* d, int pageIndex, const char16_t* title, const char16_t* date) {
    put_bookmark(d, pageIndex, title, date, false);
}

EXPORT bool EditBookmark(Doc* d, int pageIndex, const char16_t* title, const char16_t* date) {
    return put_bookmark(d, pageIndex, title, date, true);
}

EXPORT bool RemoveBookmark(Doc* d, int pageIndex) {
    QPDFObjectHandle page = doc_page(d, pageIndex);
    if (page.isNull() || !page.getKey("/GFBookmark").isDictionary()) return false;
    page.removeKey("/GFBookmark");
    return true;
}
