using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFDocument;
using GalleFen.PDFDocument.Action;
using GalleFen.PDFPage;
using Xunit;
using static GalleFen.PDFAnnotation.C_ANNOTATION_TYPE;
using static GalleFen.PDFAnnotation.Form.C_WIDGET_TYPE;

namespace GalleFen.Desk.Tests
{
    public class AnnotationTests
    {
        internal static CPDFPage Open(out CPDFDocument document, params string[] texts)
        {
            Licensed.Grant();
            document = CPDFDocument.InitWithFilePath(TestPdf.Write(texts));
            return document.PageAtIndex(0);
        }

        internal static List<CPDFAnnotation> Annots(CPDFDocument document) => Reopen(document).PageAtIndex(0).GetAnnotations();

        internal static CPDFDocument Reopen(CPDFDocument document)
        {
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.WriteToFilePath(path));
            document.Release();
            return CPDFDocument.InitWithFilePath(path);
        }

        [Fact]
        public void CommonPropertiesSurviveSaveAndReopen()
        {
            CPDFPage page = Open(out CPDFDocument document, "page");
            var square = (CPDFSquareAnnotation)page.CreateAnnot(C_ANNOTATION_SQUARE);
            square.SetRect(new CRect(100, 300, 200, 200));
            square.SetIsHidden(true);
            square.SetIsReadOnly(true);
            square.SetIsLocked(true);
            square.SetBorderWidth(3);
            square.SetTransparency(128);
            square.SetContent("remark");
            square.SetAuthor("Ann");
            square.SetCreationDate("D:20240102");
            square.SetModifyDate("D:20240506");
            square.SetTextAttribute(new CTextAttribute { FontName = "Courier", FontSize = 9, FontColor = new byte[] { 255, 0, 0 } });
            square.UpdateAp();

            CPDFPage reopened = Reopen(document).PageAtIndex(0);
            CPDFAnnotation back = reopened.GetAnnotations()[0];
            CRect rect = back.GetRect();
            Assert.Equal(new[] { 100f, 200f, 200f, 300f }, new[] { rect.left, rect.top, rect.right, rect.bottom });
            Assert.True(back.GetIsHidden() && back.GetIsReadOnly() && back.GetIsLocked());
            Assert.Equal(new object[] { 3f, (byte)128, "remark", "Ann", "D:20240102", "D:20240506" },
                         new object[] { back.GetBorderWidth(), back.GetTransparency(), back.GetContent(), back.GetAuthor(), back.GetCreationDate(), back.GetModifyDate() });
            CTextAttribute font = back.GetTextAttribute();
            Assert.Equal(new object[] { "Courier", 9f, new byte[] { 255, 0, 0 } }, new object[] { font.FontName, font.FontSize, font.FontColor });

            Assert.True(back.RemoveAnnot());
            Assert.Equal(0, reopened.GetAnnotCount());
        }

        [Fact]
        public void AnnotationsAndWidgetsNeedTheirLicence()
        {
            CPDFPage page = Open(out CPDFDocument document, "page");
            CPDFAnnotation annot = page.CreateAnnot(C_ANNOTATION_INK);
            Licensed.Grant(false);
            Assert.Null(page.CreateAnnot(C_ANNOTATION_SQUARE) ?? page.CreateWidget(WIDGET_TEXTFIELD));
            Assert.False(annot.RemoveAnnot());
            Licensed.Grant();
        }

