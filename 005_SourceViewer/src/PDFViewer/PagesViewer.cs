using GalleFen.Export;
using GalleFen.NativeMethod;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFAnnotation.Measure;
using GalleFen.PDFAnnotation.Signature;
using GalleFen.PDFCommand;
using GalleFen.PDFDocument.Undo;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using GalleFen.PDFPage.Edit.UI;
using GalleFen.Tool;
using MiveVo.AnnotEvent;
using MiveVo.Core.Message;
using MiveVo.Helper;
using MiveVo.Widget;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MiveVo.PdfViewer
{
    internal partial class PagesViewer : Panel, IScrollInfo
    {
        
    }
}
