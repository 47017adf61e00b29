// Stand-in for the native PDF engine GalleFen.dll: form widgets as widget annotations and /AcroForm fields.
#include "annot.h"
#include "action.h"
#include <deque>
#include <sstream>

// C_WIDGET_TYPE
enum { PushButton, CheckBox, RadioButton, TextField, ComboBox, ListBox, SignatureField, WidgetUnknown = 255 };
// field flags (/Ff)
enum { FfMultiline = 1 << 12, FfPassword = 1 << 13, FfNoToggleToOff = 1 << 14, FfRadio = 1 << 15, FfPushbutton = 1 << 16,
       FfCombo = 1 << 17, FfMultiSelect = 1 << 21 };

// The field of a widget: the widget itself when it has a name, else its named parent (a radio group).
static QPDFObjectHandle field(QPDFObjectHandle w) {
    QPDFObjectHandle f = w;
    for (int depth = 0; !f.hasKey("/T") && f.getKey("/Parent").isDictionary() && depth < 32; ++depth) f = f.getKey("/Parent");
    return f;
}
static QPDFObjectHandle inherited(QPDFObjectHandle w, const char* key) {
    QPDFObjectHandle f = w;
    for (int depth = 0; f.isDictionary() && depth < 32; ++depth, f = f.getKey("/Parent"))
        if (f.hasKey(key)) return f.getKey(key);
    return QPDFObjectHandle::newNull();
}
static int flags(QPDFObjectHandle w) {
    QPDFObjectHandle ff = inherited(w, "/Ff");
    return ff.isInteger() ? ff.getIntValueAsInt() : 0;
}
static void set_flag(QPDFObjectHandle w, int flag, bool on) {
    field(w).replaceKey("/Ff", QPDFObjectHandle::newInteger(on ? flags(w) | flag : flags(w) & ~flag));
}

static int widget_type(QPDFObjectHandle w) {
    std::string ft = pdf_text(inherited(w, "/FT"));
    int ff = flags(w);
    if (ft == "Btn") return ff & FfPushbutton ? PushButton : ff & FfRadio ? RadioButton : CheckBox;
    if (ft == "Tx") return TextField;
    if (ft == "Ch") return ff & FfCombo ? ComboBox : ListBox;
    if (ft == "Sig") return SignatureField;
    return WidgetUnknown;
}

static QPDFObjectHandle acroform(QPDF& q) {
    QPDFObjectHandle form = q.getRoot().getKey("/AcroForm");
    if (!form.isDictionary()) {
        form = q.makeIndirectObject(QPDFObjectHandle::parse("<< /Fields [] /DA (/Helvetica 12 Tf 0 g) >>"));
        q.getRoot().replaceKey("/AcroForm", form);
    }
    if (!sub(form, "/Fields").isArray()) form.replaceKey("/Fields", QPDFObjectHandle::newArray());
    return form;
}

static void erase_item(QPDFObjectHandle array, QPDFObjectHandle item) {
    if (!array.isArray()) return;
    for (int i = array.getArrayNItems() - 1; i >= 0; --i)
        if (array.getArrayItem(i).getObjGen() == item.getObjGen()) array.eraseItem(i);
}

EXPORT Annot* CreateWidget(Doc* d, Page* p, int type) {
    static const char* const ft[] = {"/Btn", "/Btn", "/Btn", "/Tx", "/Ch", "/Ch", "/Sig"};
    static const int ff[] = {FfPushbutton, 0, FfRadio | FfNoToggleToOff, 0, FfCombo, 0, 0};
    static const char* const names[] = {"Button", "CheckBox", "RadioButton", "Text", "ComboBox", "ListBox", "Signature"};
    if (!d->pdf || type < 0 || type > SignatureField) return nullptr;
    QPDFObjectHandle form = acroform(*d->pdf);
    QPDFObjectHandle dict = QPDFObjectHandle::parse("<< /Type /Annot /Subtype /Widget /Rect [0 0 0 0] /F 4 /MK << >> >>");
    dict.replaceKey("/FT", QPDFObjectHandle::newName(ft[type]));
    dict.replaceKey("/Ff", QPDFObjectHandle::newInteger(ff[type]));
    dict.replaceKey("/T", pdf_string(names[type] + std::to_string(sub(form, "/Fields").getArrayNItems() + 1)));
    dict.replaceKey("/DA", QPDFObjectHandle::newString(type == CheckBox || type == RadioButton ? "/ZapfDingbats 0 Tf 0 g" : "/Helvetica 12 Tf 0 g"));
    if (type == CheckBox || type == RadioButton) {
        dict.replaceKey("/V", QPDFObjectHandle::newName("/Off"));
        dict.replaceKey("/AS", QPDFObjectHandle::newName("/Off"));
    }
    QPDFObjectHandle w = annot_put(p->obj, dict);
    sub(form, "/Fields").appendItem(w);
    widget_make_ap(w);
    return new Annot{d, p->obj, w};
}