        [Fact]
        public void ShapesKeepPointsColoursWidthAndDash()
        {
            CPDFPage page = Open(out CPDFDocument document, "page");
            foreach (C_ANNOTATION_TYPE type in new[] { C_ANNOTATION_SQUARE, C_ANNOTATION_CIRCLE })
            {
                var shape = (CPDFCircleAnnotation)page.CreateAnnot(type);
                shape.SetRect(new CRect(50, 150, 150, 100));
                shape.SetLineColor(new byte[] { 0, 0, 255 });
                shape.SetBgColor(new byte[] { 255, 255, 0 });
                shape.SetLineWidth(2);
                shape.SetBorderStyle(C_BORDER_STYLE.BS_DASHDED, new float[] { 3, 2 });
                shape.UpdateAp();
            }
            var line = (CPDFLineAnnotation)page.CreateAnnot(C_ANNOTATION_LINE);
            line.SetLinePoints(new CPoint(50, 50), new CPoint(150, 100));
            line.SetLineType(C_LINE_TYPE.LINETYPE_ARROW, C_LINE_TYPE.LINETYPE_CIRCLE);
            var triangle = new List<CPoint> { new CPoint(10, 10), new CPoint(60, 10), new CPoint(35, 50) };
            var polygon = (CPDFPolygonAnnotation)page.CreateAnnot(C_ANNOTATION_POLYGON);
            polygon.SetPoints(triangle);
            polygon.SetBgColor(new byte[] { 0, 255, 0 });
            var polyline = (CPDFPolylineAnnotation)page.CreateAnnot(C_ANNOTATION_POLYLINE);
            polyline.SetPoints(triangle);

            List<CPDFAnnotation> back = Annots(document);
            Assert.IsType<CPDFSquareAnnotation>(back[0]);
            foreach (CPDFCircleAnnotation shape in new[] { back[0], back[1] })
            {
                Assert.Equal(new object[] { new byte[] { 0, 0, 255 }, true, new byte[] { 255, 255, 0 }, 2f, C_BORDER_STYLE.BS_DASHDED, new float[] { 3, 2 } },
                             new object[] { shape.LineColor, shape.HasBgColor, shape.BgColor, shape.LineWidth, shape.BorderStyle, shape.Dash });
            }
            var lineBack = (CPDFLineAnnotation)back[2];
            Assert.Equal(new object[] { 150f, 100f, C_LINE_TYPE.LINETYPE_ARROW, C_LINE_TYPE.LINETYPE_CIRCLE },
                         new object[] { lineBack.Points[1].x, lineBack.Points[1].y, lineBack.HeadLineType, lineBack.TailLineType });
            var polygonBack = (CPDFPolygonAnnotation)back[3];
            Assert.Equal(3, polygonBack.Points.Count);
            Assert.Equal(35, polygonBack.Points[2].x);
            Assert.Equal(new byte[] { 0, 255, 0 }, polygonBack.BgColor);
            Assert.Equal(50, ((CPDFPolylineAnnotation)back[4]).Points[2].y);
        }

