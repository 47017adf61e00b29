using GalleFen.NativeMethod;
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using GalleFen.PDFPage;
using GalleFen.PDFPage.Edit;
using GalleFen.Tool;
using MiveVo.AnnotEvent;
using MiveVo.Helper;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MiveVo.PdfViewer
{
    internal partial class PagesViewer : Panel, IScrollInfo
    {
        
    }
}