EXPORT int GetWidgetType(Annot* a) { return widget_type(a->obj); }
EXPORT int GetWidgetFieldFlag(Annot* a) { return flags(a->obj); }
EXPORT void SetWidgetFieldFlag(Annot* a, int flag) { field(a->obj).replaceKey("/Ff", QPDFObjectHandle::newInteger(flag)); }
EXPORT char16_t* GetWidgetFieldName(Annot* a) { return ret_u16(pdf_text(field(a->obj).getKey("/T"))); }
EXPORT void SetWidgetFieldName(Annot* a, const char* name) { field(a->obj).replaceKey("/T", pdf_string(str8(name))); }
EXPORT char16_t* GetWidgetFieldType(Annot* a) { return ret_u16(pdf_text(inherited(a->obj, "/FT"))); }
EXPORT void SetWidgetFieldType(Annot* a, const char* type) { field(a->obj).replaceKey("/FT", QPDFObjectHandle::newName("/" + str8(type))); }
EXPORT char16_t* GetWidgetToolTips(Annot* a) { return ret_u16(pdf_text(inherited(a->obj, "/TU"))); }
EXPORT void SetWidgetToolTips(Annot* a, const char16_t* tips) { field(a->obj).replaceKey("/TU", pdf_string(utf8(tips))); }

// ---- look: /MK (background, border, caption or check character), /BS, the DA colour ----
static QPDFObjectHandle mk(Annot* a) {
    QPDFObjectHandle m = a->obj.getKey("/MK");
    if (!m.isDictionary()) { m = QPDFObjectHandle::newDictionary(); a->obj.replaceKey("/MK", m); }
    return m;
}
EXPORT bool GetWidgetBackgroundRGBColor(Annot* a, float* rgb) { return color_get(a->obj.getKey("/MK"), "/BG", rgb); }
EXPORT bool SetWidgetBackgroundRGBColor(Annot* a, float r, float g, float b) { color_set(mk(a), "/BG", r, g, b); return true; }
EXPORT bool ClearWidgetBackgroundRGBColor(Annot* a) { mk(a).removeKey("/BG"); return true; }
EXPORT bool GetWidgetBorderRGBColor(Annot* a, float* rgb) { return color_get(a->obj.getKey("/MK"), "/BC", rgb); }
EXPORT bool SetWidgetBorderRGBColor(Annot* a, float r, float g, float b) { color_set(mk(a), "/BC", r, g, b); return true; }
EXPORT bool ClearWidgetBorderRGBColor(Annot* a) { mk(a).removeKey("/BC"); return true; }

static const char* const border_styles[] = {"S", "D", "B", "I", "U"};
EXPORT int GetWidgetBorderStyle(Annot* a) {
    std::string s = pdf_text(sub(a->obj.getKey("/BS"), "/S"));
    for (int i = 0; i < 5; ++i)
        if (s == border_styles[i]) return i;
    return 0;
}
EXPORT bool SetWidgetBorderStyle(Annot* a, int style) {
    QPDFObjectHandle bs = a->obj.getKey("/BS");
    if (!bs.isDictionary()) { bs = QPDFObjectHandle::newDictionary(); a->obj.replaceKey("/BS", bs); }
    bs.replaceKey("/S", QPDFObjectHandle::newName(std::string("/") + border_styles[style >= 0 && style < 5 ? style : 0]));
    return true;
}