        [Fact]
        public void NoteFreeTextStampInkAndLinkKeepTheirProperties()
        {
            CPDFPage page = Open(out CPDFDocument document, "one", "two");
            var ink = (CPDFInkAnnotation)page.CreateAnnot(C_ANNOTATION_INK);
            ink.SetThickness(4);
            Assert.True(ink.SetInkPath(new List<List<CPoint>> {
                new List<CPoint> { new CPoint(10, 10), new CPoint(20, 30), new CPoint(40, 35) },
                new List<CPoint> { new CPoint(100, 100), new CPoint(120, 90) } }));
            var uri = new CPDFUriAction();
            uri.SetUri("https://example.com/");
            var link = (CPDFLinkAnnotation)page.CreateAnnot(C_ANNOTATION_LINK);
            link.SetLinkAction(uri);
            // the link's own action set again stays usable
            Assert.True(link.SetLinkAction(link.GetLinkAction()));
            Assert.Equal("https://example.com/", ((CPDFUriAction)link.GetLinkAction()).GetUri());
            var goTo = (CPDFLinkAnnotation)page.CreateAnnot(C_ANNOTATION_LINK);
            goTo.SetDestination(document, new CPDFDestination { PageIndex = 1, Position_X = 10, Position_Y = 700, Zoom = 1 });
            var note = (CPDFTextAnnotation)page.CreateAnnot(C_ANNOTATION_TEXT);
            note.SetColor(new byte[] { 255, 200, 0 });
            note.SetTransparency(200);
            var text = (CPDFFreeTextAnnotation)page.CreateAnnot(C_ANNOTATION_FREETEXT);
            text.SetRect(new CRect(100, 100, 300, 150));
            text.SetFreetextDa(new CTextAttribute { FontName = "Times-Bold", FontSize = 14, FontColor = new byte[] { 0, 0, 255 } });
            text.SetFreetextAlignment(C_TEXT_ALIGNMENT.ALIGNMENT_CENTER);
            text.SetContent("Hello note");
            text.SetBgColor(new byte[] { 230, 230, 230 });
            var standard = (CPDFStampAnnotation)page.CreateAnnot(C_ANNOTATION_STAMP);
            standard.SetRect(new CRect(50, 50, 60, 60));
            standard.SetStandardStamp("Approved", 0);
            var textStamp = (CPDFStampAnnotation)page.CreateAnnot(C_ANNOTATION_STAMP);
            textStamp.SetTextStamp("CHECKED", "2024-01-02", C_TEXTSTAMP_SHAPE.TEXTSTAMP_LEFT_TRIANGLE, C_TEXTSTAMP_COLOR.TEXTSTAMP_GREEN, 0);
            var image = (CPDFStampAnnotation)page.CreateAnnot(C_ANNOTATION_STAMP);
            image.SetRect(new CRect(200, 200, 240, 240));
            image.SetImageStamp(new byte[] { 0, 0, 255, 255, 0, 255, 0, 128 }, 2, 1, 0);

            CPDFDocument reopened = Reopen(document);
            List<CPDFAnnotation> back = reopened.PageAtIndex(0).GetAnnotations();
            var inkBack = (CPDFInkAnnotation)back[0];
            Assert.Equal(new object[] { 2, 3, 30f, 4f }, new object[] { inkBack.InkPath.Count, inkBack.InkPath[0].Count, inkBack.InkPath[0][1].y, inkBack.Thickness });
            Assert.Equal("https://example.com/", ((CPDFUriAction)((CPDFLinkAnnotation)back[1]).GetLinkAction()).GetUri());
            CPDFDestination dest = ((CPDFLinkAnnotation)back[2]).GetDestination(reopened);
            Assert.Equal(new[] { 1f, 700f }, new[] { dest.PageIndex, dest.Position_Y });
            var noteBack = (CPDFTextAnnotation)back[3];
            Assert.Equal(new object[] { new byte[] { 255, 200, 0 }, (byte)200 }, new object[] { noteBack.Color, noteBack.Transparency });
            var t = (CPDFFreeTextAnnotation)back[4];
            Assert.Equal(new object[] { "Hello note", "Times-Bold", 14f, new byte[] { 0, 0, 255 }, C_TEXT_ALIGNMENT.ALIGNMENT_CENTER, new byte[] { 230, 230, 230 } },
                         new object[] { t.Content, t.FreeTextDa.FontName, t.FreeTextDa.FontSize, t.FreeTextDa.FontColor, t.Alignment, t.BgColor });
            var standardBack = (CPDFStampAnnotation)back[5];
            Assert.Equal(new object[] { C_STAMP_TYPE.STANDARD_STAMP, "Approved" }, new object[] { standardBack.GetStampType(), standardBack.GetStandardStamp() });
            var textBack = (CPDFStampAnnotation)back[6];
            Assert.Equal(C_STAMP_TYPE.TEXT_STAMP, textBack.GetStampType());
            string content = "", date = "";
            var shape = C_TEXTSTAMP_SHAPE.TEXTSTAMP_NONE;
            var color = C_TEXTSTAMP_COLOR.TEXTSTAMP_WHITE;
            Assert.True(textBack.GetTextStamp(ref content, ref date, ref shape, ref color));
            Assert.Equal(new object[] { "CHECKED", "2024-01-02", C_TEXTSTAMP_SHAPE.TEXTSTAMP_LEFT_TRIANGLE, C_TEXTSTAMP_COLOR.TEXTSTAMP_GREEN },
                         new object[] { content, date, shape, color });
            Assert.Equal(C_STAMP_TYPE.IMAGE_STAMP, ((CPDFStampAnnotation)back[7]).GetStampType());
            Assert.Equal(40, back[7].GetRect().width());
        }

