// Stand-in for the native PDF engine GalleFen.dll: measurement of line, polyline and polygon annotations (the /Measure
// dictionary: scale and number format; lengths and areas computed from the annotation's points) and the size of a text.
#include "common.h"
#include <cmath>
#include <numeric>
#include <sstream>

struct MeasureInfo_Cpp {
    double factor;
    char16_t *unit, *decimalSymbol, *thousandSymbol, *display;
    int precision;
    char16_t *unitPrefix, *unitSuffix, *unitPosition;
    float rulerBase;
    char16_t* rulerBaseUnit;
    float rulerTranslate;
    char16_t* rulerTranslateUnit;
    int captionType;
};
enum { CaptionNone, CaptionArea, CaptionLength };
enum { DistanceMeasure, PerimeterMeasure, AreaMeasure };

// The measure of an annotation: its /Measure dictionary, a rectilinear measure (/R the scale text, /X the number
// format: /U unit, /C points to unit, /F display, /D precision, /RD /RT separators, /PS /SS around the unit, /O its
// position). Values with no PDF key: /GFRuler [base baseUnit translate translateUnit], /GFCaption, /GFLabel.
struct Measure {
    QPDFObjectHandle annot;
    int type;
};

static QPDFObjectHandle measure_dict(Measure* m) { return m->annot.getKey("/Measure"); }
static QPDFObjectHandle number_format(Measure* m) { return measure_dict(m).getKey("/X").getArrayItem(0); }

static double num(QPDFObjectHandle h, double fallback = 0) { return h.isNumber() ? h.getNumericValue() : fallback; }

static void write_scale(Measure* m, double factor, float base, const std::string& baseUnit, float translate,
                        const std::string& unit) {
    QPDFObjectHandle md = measure_dict(m), nf = number_format(m);
    md.replaceKey("/R", pdf_string(QUtil::double_to_string(base, 4, true) + " " + baseUnit + " = " +
                                   QUtil::double_to_string(translate, 4, true) + " " + unit));
    md.replaceKey("/GFRuler", QPDFObjectHandle::newArray({QPDFObjectHandle::newReal(base, 6), pdf_string(baseUnit),
                                                          QPDFObjectHandle::newReal(translate, 6), pdf_string(unit)}));
    nf.replaceKey("/U", pdf_string(unit));
    nf.replaceKey("/C", QPDFObjectHandle::newReal(factor * translate / (base != 0 ? base : 1), 12));
}

EXPORT Measure* InitMeasure(Annot* a, int type) {
    if (!a || !a->obj.isDictionary()) return nullptr;
    Measure* m = new Measure{a->obj, type};
    if (!number_format(m).isDictionary()) {
        a->obj.replaceKey("/Measure", QPDFObjectHandle::parse(
            "<< /Type /Measure /Subtype /RL /X [<< /Type /NumberFormat /F /D /D 100 /RD (.) /RT () /PS ( ) /SS () /O /S >>]"
            " /GFCaption " + std::to_string(type == AreaMeasure ? CaptionArea : CaptionLength) + " >>"));
        write_scale(m, 0.035277777777777776, 1, "cm", 1, "cm");
    }
    return m;
}

EXPORT void ReleaseMeasure(Measure* m) { delete m; }

EXPORT void SetLabel(Measure* m, const char16_t* label) { measure_dict(m).replaceKey("/GFLabel", pdf_string(utf8(label))); }
EXPORT char16_t* GetLabel(Measure* m) { return ret_u16(pdf_text(measure_dict(m).getKey("/GFLabel"))); }
EXPORT char16_t* GetMeasureScale(Measure* m) { return ret_u16(pdf_text(measure_dict(m).getKey("/R"))); }

// Points to the units of the scale's left side.
static double points_to(const std::string& unit) {
    static const std::pair<const char*, double> units[] = {
        {"pt", 1}, {"cm", 0.035277777777777776}, {"in", 0.013888888888888888}, {"mm", 0.35277777777777775},
        {"m", 0.00035277777777777776}, {"km", 0.0000003527777777777778}, {"ft", 0.001157407361111111},
        {"yd", 0.00038580249999999993}, {"mi", 2.1916666666666668e-7}};
    for (auto& u : units)
        if (unit == u.first) return u.second;
    return 1;
}