// C_CHECK_STYLE as ZapfDingbats characters: check, circle, cross, diamond, square, star
static const char check_chars[] = "4l8unH";
EXPORT int GetWidgetCheckStyle(Annot* a) {
    std::string ca = pdf_text(sub(a->obj.getKey("/MK"), "/CA"));
    for (int i = 0; i < 6; ++i)
        if (ca.size() == 1 && ca[0] == check_chars[i]) return i;
    return 0;
}
EXPORT bool SetWidgetCheckStyle(Annot* a, int style) {
    mk(a).replaceKey("/CA", QPDFObjectHandle::newString(std::string(1, check_chars[style >= 0 && style < 6 ? style : 0])));
    return true;
}
EXPORT bool GetWidgetCheckRGBColor(Annot* a, float* rgb) {
    DA da = da_read(a->obj);
    std::copy(da.rgb, da.rgb + 3, rgb);
    return true;
}
EXPORT bool SetWidgetCheckRGBColor(Annot* a, float r, float g, float b) {
    DA da = da_read(a->obj);
    da.rgb[0] = r; da.rgb[1] = g; da.rgb[2] = b;
    da_write(a->obj, da);
    return true;
}

// ---- text field ----
EXPORT char16_t* GetTextFieldContent(Annot* a) { return ret_u16(pdf_text(inherited(a->obj, "/V"))); }
EXPORT bool SetTextFieldContent(Annot* a, const char16_t* text) {
    field(a->obj).replaceKey("/V", pdf_string(utf8(text)));
    return true;
}
EXPORT bool IsMultiLine(Annot* a) { return flags(a->obj) & FfMultiline; }
EXPORT void SetMultiLine(Annot* a, BOOL32 on) { set_flag(a->obj, FfMultiline, on); }
EXPORT bool IsPassword(Annot* a) { return flags(a->obj) & FfPassword; }
EXPORT int GetWidgetTextJustification(Annot* a) {
    QPDFObjectHandle q = inherited(a->obj, "/Q");
    return q.isInteger() ? q.getIntValueAsInt() : 0;
}
EXPORT bool SetWidgetTextJustification(Annot* a, int alignment) {
    field(a->obj).replaceKey("/Q", QPDFObjectHandle::newInteger(alignment < 0 ? 0 : alignment));
    return true;
}

// ---- push button: caption (/MK /CA) and action (/A) ----
EXPORT char16_t* GetButtonTitle(Annot* a) { return ret_u16(pdf_text(sub(a->obj.getKey("/MK"), "/CA"))); }
EXPORT bool SetButtonTitle(Annot* a, const char16_t* title) {
    mk(a).replaceKey("/CA", pdf_string(utf8(title)));
    return true;
}
EXPORT Action* GetButtonAction(Annot* a) {
    QPDFObjectHandle act = a->obj.getKey("/A");
    return act.isDictionary() ? action_new(act) : nullptr;
}
EXPORT bool SetButtonAction(Annot* a, Action* act) {
    if (!act) return false;
    a->obj.replaceKey("/A", act->obj);
    return true;
}

static bool make_ap(QPDFObjectHandle w, const std::string& on);

// ---- check boxes and radio buttons: the on state's name is the export value ----
static std::string on_state(QPDFObjectHandle w) {
    QPDFObjectHandle n = sub(w.getKey("/AP"), "/N");
    if (n.isDictionary())
        for (auto& k : n.getKeys())
            if (k != "/Off") return k.substr(1);
    return "Yes";
}
static bool is_on(QPDFObjectHandle w) { return w.getKey("/AS").isName() && w.getKey("/AS").getName() != "/Off"; }