        [Fact]
        public void MarkupKeepsQuadsColourAndTransparency()
        {
            CPDFPage page = Open(out CPDFDocument document, "page");
            var types = new[] { C_ANNOTATION_HIGHLIGHT, C_ANNOTATION_UNDERLINE,
                                C_ANNOTATION_STRIKEOUT, C_ANNOTATION_SQUIGGLY };
            foreach (C_ANNOTATION_TYPE type in types)
            {
                var markup = (CPDFMarkupAnnotation)page.CreateAnnot(type);
                markup.SetQuardRects(new List<CRect> { new CRect(150, 84, 234, 70), new CRect(72, 104, 120, 90) });
                markup.SetColor(new byte[] { 255, 0, 128 });
                markup.SetTransparency(100);
                markup.UpdateAp();
            }

            List<CPDFAnnotation> back = Annots(document);
            for (int i = 0; i < types.Length; i++)
            {
                var markup = (CPDFMarkupAnnotation)back[i];
                CRect second = markup.QuardRects[1];
                Assert.Equal(new object[] { types[i], 2, 72f, 104f, 120f, 90f, new byte[] { 255, 0, 128 }, (byte)100, 72f, 70f, 234f, 104f },
                             new object[] { markup.Type, markup.QuardRects.Count, second.left, second.top, second.right, second.bottom, markup.Color, markup.Transparency,
                                            markup.Rect.left, markup.Rect.top, markup.Rect.right, markup.Rect.bottom });
            }
        }

        [Fact]
        public void SoundMovieAndRichMediaReadBack()
        {
            var sound = (CPDFSoundAnnotation)Open(out CPDFDocument document, "page").CreateAnnot(C_ANNOTATION_SOUND);
            Assert.False(sound.HasSoundSource());
            string xfdf = TestPdf.TempPath(".xfdf");
            File.WriteAllText(xfdf, "<xfdf xmlns=\"http://ns.adobe.com/xfdf/\"><annots>" +
                "<sound page=\"0\" rect=\"10,10,30,30\" rate=\"8000\" channels=\"1\" bits=\"8\" encoding=\"Raw\">" +
                "<data MODE=\"raw\" encoding=\"hex\" length=\"4\">80FF8000</data></sound></annots></xfdf>");
            Assert.True(document.ImportAnnotationFromXFDFPath(xfdf, Path.GetTempPath()));

            var soundBack = (CPDFSoundAnnotation)Annots(document)[1];
            Assert.True(soundBack.HasSoundSource());
            string wav = soundBack.LoadSoundSource(Path.GetTempPath(), Path.GetRandomFileName());
            byte[] bytes = File.ReadAllBytes(wav);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(bytes, 0, 4));
            Assert.Equal(new byte[] { 0x80, 0xFF, 0x80, 0x00 }, new[] { bytes[44], bytes[45], bytes[46], bytes[47] });

            // a movie (by URL) and a rich media annotation (embedded file) added to the test file
            string path = TestPdf.Write("page");
            string pdf = File.ReadAllText(path).Replace("/Contents 5 0 R >>", "/Contents 5 0 R /Annots [6 0 R 7 0 R] >>");
            File.WriteAllText(path, pdf.Insert(pdf.IndexOf("\nxref") + 1,
                "6 0 obj << /Type /Annot /Subtype /Movie /Rect [0 0 9 9] /Movie << /F << /FS /URL /F (https://example.com/clip.mp4) >> >> >> endobj\n" +
                "7 0 obj << /Type /Annot /Subtype /RichMedia /Rect [0 0 9 9] /RichMediaContent << /Assets << /Names [(clip.mp4) " +
                "<< /Type /Filespec /F (clip.mp4) /EF << /F 8 0 R >> >>] >> >> >> endobj\n" +
                "8 0 obj << /Type /EmbeddedFile /Length 5 >>\nstream\nmovie\nendstream\nendobj\n"));

