// Stand-in for the native PDF engine GalleFen.dll: annotations exported to and imported from XFDF files.
#include "action.h"
#include "annot.h"
#include <fstream>
#include <iterator>
#include <map>

namespace {
struct Node {
    std::string name, text;
    std::map<std::string, std::string> attrs;
    std::vector<Node> kids;
    const Node* kid(const std::string& n) const {
        for (auto& k : kids)
            if (k.name == n) return &k;
        return nullptr;
    }
    std::string attr(const std::string& n) const {
        auto it = attrs.find(n);
        return it == attrs.end() ? "" : it->second;
    }
};

std::string escape(const std::string& s) {
    std::string out;
    for (char c : s) {
        if (c == '<') out += "&lt;";
        else if (c == '>') out += "&gt;";
        else if (c == '&') out += "&amp;";
        else if (c == '"') out += "&quot;";
        else if (c == '\r' || c == '\n') out += c == '\r' ? "&#13;" : "&#10;";
        else out += c;
    }
    return out;
}

std::string unescape(const std::string& s) {
    std::string out;
    for (size_t i = 0; i < s.size(); ++i) {
        size_t end = s[i] == '&' ? s.find(';', i) : std::string::npos;
        if (end == std::string::npos) { out += s[i]; continue; }
        std::string e = s.substr(i + 1, end - i - 1);
        if (e == "lt") out += '<';
        else if (e == "gt") out += '>';
        else if (e == "amp") out += '&';
        else if (e == "quot") out += '"';
        else if (e == "apos") out += '\'';
        else if (!e.empty() && e[0] == '#') out += encode8(std::u32string(1, char32_t(e[1] == 'x' ? strtol(e.c_str() + 2, nullptr, 16) : atol(e.c_str() + 1))));
        i = end;
    }
    return out;
}

// A small XML reader: elements, attributes, text; declarations and comments skipped.
bool parse(const std::string& s, size_t& i, Node& node) {
    while (i < s.size()) {
        i = s.find('<', i);
        if (i == std::string::npos) return false;
        if (s.compare(i, 2, "<?") == 0) i = s.find("?>", i);
        else if (s.compare(i, 4, "<!--") == 0) i = s.find("-->", i);
        else break;
        if (i == std::string::npos) return false;
    }
    size_t end = s.find_first_of(" \t\r\n/>", ++i);
    if (end == std::string::npos) return false;
    node.name = s.substr(i, end - i);
    for (i = end;;) {
        i = s.find_first_not_of(" \t\r\n", i);
        if (i == std::string::npos) return false;
        if (s[i] == '/') { i = s.find('>', i) + 1; return true; }
        if (s[i] == '>') break;
        size_t eq = s.find('=', i), q1 = s.find_first_of("\"'", eq), q2 = s.find(s[q1], q1 + 1);
        if (eq == std::string::npos || q2 == std::string::npos) return false;
        std::string key = s.substr(i, eq - i);
        key.erase(key.find_last_not_of(" \t\r\n") + 1);
        node.attrs[key] = unescape(s.substr(q1 + 1, q2 - q1 - 1));
        i = q2 + 1;
    }
    for (++i;;) {
        size_t lt = s.find('<', i);
        if (lt == std::string::npos) return false;
        node.text += unescape(s.substr(i, lt - i));
        if (s.compare(lt, 2, "</") == 0) { i = s.find('>', lt) + 1; return true; }
        Node kid;
        i = lt;
        if (!parse(s, i, kid)) return false;
        if (!kid.name.empty()) node.kids.push_back(kid);
    }
}

std::string lower(std::string s) {
    for (char& c : s) c = (char)tolower(c);
    return s;
}
std::string num(double v) { return QUtil::double_to_string(v, 3); }
std::string join(const std::vector<double>& v, size_t group) {
    std::string s;
    for (size_t i = 0; i < v.size(); ++i) s += (i ? (group && i % group == 0 ? ";" : ",") : "") + num(v[i]);
    return s;
}
std::vector<double> split(const std::string& s) {
    std::vector<double> v;
    for (size_t i = 0; i < s.size();) {
        char* end;
        double d = strtod(s.c_str() + i, &end);
        if (end == s.c_str() + i) { ++i; continue; }
        v.push_back(d);
        i = end - s.c_str();
    }
    return v;
}
std::string hex_color(QPDFObjectHandle a, const char* key) {
    float c[3];
    if (!color_get(a, key, c)) return "";
    char buf[8];
    snprintf(buf, sizeof buf, "#%02X%02X%02X", int(c[0] * 255 + 0.5), int(c[1] * 255 + 0.5), int(c[2] * 255 + 0.5));
    return buf;
}
void set_hex_color(QPDFObjectHandle a, const char* key, const std::string& hex) {
    if (hex.size() != 7 || hex[0] != '#') return;
    long v = strtol(hex.c_str() + 1, nullptr, 16);
    color_set(a, key, ((v >> 16) & 255) / 255.f, ((v >> 8) & 255) / 255.f, (v & 255) / 255.f);
}

const char* const flag_names[] = {"invisible", "hidden", "print", "nozoom", "norotate", "noview", "readonly", "locked",
                                  "togglenoview", "lockedcontents"};
const char* const styles[][2] = {{"S", "solid"}, {"D", "dash"}, {"B", "bevelled"}, {"I", "inset"}, {"U", "underline"}};
const char* const aligns[] = {"left", "centered", "right"};
// Text attributes: XFDF name and PDF key.
const char* const text_attrs[][2] = {{"name", "/NM"}, {"title", "/T"}, {"subject", "/Subj"}, {"creationdate", "/CreationDate"},
                                     {"date", "/M"}, {"overlay-text", "/OverlayText"}};
const char* const number_lists[][2] = {{"coords", "/QuadPoints"}, {"callout", "/CL"}, {"fringe", "/RD"}};

std::string hex(const std::string& bytes) {
    static const char* digits = "0123456789ABCDEF";
    std::string out;
    for (unsigned char c : bytes) { out += digits[c >> 4]; out += digits[c & 15]; }
    return out;
}
std::string unhex(const std::string& s) {
    std::string out, digits;
    for (char c : s)
        if (isxdigit((unsigned char)c)) digits += c;
    for (size_t i = 0; i + 1 < digits.size(); i += 2) out += char(strtol(digits.substr(i, 2).c_str(), nullptr, 16));
    return out;
}

// A destination as XFDF's <Dest>: a named one by its name, an explicit one as XYZ (a GoToR's page is an index).
std::string dest_element(Doc* d, QPDFObjectHandle dest) {
    if (dest.isName() || dest.isString()) return "<Dest><Named Name=\"" + escape(pdf_text(dest)) + "\"/></Dest>";
    if (!dest.isArray() || dest.getArrayNItems() < 2) return "";
    QPDFObjectHandle target = dest.getArrayItem(0);
    std::vector<double> v = numbers(dest);
    return "<Dest><XYZ Page=\"" + std::to_string(target.isInteger() ? target.getIntValueAsInt() : page_index(d, target)) + "\" Left=\"" +
           num(v.size() > 2 ? v[2] : 0) + "\" Top=\"" + num(v.size() > 3 ? v[3] : 0) + "\" Zoom=\"" + num(v.size() > 4 ? v[4] : 0) + "\"/></Dest>";
}

std::string element(Doc* d, QPDFObjectHandle a, int pageIndex) {
    std::string name = lower(annot_subtype(annot_type(a)));
    std::string attrs = " page=\"" + std::to_string(pageIndex) + "\" rect=\"" + join(numbers(a.getKey("/Rect")), 0) + "\"", body;
    auto attr = [&](const std::string& k, const std::string& v) { if (!v.empty()) attrs += " " + k + "=\"" + escape(v) + "\""; };
    for (auto& t : text_attrs) attr(t[0], pdf_text(a.getKey(t[1])));
    for (auto& t : number_lists) attr(t[0], join(numbers(a.getKey(t[1])), 0));
    int f = a.getKey("/F").isInteger() ? a.getKey("/F").getIntValueAsInt() : 0;
    std::string flags;
    for (int i = 0; i < 10; ++i)
        if (f & (1 << i)) flags += (flags.empty() ? "" : ",") + std::string(flag_names[i]);
    attr("flags", flags);
    attr("color", hex_color(a, "/C"));
    attr("interior-color", hex_color(a, "/IC"));
    if (a.getKey("/CA").isNumber()) attr("opacity", num(a.getKey("/CA").getNumericValue()));
    QPDFObjectHandle bs = a.getKey("/BS");
    if (sub(bs, "/W").isNumber()) attr("width", num(sub(bs, "/W").getNumericValue()));
    for (auto& s : styles)
        if (pdf_text(sub(bs, "/S")) == s[0]) attr("style", s[1]);
    attr("dashes", join(numbers(sub(bs, "/D")), 0));
    attr("icon", pdf_text(a.getKey("/Name")));
    attr("intent", pdf_text(a.getKey("/IT")));
    if (a.getKey("/Q").isInteger()) attr("justification", aligns[std::min(2, std::max(0, a.getKey("/Q").getIntValueAsInt()))]);
    std::vector<double> l = numbers(a.getKey("/L"));
    if (l.size() == 4) { attr("start", num(l[0]) + "," + num(l[1])); attr("end", num(l[2]) + "," + num(l[3])); }
    QPDFObjectHandle le = a.getKey("/LE");
    if (le.isArray() && le.getArrayNItems() == 2) { attr("head", pdf_text(le.getArrayItem(0))); attr("tail", pdf_text(le.getArrayItem(1))); }
    if (a.hasKey("/Contents")) body += "<contents>" + escape(pdf_text(a.getKey("/Contents"))) + "</contents>";
    if (a.hasKey("/DA")) body += "<defaultappearance>" + escape(pdf_text(a.getKey("/DA"))) + "</defaultappearance>";
    if (a.hasKey("/Vertices")) body += "<vertices>" + join(numbers(a.getKey("/Vertices")), 2) + "</vertices>";
    if (a.getKey("/InkList").isArray()) {
        body += "<inklist>";
        for (auto& g : a.getKey("/InkList").getArrayAsVector()) body += "<gesture>" + join(numbers(g), 2) + "</gesture>";
        body += "</inklist>";
    }
    QPDFObjectHandle act = a.getKey("/A");
    std::string s = pdf_text(sub(act, "/S")), action;
    if (s == "URI") action = "<URI Name=\"" + escape(pdf_text(sub(act, "/URI"))) + "\"/>";
    if (s == "Named") action = "<Named Name=\"" + escape(pdf_text(sub(act, "/N"))) + "\"/>";
    if (s == "GoTo") action = "<GoTo>" + dest_element(d, sub(act, "/D")) + "</GoTo>";
    if (s == "GoToR")
        action = "<GoToR" + (sub(act, "/NewWindow").isBool() ? std::string(" NewWindow=\"") + (sub(act, "/NewWindow").getBoolValue() ? "true" : "false") + "\"" : "") +
                 "><File>" + escape(action_file(act)) + "</File>" + dest_element(d, sub(act, "/D")) + "</GoToR>";
    if (!action.empty()) body += "<OnActivation><Action>" + action + "</Action></OnActivation>";
    body += dest_element(d, a.getKey("/Dest"));
    QPDFObjectHandle sound = a.getKey("/Sound");
    if (sound.isStream()) {
        QPDFObjectHandle sd = sound.getDict();
        for (const char* k : {"/B", "/C", "/R"})
            if (sd.getKey(k).isNumber()) attr(k[1] == 'B' ? "bits" : k[1] == 'C' ? "channels" : "rate", num(sd.getKey(k).getNumericValue()));
        attr("encoding", pdf_text(sd.getKey("/E")));
        auto buf = sound.getStreamData();
        std::string data((const char*)buf->getBuffer(), buf->getSize());
        body += "<data MODE=\"raw\" encoding=\"hex\" length=\"" + std::to_string(data.size()) + "\">" + hex(data) + "</data>";
    }
    return "<" + name + attrs + (body.empty() ? "/>\n" : ">" + body + "</" + name + ">\n");
}

// The <Dest> of an XFDF element: a named destination (a name when the document's /Dests holds it, else a string) or an XYZ one.
QPDFObjectHandle dest_object(Doc* d, const Node* parent, bool remote) {
    const Node* dest = parent->kid("Dest");
    const Node* named = dest ? dest->kid("Named") : nullptr;
    const Node* xyz = dest ? dest->kid("XYZ") : nullptr;
    if (named) {
        std::string name = named->attr("Name");
        return remote || sub(d->pdf->getRoot().getKey("/Dests"), "/" + name).isNull() ? pdf_string(name) : QPDFObjectHandle::newName("/" + name);
    }
    return xyz ? dest_make(d, atoi(xyz->attr("Page").c_str()), atof(xyz->attr("Left").c_str()), atof(xyz->attr("Top").c_str()),
                           atof(xyz->attr("Zoom").c_str()), remote)
               : QPDFObjectHandle::newNull();
}

QPDFObjectHandle annotation(Doc* d, const Node& n, QPDFObjectHandle page) {
    int type = 0;
    for (int t = 1; t < 28 && !type; ++t)
        if (lower(annot_subtype(t)) == n.name) type = t;
    if (!type || type == 16 || type == 20) return QPDFObjectHandle::newNull();
    QPDFObjectHandle a = QPDFObjectHandle::parse("<< /Type /Annot >>");
    a.replaceKey("/Subtype", QPDFObjectHandle::newName("/" + annot_subtype(type)));
    a.replaceKey("/Rect", number_array(split(n.attr("rect"))));
    for (auto& t : text_attrs)
        if (n.attrs.count(t[0])) a.replaceKey(t[1], pdf_string(n.attr(t[0])));
    for (auto& t : number_lists)
        if (n.attrs.count(t[0])) a.replaceKey(t[1], number_array(split(n.attr(t[0]))));
    int f = 0;
    for (int i = 0; i < 10; ++i)
        if (("," + n.attr("flags") + ",").find("," + std::string(flag_names[i]) + ",") != std::string::npos) f |= 1 << i;
    a.replaceKey("/F", QPDFObjectHandle::newInteger(f));
    set_hex_color(a, "/C", n.attr("color"));
    set_hex_color(a, "/IC", n.attr("interior-color"));
    if (n.attrs.count("opacity")) a.replaceKey("/CA", QPDFObjectHandle::newReal(atof(n.attr("opacity").c_str()), 3));
    if (n.attrs.count("width") || n.attrs.count("style")) {
        QPDFObjectHandle bs = QPDFObjectHandle::newDictionary();
        bs.replaceKey("/W", QPDFObjectHandle::newReal(n.attrs.count("width") ? atof(n.attr("width").c_str()) : 1, 3));
        for (auto& s : styles)
            if (n.attr("style") == s[1]) bs.replaceKey("/S", QPDFObjectHandle::newName(std::string("/") + s[0]));
        if (n.attrs.count("dashes")) bs.replaceKey("/D", number_array(split(n.attr("dashes"))));
        a.replaceKey("/BS", bs);
    }
    if (n.attrs.count("icon")) a.replaceKey("/Name", QPDFObjectHandle::newName("/" + n.attr("icon")));
    if (n.attrs.count("intent")) a.replaceKey("/IT", QPDFObjectHandle::newName("/" + n.attr("intent")));
    for (int i = 0; i < 3; ++i)
        if (n.attr("justification") == aligns[i]) a.replaceKey("/Q", QPDFObjectHandle::newInteger(i));
    std::vector<double> start = split(n.attr("start")), end = split(n.attr("end"));
    if (start.size() == 2 && end.size() == 2) a.replaceKey("/L", number_array({start[0], start[1], end[0], end[1]}));
    if (n.attrs.count("head") || n.attrs.count("tail"))
        a.replaceKey("/LE", QPDFObjectHandle::newArray({QPDFObjectHandle::newName("/" + n.attr("head")), QPDFObjectHandle::newName("/" + n.attr("tail"))}));
    if (const Node* k = n.kid("contents")) a.replaceKey("/Contents", pdf_string(k->text));
    if (const Node* k = n.kid("defaultappearance")) a.replaceKey("/DA", QPDFObjectHandle::newString(k->text));
    if (const Node* k = n.kid("vertices")) a.replaceKey("/Vertices", number_array(split(k->text)));
    if (const Node* k = n.kid("inklist")) {
        QPDFObjectHandle ink = QPDFObjectHandle::newArray();
        for (auto& g : k->kids) ink.appendItem(number_array(split(g.text)));
        a.replaceKey("/InkList", ink);
    }
    const Node* on = n.kid("OnActivation") ? n.kid("OnActivation")->kid("Action") : nullptr;
    const Node* action = on && !on->kids.empty() ? &on->kids[0] : nullptr;
    std::string s = action ? action->name : "";
    if (s == "URI" || s == "Named" || s == "GoTo" || s == "GoToR") {
        QPDFObjectHandle act = QPDFObjectHandle::parse("<< /Type /Action >>");
        act.replaceKey("/S", QPDFObjectHandle::newName("/" + s));
        if (s == "URI") act.replaceKey("/URI", QPDFObjectHandle::newString(action->attr("Name")));
        if (s == "Named") act.replaceKey("/N", QPDFObjectHandle::newName("/" + action->attr("Name")));
        if (s == "GoTo" || s == "GoToR") act.replaceKey("/D", dest_object(d, action, s == "GoToR"));
        if (const Node* file = action->kid("File")) act.replaceKey("/F", pdf_string(file->text));
        if (action->attrs.count("NewWindow")) act.replaceKey("/NewWindow", QPDFObjectHandle::newBool(action->attr("NewWindow") == "true"));
        a.replaceKey("/A", act);
    }
    QPDFObjectHandle dest = dest_object(d, &n, false);
    if (!dest.isNull()) a.replaceKey("/Dest", dest);
    if (const Node* data = n.kid("data")) {
        QPDFObjectHandle sound = QPDFObjectHandle::newStream(d->pdf.get(), unhex(data->text));
        sound.getDict().replaceKey("/Type", QPDFObjectHandle::newName("/Sound"));
        sound.getDict().replaceKey("/R", QPDFObjectHandle::newInteger(atoi(n.attr("rate").c_str())));
        sound.getDict().replaceKey("/C", QPDFObjectHandle::newInteger(n.attrs.count("channels") ? atoi(n.attr("channels").c_str()) : 1));
        sound.getDict().replaceKey("/B", QPDFObjectHandle::newInteger(n.attrs.count("bits") ? atoi(n.attr("bits").c_str()) : 8));
        sound.getDict().replaceKey("/E", QPDFObjectHandle::newName("/" + (n.attrs.count("encoding") ? n.attr("encoding") : std::string("Raw"))));
        a.replaceKey("/Sound", sound);
    }
    return annot_put(page, a);
}
}  // namespace

