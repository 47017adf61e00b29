using System.Collections.Generic;
using System.Linq;
using GalleFen.Import;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFDocument;
using GalleFen.PDFDocument.Action;
using GalleFen.PDFPage;
using Xunit;
using static GalleFen.PDFAnnotation.Form.C_WIDGET_TYPE;

namespace GalleFen.Desk.Tests
{
    public class WidgetTests
    {
        private static T Create<T>(CPDFPage page, C_WIDGET_TYPE type, float top) where T : CPDFWidget
        {
            var widget = (T)page.CreateWidget(type);
            widget.SetRect(new CRect(72, top, 200, top + 20));
            return widget;
        }

        [Fact]
        public void ButtonsAndTextFieldKeepTheirValues()
        {
            CPDFPage page = AnnotationTests.Open(out CPDFDocument document, "form");
            var button = Create<CPDFPushButtonWidget>(page, WIDGET_PUSHBUTTON, 100);
            button.SetButtonTitle("Open");
            var uri = new CPDFUriAction();
            uri.SetUri("https://example.com/form");
            button.SetButtonAction(uri);
            var box = Create<CPDFCheckBoxWidget>(page, WIDGET_CHECKBOX, 140);
            box.SetExportValue("Agree");
            box.SetChecked(true);
            var first = Create<CPDFRadioButtonWidget>(page, WIDGET_RADIOBUTTON, 180);
            var second = Create<CPDFRadioButtonWidget>(page, WIDGET_RADIOBUTTON, 220);
            first.SetGroupName("size");
            second.SetGroupName("size");
            first.SetExportValue("Small");
            second.SetExportValue("Large");
            first.SetChecked(true);
            second.SetChecked(true);
            Assert.False(first.IsChecked());
            var field = Create<CPDFTextWidget>(page, WIDGET_TEXTFIELD, 260);
            field.SetText("line one\nline two");
            field.SetMultiLine(true);
            field.SetJustification(C_TEXT_ALIGNMENT.ALIGNMENT_RIGHT);
            field.SetFieldFlag(field.GetFieldFlag() | (1 << 13));
            Assert.True(field.UpdateFormAp());

            List<CPDFAnnotation> back = AnnotationTests.Annots(document);
            var buttonBack = (CPDFPushButtonWidget)back[0];
            Assert.Equal("Open", buttonBack.GetButtonTitle());
            Assert.Equal("https://example.com/form", ((CPDFUriAction)buttonBack.GetButtonAction()).GetUri());
            var boxBack = (CPDFCheckBoxWidget)back[1];
            Assert.True(boxBack.IsChecked() && boxBack.GetExportValue() == "Agree");
            var firstBack = (CPDFRadioButtonWidget)back[2];
            var secondBack = (CPDFRadioButtonWidget)back[3];
            Assert.True(!firstBack.IsChecked() && secondBack.IsChecked());
            Assert.Equal(new[] { "size", "size", "Small", "Large" },
                         new[] { firstBack.GetGroupName(), secondBack.GetGroupName(), firstBack.GetExportValue(), secondBack.GetExportValue() });
            firstBack.SetChecked(true);
            Assert.False(secondBack.IsChecked());
            var fieldBack = (CPDFTextWidget)back[4];
            Assert.Equal(new object[] { "line one\nline two", true, true, C_TEXT_ALIGNMENT.ALIGNMENT_RIGHT },
                         new object[] { fieldBack.Text, fieldBack.IsMultiLine, fieldBack.IsPassword, fieldBack.Alignment });
        }

        [Fact]
        public void ChoicesFieldPropertiesAndReset()
        {
            CPDFPage page = AnnotationTests.Open(out CPDFDocument document, "form");
            foreach (CPDFWidgetItems box in new CPDFWidgetItems[] {
                Create<CPDFComboBoxWidget>(page, WIDGET_COMBOBOX, 100), Create<CPDFListBoxWidget>(page, WIDGET_LISTBOX, 140) })
            {
                box.AddOptionItem(-1, "v1", "One");
                box.AddOptionItem(-1, "v2", "Two");
                box.AddOptionItem(0, "v0", "Zero");
                Assert.True(box.RemoveOptionItem(1) && box.SelectItem(1));
                Assert.False(box.SelectItem(2));
            }
            var field = Create<CPDFTextWidget>(page, WIDGET_TEXTFIELD, 180);
            field.SetFieldName("email");
            field.SetIsReadOnly(true);
            field.SetWidgetBgRGBColor(new byte[] { 240, 240, 255 });
            field.SetWidgetBorderRGBColor(new byte[] { 0, 0, 128 });
            field.SetWidgetBorderStyle(C_BORDER_STYLE.BS_DASHDED);
            Assert.True(field.SetText("typed") && field.ResetForm());
            Create<CPDFSignatureWidget>(page, WIDGET_SIGNATUREFIELDS, 220).SetFieldName("sign here");

            List<CPDFAnnotation> back = AnnotationTests.Annots(document);
            Assert.IsType<CPDFComboBoxWidget>(back[0]);
            foreach (CPDFWidgetItems box in back.Take(2).Cast<CPDFWidgetItems>())
            {
                Assert.Equal(new[] { "v0", "v2", "Zero", "Two" }, box.LoadWidgetItems().Select(item => item.Value).Concat(box.LoadWidgetItems().Select(item => item.Text)));
                Assert.Equal("Two", box.GetSelectedItem().Text);
            }
            var fieldBack = (CPDFTextWidget)back[2];
            Assert.True(fieldBack.GetFieldName() == "email" && fieldBack.GetIsReadOnly() && fieldBack.Text == "");
            byte[] bg = null, border = null;
            Assert.True(fieldBack.GetWidgetBgRGBColor(ref bg) && fieldBack.GetWidgetBorderRGBColor(ref border));
            Assert.Equal(new object[] { new byte[] { 240, 240, 255 }, new byte[] { 0, 0, 128 }, C_BORDER_STYLE.BS_DASHDED },
                         new object[] { bg, border, fieldBack.GetWidgetBorderStyle() });
            Assert.Equal("sign here", ((CPDFSignatureWidget)back[3]).GetFieldName());
        }
    }
}