            List<CPDFAnnotation> media = CPDFDocument.InitWithFilePath(path).PageAtIndex(0).GetAnnotations();
            var movie = (CPDFMovieAnnotation)media[0];
            Assert.Equal(new object[] { C_MEDIASOURCE_TYPE.MEDIA_SRC_TYPE_URL, "https://example.com/clip.mp4" }, new object[] { movie.GetMediaSrcType(), movie.GetRichMediaUrl() });
            var rich = (CPDFMovieAnnotation)media[1];
            Assert.Equal(C_MEDIASOURCE_TYPE.MEDIA_SRC_TYPE_STREAM, rich.GetMediaSrcType());
            string file = rich.LoadRichMediaSource(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.EndsWith(".mp4", file);
            Assert.Equal("movie", File.ReadAllText(file));
        }

        [Fact]
        public void RedactionRemovesTheTextUnderIt()
        {
            Open(out CPDFDocument document, "keep SECRET keep", "keep SECRET keep", "keep SECRET keep");
            // "keep " is 5 glyphs of 6 points from x = 72: SECRET spans 102..138 on the line at y = 72 (page space)
            var over = new CRect(101, 76, 139, 62);
            for (int i = 0; i < 3; i++)
            {
                var redact = (CPDFRedactAnnotation)document.PageAtIndex(i).CreateAnnot(C_ANNOTATION_REDACT);
                redact.SetQuardRects(new List<CRect> { over });
                redact.SetOverlayText("XX");
                redact.SetFillColor(new byte[] { 0, 0, 0 });
                redact.SetOutlineColor(new byte[] { 255, 0, 0 });
                redact.SetTextDa(new CTextAttribute { FontName = "Helvetica", FontSize = 10, FontColor = new byte[] { 255, 255, 255 } });
            }
            document = Reopen(document);
            var back = (CPDFRedactAnnotation)document.PageAtIndex(0).GetAnnotations()[0];
            Assert.Equal(new object[] { "XX", new byte[] { 255, 0, 0 }, new byte[] { 0, 0, 0 }, new byte[] { 255, 255, 255 } },
                         new object[] { back.OverlayText, back.OutlineColor, back.FillColor, back.TextDa.FontColor });

            Assert.True(back.ApplyRedaction());
            Assert.True(document.PageAtIndex(1).ApplyRedaction());
            Assert.True(document.ApplyRedaction());
            CPDFDocument redacted = Reopen(document);
            for (int i = 0; i < 3; i++)
            {
                string text = redacted.PageAtIndex(i).GetString();
                Assert.True(text.StartsWith("keep") && !text.Contains("SECRET"), text);
                Assert.Equal(0, redacted.PageAtIndex(i).GetAnnotCount());
            }
        }