// Every annotation of the document (form widgets and popups aside) as an XFDF element.
EXPORT bool ExportAnnotations(Doc* d, const char16_t* path, const char16_t*) {
    if (!d->pdf) return false;
    std::string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<xfdf xmlns=\"http://ns.adobe.com/xfdf/\" xml:space=\"preserve\">\n<annots>\n";
    auto pages = doc_pages(d);
    for (size_t i = 0; i < pages.size(); ++i)
        for (auto& a : page_annots(pages[i]))
            if (annot_type(a) && annot_type(a) != 20) xml += element(d, a, (int)i);
    xml += "</annots>\n</xfdf>\n";
    std::ofstream f(utf8(path), std::ios::binary);
    f << xml;
    return (bool)f;
}

// The XFDF file's annotations are added to their pages (an annotation for a page the document lacks is left out).
EXPORT bool ImportAnnotations(Doc* d, const char16_t* path, const char16_t*) {
    std::ifstream f(utf8(path), std::ios::binary);
    std::string xml((std::istreambuf_iterator<char>(f)), std::istreambuf_iterator<char>());
    Node root;
    size_t i = 0;
    if (!d->pdf || !parse(xml, i, root) || root.name != "xfdf") return false;
    const Node* annots = root.kid("annots");
    for (size_t k = 0; annots && k < annots->kids.size(); ++k) {
        const Node& n = annots->kids[k];
        QPDFObjectHandle page = doc_page(d, atoi(n.attr("page").c_str()));
        if (page.isNull()) continue;
        QPDFObjectHandle a = annotation(d, n, page);
        if (a.isDictionary()) annot_make_ap(page, a);
    }
    return true;
}