// Checks or unchecks a button; the other buttons of its field (a radio group) go off.
static bool check(Annot* a, bool on) {
    QPDFObjectHandle f = field(a->obj), kids = f.getKey("/Kids");
    std::string name = "/" + on_state(a->obj);
    if (!on && !is_on(a->obj)) return true;
    f.replaceKey("/V", QPDFObjectHandle::newName(on ? name : "/Off"));
    if (kids.isArray())
        for (auto& k : kids.getArrayAsVector()) k.replaceKey("/AS", QPDFObjectHandle::newName("/Off"));
    a->obj.replaceKey("/AS", QPDFObjectHandle::newName(on ? name : "/Off"));
    return true;
}
EXPORT bool GetCheckBoxIsChecked(Annot* a) { return is_on(a->obj); }
EXPORT bool SetCheckBoxIsChecked(Annot* a, BOOL32 on) { return check(a, on); }
EXPORT bool GetRadioButtonIsChecked(Annot* a) { return is_on(a->obj); }
EXPORT bool SetRadioButtonIsChecked(Annot* a, BOOL32 on) { return check(a, on); }

EXPORT char16_t* GetWidgetExportValue(Annot* a) { return ret_u16(on_state(a->obj)); }
EXPORT void SetWidgetExportValue(Annot* a, const char16_t* value) {
    std::string v = utf8(value);
    if (v.empty()) return;
    bool on = is_on(a->obj);
    make_ap(a->obj, v);
    if (on) check(a, true);
}

// A radio button's group is the field it belongs to: the buttons are its kids, it holds the value.
EXPORT char16_t* GetRdBtnGroupName(Annot* a) { return GetWidgetFieldName(a); }
EXPORT bool SetRdBtnGroupName(Annot* a, const char16_t* groupName) {
    std::string name = utf8(groupName);
    QPDFObjectHandle w = a->obj, form = acroform(*a->doc->pdf), fields = sub(form, "/Fields"), group = QPDFObjectHandle::newNull();
    if (name.empty() || widget_type(w) != RadioButton) return false;
    for (auto& f : fields.getArrayAsVector())
        if (pdf_text(f.getKey("/T")) == name && f.getKey("/Kids").isArray() && f.getObjGen() != w.getObjGen()) group = f;
    if (group.isNull()) {
        group = a->doc->pdf->makeIndirectObject(QPDFObjectHandle::parse("<< /FT /Btn /Kids [] /V /Off >>"));
        group.replaceKey("/T", pdf_string(name));
        group.replaceKey("/Ff", QPDFObjectHandle::newInteger(flags(w)));
        fields.appendItem(group);
    }
    QPDFObjectHandle old = w.getKey("/Parent");
    erase_item(fields, w);
    if (old.isDictionary()) {
        erase_item(sub(old, "/Kids"), w);
        if (sub(old, "/Kids").getArrayNItems() == 0) erase_item(fields, old);
    }
    for (const char* key : {"/T", "/FT", "/Ff", "/V"}) w.removeKey(key);
    w.replaceKey("/Parent", group);
    group.getKey("/Kids").appendItem(w);
    if (is_on(w)) check(a, true);
    return true;
}

// ---- combo and list boxes: /Opt items [export display], the value /V and the selected indexes /I ----
struct WidgetItem_Cpp { const char16_t* values; const char16_t* strings; };
static std::deque<std::u16string> item_strings;  // the items' strings, kept until the next call that lists them

static std::vector<std::pair<std::string, std::string>> items(QPDFObjectHandle w) {
    std::vector<std::pair<std::string, std::string>> out;
    QPDFObjectHandle opt = inherited(w, "/Opt");
    if (!opt.isArray()) return out;
    for (auto& o : opt.getArrayAsVector()) {
        if (o.isArray() && o.getArrayNItems() >= 2) out.push_back({pdf_text(o.getArrayItem(0)), pdf_text(o.getArrayItem(1))});
        else out.push_back({pdf_text(o), pdf_text(o)});
    }
    return out;
}
static int selected(QPDFObjectHandle w) {
    QPDFObjectHandle v = inherited(w, "/V");
    if (v.isArray() && v.getArrayNItems()) v = v.getArrayItem(0);
    auto list = items(w);
    for (size_t i = 0; i < list.size(); ++i)
        if (v.isString() && list[i].first == pdf_text(v)) return (int)i;
    return -1;
}
static WidgetItem_Cpp keep(const std::pair<std::string, std::string>& item) {
    item_strings.push_back(utf16(item.first));
    const char16_t* value = item_strings.back().c_str();
    item_strings.push_back(utf16(item.second));
    return {value, item_strings.back().c_str()};
}