        // A page drawing `content` with the form /Fm (showing `form`) and the image /Im (4x1 grey samples ABCD), redacted over
        // 101..139 x 62..76 (page space) as above; the streams of the saved file, inflated.
        private static string RedactedStreams(string content, string form = "q Q")
        {
            Licensed.Grant();
            string path = TestPdf.Write("x");
            string pdf = File.ReadAllText(path).Replace("/F1 3 0 R >>", "/F1 3 0 R >> /XObject << /Fm 6 0 R /Im 7 0 R >>")
                .Replace("/Length 32 >>\nstream\nBT /F1 12 Tf 72 720 Td (x) Tj ET", "/Length " + content.Length + " >>\nstream\n" + content);
            File.WriteAllText(path, pdf.Insert(pdf.IndexOf("\nxref") + 1,
                "6 0 obj << /Subtype /Form /BBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Length " + form.Length + " >>\nstream\n" + form +
                "\nendstream endobj\n7 0 obj << /Subtype /Image /Width 4 /Height 1 /ColorSpace /DeviceGray /BitsPerComponent 8 /Length 4 >>\nstream\nABCD\nendstream endobj\n"));
            CPDFDocument document = CPDFDocument.InitWithFilePath(path);
            var redact = (CPDFRedactAnnotation)document.PageAtIndex(0).CreateAnnot(C_ANNOTATION_REDACT);
            redact.SetQuardRects(new List<CRect> { new CRect(101, 76, 139, 62) });
            Assert.True(redact.ApplyRedaction());
            Assert.True(document.WriteToFilePath(path = TestPdf.TempPath(".pdf")));
            Encoding latin1 = Encoding.GetEncoding(28591);
            var streams = new StringBuilder();
            foreach (Match m in Regex.Matches(latin1.GetString(File.ReadAllBytes(path)), "stream\r?\n(.*?)endstream", RegexOptions.Singleline))
                using (var z = new DeflateStream(new MemoryStream(latin1.GetBytes(m.Groups[1].Value), 2, m.Groups[1].Length - 2), CompressionMode.Decompress))
                    streams.Append(new StreamReader(z, latin1).ReadToEnd());
            return streams.ToString();
        }

        [Fact]
        public void RedactionRemovesTheTextOfAFormUnderIt()
        {
            string streams = RedactedStreams("/Fm Do", "BT /F1 12 Tf 72 720 Td (keep SECRET keep) Tj ET");
            Assert.True(streams.Contains("keep") && !streams.Contains("SECRET"), streams);
        }

        [Fact]
        public void RedactionRemovesTextPlacedThroughTheMatrix()
        {
            string streams = RedactedStreams("q 1 0 0 1 0 -100 cm BT /F1 12 Tf 72 820 Td (keep SECRET keep) Tj ET Q");
            Assert.True(streams.Contains("keep") && !streams.Contains("SECRET"), streams);
        }

        [Fact]
        public void RedactionBlanksTheImageSamplesUnderIt()
        {
            string streams = RedactedStreams("q 100 0 0 20 72 710 cm /Im Do Q");
            Assert.True(streams.Contains("A\0\0D") && !streams.Contains("ABCD"), streams);
        }

        [Fact]
        public void XfdfBringsAnnotationsToAnotherDocument()
        {
            CPDFPage page = Open(out CPDFDocument document, "one", "two");
            var square = (CPDFSquareAnnotation)document.PageAtIndex(1).CreateAnnot(C_ANNOTATION_SQUARE);
            square.SetRect(new CRect(10, 60, 110, 10));
            square.SetLineColor(new byte[] { 255, 0, 0 });
            square.SetContent("a <square> & more");
            square.SetIsLocked(true);
            ((CPDFHighlightAnnotation)page.CreateAnnot(C_ANNOTATION_HIGHLIGHT)).SetQuardRects(new List<CRect> { new CRect(72, 84, 150, 70) });
            ((CPDFInkAnnotation)page.CreateAnnot(C_ANNOTATION_INK)).SetInkPath(new List<List<CPoint>> { new List<CPoint> { new CPoint(1, 2), new CPoint(3, 4) } });
            ((CPDFFreeTextAnnotation)page.CreateAnnot(C_ANNOTATION_FREETEXT)).SetContent("free");
            string xfdf = TestPdf.TempPath(".xfdf");
            Assert.True(document.ExportAnnotationToXFDFPath(xfdf, Path.GetTempPath()));

            CPDFDocument other = CPDFDocument.InitWithFilePath(TestPdf.Write("other one", "other two"));
            Assert.True(other.ImportAnnotationFromXFDFPath(xfdf, Path.GetTempPath()));
            other = Reopen(other);
            List<CPDFAnnotation> first = other.PageAtIndex(0).GetAnnotations();
            Assert.Equal(3, first.Count);
            Assert.Equal(84, ((CPDFHighlightAnnotation)first[0]).QuardRects[0].top);
            Assert.Equal(4, ((CPDFInkAnnotation)first[1]).InkPath[0][1].y);
            Assert.Equal("free", ((CPDFFreeTextAnnotation)first[2]).Content);
            var squareBack = (CPDFSquareAnnotation)other.PageAtIndex(1).GetAnnotations()[0];
            Assert.Equal(new object[] { new byte[] { 255, 0, 0 }, "a <square> & more", true, 60f },
                         new object[] { squareBack.LineColor, squareBack.GetContent(), squareBack.GetIsLocked(), squareBack.Rect.bottom });
        }