EXPORT void SetMeasureScale(Measure* m, float base, const char16_t* baseUnit, float translate, const char16_t* translateUnit) {
    write_scale(m, points_to(utf8(baseUnit)), base, utf8(baseUnit), translate, utf8(translateUnit));
}

EXPORT void SetMeasureInfo(Measure* m, MeasureInfo_Cpp info) {
    QPDFObjectHandle nf = number_format(m);
    write_scale(m, info.factor, info.rulerBase, utf8(info.rulerBaseUnit), info.rulerTranslate, utf8(info.rulerTranslateUnit));
    nf.replaceKey("/U", pdf_string(utf8(info.unit)));
    nf.replaceKey("/F", QPDFObjectHandle::newName("/" + utf8(info.display)));
    nf.replaceKey("/D", QPDFObjectHandle::newInteger(info.precision));
    nf.replaceKey("/RD", pdf_string(utf8(info.decimalSymbol)));
    nf.replaceKey("/RT", pdf_string(utf8(info.thousandSymbol)));
    nf.replaceKey("/PS", pdf_string(utf8(info.unitPrefix)));
    nf.replaceKey("/SS", pdf_string(utf8(info.unitSuffix)));
    nf.replaceKey("/O", QPDFObjectHandle::newName("/" + utf8(info.unitPosition)));
    measure_dict(m).replaceKey("/GFCaption", QPDFObjectHandle::newInteger(info.captionType));
}

EXPORT void GetMeasureInfo(Measure* m, MeasureInfo_Cpp* info) {
    QPDFObjectHandle md = measure_dict(m), nf = number_format(m), ruler = md.getKey("/GFRuler");
    info->rulerBase = (float)num(ruler.getArrayItem(0), 1);
    info->rulerBaseUnit = ret_u16(pdf_text(ruler.getArrayItem(1)));
    info->rulerTranslate = (float)num(ruler.getArrayItem(2), 1);
    info->rulerTranslateUnit = ret_u16(pdf_text(ruler.getArrayItem(3)));
    info->factor = num(nf.getKey("/C")) * info->rulerBase / (info->rulerTranslate != 0 ? info->rulerTranslate : 1);
    info->unit = ret_u16(pdf_text(nf.getKey("/U")));
    info->display = ret_u16(pdf_text(nf.getKey("/F")));
    info->precision = (int)num(nf.getKey("/D"), 100);
    info->decimalSymbol = ret_u16(pdf_text(nf.getKey("/RD")));
    info->thousandSymbol = ret_u16(pdf_text(nf.getKey("/RT")));
    info->unitPrefix = ret_u16(pdf_text(nf.getKey("/PS")));
    info->unitSuffix = ret_u16(pdf_text(nf.getKey("/SS")));
    info->unitPosition = ret_u16(pdf_text(nf.getKey("/O")));
    info->captionType = (int)num(md.getKey("/GFCaption"));
}

// Length (the segments between the points, closed for a polygon) or area (of the polygon the points make), in the
// unit of the number format.
EXPORT double GetMeasurementResults(Measure* m, int type) {
    std::vector<double> v;
    std::string sub = pdf_text(m->annot.getKey("/Subtype"));
    QPDFObjectHandle pts = m->annot.getKey(sub == "Line" ? "/L" : "/Vertices");
    for (int i = 0; pts.isArray() && i < pts.getArrayNItems(); ++i) v.push_back(num(pts.getArrayItem(i)));
    size_t n = v.size() / 2;
    double c = num(number_format(m).getKey("/C"), 1), length = 0, area = 0;
    for (size_t i = 0; i + 1 < n || (sub == "Polygon" && n > 2 && i < n); ++i) {
        size_t j = (i + 1) % n;
        length += std::hypot(v[2 * j] - v[2 * i], v[2 * j + 1] - v[2 * i + 1]);
        area += v[2 * i] * v[2 * j + 1] - v[2 * j] * v[2 * i + 1];
    }
    if (n > 2) area += sub == "Polygon" ? 0 : v[2 * (n - 1)] * v[1] - v[0] * v[2 * (n - 1) + 1];
    if (type == CaptionLength) return length * c;
    if (type == CaptionArea) return n > 2 ? std::fabs(area) / 2 * c * c : 0;
    return 0;
}