EXPORT int GetItemsCount(Annot* a) { return (int)items(a->obj).size(); }
EXPORT void GetWidgetItems(Annot* a, WidgetItem_Cpp* out) {
    item_strings.clear();
    for (auto& item : items(a->obj)) *out++ = keep(item);
}
EXPORT void GetItemsSelectedItem(Annot* a, WidgetItem_Cpp* out) {
    item_strings.clear();
    int i = selected(a->obj);
    *out = i < 0 ? WidgetItem_Cpp{nullptr, nullptr} : keep(items(a->obj)[i]);
}
EXPORT bool SetItemsSelectedIndex(Annot* a, int index) {
    auto list = items(a->obj);
    if (index < 0 || index >= (int)list.size()) return false;
    QPDFObjectHandle f = field(a->obj);
    f.replaceKey("/V", pdf_string(list[index].first));
    f.replaceKey("/I", QPDFObjectHandle::newArray({QPDFObjectHandle::newInteger(index)}));
    return true;
}
EXPORT bool AddOptionItem(Annot* a, int index, const char16_t* value, const char16_t* text) {
    QPDFObjectHandle f = field(a->obj), opt = inherited(a->obj, "/Opt");
    if (!opt.isArray()) { opt = QPDFObjectHandle::newArray(); f.replaceKey("/Opt", opt); }
    QPDFObjectHandle item = QPDFObjectHandle::newArray({pdf_string(utf8(value)), pdf_string(utf8(text))});
    if (index < 0 || index >= opt.getArrayNItems()) opt.appendItem(item);
    else opt.insertItem(index, item);
    return true;
}
EXPORT bool RemoveOptionItem(Annot* a, int index) {
    QPDFObjectHandle opt = inherited(a->obj, "/Opt");
    if (!opt.isArray() || index < 0 || index >= opt.getArrayNItems()) return false;
    if (selected(a->obj) == index) { field(a->obj).removeKey("/V"); field(a->obj).removeKey("/I"); }
    opt.eraseItem(index);
    return true;
}
EXPORT bool IsMultiSelectListBox(Annot* a) { return flags(a->obj) & FfMultiSelect; }

// ---- reset and appearance ----
EXPORT bool ResetForm(Annot* a) {
    QPDFObjectHandle f = field(a->obj), dv = inherited(a->obj, "/DV"), kids = f.getKey("/Kids");
    f.removeKey("/I");
    if (dv.isNull()) f.removeKey("/V");
    else f.replaceKey("/V", dv);
    int type = widget_type(a->obj);
    if (type == CheckBox || type == RadioButton) {
        std::vector<QPDFObjectHandle> buttons = kids.isArray() ? kids.getArrayAsVector() : std::vector<QPDFObjectHandle>{a->obj};
        for (auto& b : buttons)
            b.replaceKey("/AS", QPDFObjectHandle::newName(dv.isName() && dv.getName() == "/" + on_state(b) ? dv.getName() : "/Off"));
    }
    return widget_make_ap(a->obj);
}

EXPORT bool UpdateFormAp(Annot* a) { return widget_make_ap(a->obj); }

static std::string num(double v) { return QUtil::double_to_string(v, 3); }

static QPDFObjectHandle form_xobject(QPDFObjectHandle w, const std::string& content, QPDFObjectHandle res, const Box& b) {
    QPDFObjectHandle s = QPDFObjectHandle::newStream(w.getOwningQPDF(), content);
    s.replaceDict(QPDFObjectHandle::parse("<< /Type /XObject /Subtype /Form >>"));
    s.getDict().replaceKey("/BBox", number_array({b.llx, b.lly, b.urx, b.ury}));
    s.getDict().replaceKey("/Resources", res);
    return s;
}

bool widget_make_ap(QPDFObjectHandle w) { return make_ap(w, on_state(w)); }