        [Fact]
        public void XfdfKeepsLinkActions()
        {
            // "chapter" names page 1 in the source and page 2 in the other file: the GoTo keeps the name, not the page
            string Chaptered(int page, string annots)
            {
                string path = TestPdf.Write("one", "two");
                File.WriteAllText(path, File.ReadAllText(path).Replace("/Pages 2 0 R >>", "/Pages 2 0 R /Dests << /chapter [" + (4 + 2 * page) + " 0 R /Fit] >> >>")
                                                              .Replace("/Contents 5 0 R >>", "/Contents 5 0 R /Annots [" + annots + "] >>"));
                return path;
            }
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(Chaptered(0,
                "<< /Type /Annot /Subtype /Link /Rect [0 0 9 9] /A << /S /GoTo /D /chapter >> >> " +
                "<< /Type /Annot /Subtype /Link /Rect [0 0 9 9] /A << /S /Named /N /NextPage >> >> " +
                "<< /Type /Annot /Subtype /Link /Rect [0 0 9 9] /A << /S /GoToR /F (far.pdf) /D [1 /XYZ 10 20 0] >> >>"));
            string xfdf = TestPdf.TempPath(".xfdf");
            Assert.True(document.ExportAnnotationToXFDFPath(xfdf, Path.GetTempPath()));

            CPDFDocument other = CPDFDocument.InitWithFilePath(Chaptered(1, ""));
            Assert.True(other.ImportAnnotationFromXFDFPath(xfdf, Path.GetTempPath()));
            other = Reopen(other);
            List<CPDFAnnotation> links = other.PageAtIndex(0).GetAnnotations();
            var goTo = (CPDFGoToAction)((CPDFLinkAnnotation)links[0]).GetLinkAction();
            var named = (CPDFNamedAction)((CPDFLinkAnnotation)links[1]).GetLinkAction();
            var remote = (CPDFGoToRAction)((CPDFLinkAnnotation)links[2]).GetLinkAction();
            CPDFDestination far = remote.GetDestination(other);
            Assert.Equal(new object[] { 1, "NextPage", "far.pdf", 1, 10f, 20f },
                         new object[] { goTo.GetDestination(other).PageIndex, named.GetName(), remote.GetFileSpec(), far.PageIndex, far.Position_X, far.Position_Y });
        }

        [Fact]
        public void FlattenedCopyHasNoAnnotationsLeft()
        {
            var square = (CPDFSquareAnnotation)Open(out CPDFDocument document, "one", "two").CreateAnnot(C_ANNOTATION_SQUARE);
            square.SetRect(new CRect(10, 60, 110, 10));
            var field = (CPDFTextWidget)document.PageAtIndex(1).CreateWidget(WIDGET_TEXTFIELD);
            field.SetRect(new CRect(10, 60, 110, 10));
            field.SetText("typed");
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.WriteFlattenToFilePath(path));

            CPDFDocument flat = CPDFDocument.InitWithFilePath(path);
            Assert.Equal(0, flat.PageAtIndex(0).GetAnnotCount() + flat.PageAtIndex(1).GetAnnotCount());
            Assert.Equal("one", flat.PageAtIndex(0).GetString());
        }
    }
}