// The measure as the number format shows it: precision (decimals, or the denominator of a fraction display /F /F, reduced),
// separators, unit before or after.
static std::string format_value(Measure* m) {
    QPDFObjectHandle nf = number_format(m);
    bool area = m->type == AreaMeasure, fraction = pdf_text(nf.getKey("/F")) == "F";
    double value = GetMeasurementResults(m, area ? CaptionArea : CaptionLength);
    int decimals = 0, d = std::max(1, (int)num(nf.getKey("/D"), 100));
    for (int p = d; p >= 10; p /= 10) ++decimals;
    long long parts = std::llround(value * (fraction ? d : 1)), rest = fraction ? parts % d : 0, g = std::gcd(rest, (long long)d);
    std::string digits = fraction ? std::to_string(parts / d) : decimals ? QUtil::double_to_string(value, decimals, false) : std::to_string(parts);
    std::string whole = digits.substr(0, digits.find('.'));
    std::string frac = digits.find('.') == std::string::npos ? "" : digits.substr(digits.find('.') + 1);
    std::string text;
    for (size_t i = 0; i < whole.size(); ++i) {
        if (i && (whole.size() - i) % 3 == 0 && isdigit((unsigned char)whole[i - 1])) text += pdf_text(nf.getKey("/RT"));
        text += whole[i];
    }
    if (!frac.empty()) text += pdf_text(nf.getKey("/RD")) + frac;
    if (rest) text = (text == "0" ? "" : text + " ") + std::to_string(rest / g) + "/" + std::to_string(d / g);
    std::string unit = pdf_text(nf.getKey("/PS")) + pdf_text(nf.getKey("/U")) + (area ? "\xC2\xB2" : "") + pdf_text(nf.getKey("/SS"));
    return pdf_text(nf.getKey("/O")) == "P" ? unit + text : text + unit;
}

// The marshaller frees whatever *value holds after the call.
EXPORT bool GetFormatValue(Measure* m, char16_t** value) {
    *value = ret_u16(format_value(m));
    return true;
}

// The annotation shows its measure: the caption text becomes its contents, its intent a dimension.
EXPORT bool UpdateAnnotMeasure(Measure* m) {
    std::string sub = pdf_text(m->annot.getKey("/Subtype")), label = pdf_text(measure_dict(m).getKey("/GFLabel"));
    m->annot.replaceKey("/Contents", pdf_string(label.empty() ? format_value(m) : label + " " + format_value(m)));
    m->annot.replaceKey("/IT", QPDFObjectHandle::newName(sub == "Line" ? "/LineDimension" : sub == "Polygon" ? "/PolygonDimension" : "/PolyLineDimension"));
    if (sub == "Line") m->annot.replaceKey("/Cap", QPDFObjectHandle::newBool(true));
    return true;
}

// Leader lines of a line annotation: /LL length, /LLO offset, /LLE extension
static bool set_number(Measure* m, const char* key, float value) {
    m->annot.replaceKey(key, QPDFObjectHandle::newReal(value, 4));
    return true;
}
EXPORT bool SetLeadLength(Measure* m, float v) { return set_number(m, "/LL", v); }
EXPORT bool SetLeadOffset(Measure* m, float v) { return set_number(m, "/LLO", v); }
EXPORT bool SetLeadExtension(Measure* m, float v) { return set_number(m, "/LLE", v); }
EXPORT float GetLeadLength(Measure* m) { return (float)num(m->annot.getKey("/LL")); }
EXPORT float GetLeadOffset(Measure* m) { return (float)num(m->annot.getKey("/LLO")); }
EXPORT float GetLeadExtension(Measure* m) { return (float)num(m->annot.getKey("/LLE")); }

// The box a text takes at a font size, in the stand-in's text geometry (glyphs half as wide as the size).
EXPORT void GetTextContentRect(Doc*, Page*, float fontSize, const char16_t* fontName, const char16_t* text, CRect* rect) {
    std::stringstream lines(utf8(text));
    std::string line;
    size_t count = 0, widest = 0;
    while (std::getline(lines, line)) {
        ++count;
        widest = std::max(widest, decode8(line).size());
    }
    *rect = {0, 0, float(widest * fontSize * 0.5), float(count * fontSize)};
}