// The look of a widget; check boxes and radio buttons get an `on` state and an /Off state.
static bool make_ap(QPDFObjectHandle w, const std::string& on) {
    QPDF& q = *w.getOwningQPDF();
    std::vector<double> r = numbers(w.getKey("/Rect"));
    if (r.size() != 4) return false;
    Box b = {std::min(r[0], r[2]), std::min(r[1], r[3]), std::max(r[0], r[2]), std::max(r[1], r[3])};
    QPDFObjectHandle m = w.getKey("/MK");
    float bg[3], bc[3];
    double bw = sub(w.getKey("/BS"), "/W").isNumber() ? sub(w.getKey("/BS"), "/W").getNumericValue() : 1;
    std::string frame;
    if (color_get(m, "/BG", bg)) frame += num(bg[0]) + " " + num(bg[1]) + " " + num(bg[2]) + " rg " + num(b.llx) + " " + num(b.lly) + " " + num(b.urx - b.llx) + " " + num(b.ury - b.lly) + " re f\n";
    if (color_get(m, "/BC", bc) && bw > 0)
        frame += num(bw) + " w " + num(bc[0]) + " " + num(bc[1]) + " " + num(bc[2]) + " RG " + num(b.llx + bw / 2) + " " + num(b.lly + bw / 2) + " " +
                 num(b.urx - b.llx - bw) + " " + num(b.ury - b.lly - bw) + " re S\n";
    DA da = da_read(w);
    int type = widget_type(w);
    QPDFObjectHandle res = QPDFObjectHandle::parse("<< /Font << >> >>");
    res.getKey("/Font").replaceKey("/F0", std_font(q, type == CheckBox || type == RadioButton ? "ZapfDingbats" : da.font));
    double size = da.size > 0 ? da.size : std::max(4.0, (b.ury - b.lly) * 0.7);
    da.size = (float)size;
    QPDFObjectHandle ap = QPDFObjectHandle::newDictionary();
    if (type == CheckBox || type == RadioButton) {
        std::string mark = pdf_text(sub(m, "/CA"));
        if (mark.size() != 1) mark = type == RadioButton ? "l" : "4";
        QPDFObjectHandle states = QPDFObjectHandle::newDictionary();
        std::string glyph = ap_text("/F0", da, (b.llx + b.urx - size * 0.75) / 2, (b.lly + b.ury - size * 0.7) / 2, mark);
        states.replaceKey("/" + on, form_xobject(w, frame + glyph, res, b));
        states.replaceKey("/Off", form_xobject(w, frame, res, b));
        ap.replaceKey("/N", states);
        if (!w.getKey("/AS").isName()) w.replaceKey("/AS", QPDFObjectHandle::newName("/Off"));
    } else {
        std::vector<std::string> lines;
        if (type == PushButton) lines.push_back(pdf_text(sub(m, "/CA")));
        else if (type == TextField) {
            std::string v = pdf_text(inherited(w, "/V"));
            if (flags(w) & FfPassword) v = std::string(decode8(v).size(), '*');
            std::istringstream in(v);
            for (std::string line; std::getline(in, line);) lines.push_back(line);
        } else if (type == ComboBox) {
            int i = selected(w);
            if (i >= 0) lines.push_back(items(w)[i].second);
        } else if (type == ListBox)
            for (auto& item : items(w)) lines.push_back(item.second);
        QPDFObjectHandle qv = inherited(w, "/Q");
        int align = type == PushButton ? 1 : qv.isInteger() ? qv.getIntValueAsInt() : 0;
        std::string text;
        for (size_t i = 0; i < lines.size(); ++i) {
            double tw = text_width(lines[i], size), x = align == 1 ? (b.llx + b.urx - tw) / 2 : align == 2 ? b.urx - bw - 2 - tw : b.llx + bw + 2;
            double y = lines.size() == 1 && type != ListBox ? (b.lly + b.ury - size * 0.7) / 2 : b.ury - bw - 2 - size * (i + 1);
            text += ap_text("/F0", da, x, y, lines[i]);
        }
        ap.replaceKey("/N", form_xobject(w, frame + text, res, b));
    }
    w.replaceKey("/AP", ap);
    return true;
}
