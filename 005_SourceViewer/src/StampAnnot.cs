using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalleFen.PDFAnnotation;
using MiveVo.AnnotEvent;
using MiveVo.Tools;

namespace MiveVo
{
    /// <summary>
    /// Visual of a stamp annotation: its appearance, moved and resized as a rect
    /// </summary>
    internal class StampAnnot : AnnotVisualRect
    {
        private BitmapImage image;
        private SolidColorBrush CoverBrush = new SolidColorBrush(Color.FromArgb(0x01, 0xFF, 0xFF, 0xFF));

        public StampAnnot(CPDFAnnotation annot, int annotIndex) : base(annot, annotIndex)
        {
        }

        protected override void DrawRaw()
        {
            if (image == null)
            {
                GetStampImage();
            }
            DrawContext?.DrawImage(image, Helpers.GetDpiUnrelatedRect(PaintRect));
            DrawContext?.DrawRectangle(CoverBrush, null, Helpers.GetDpiUnrelatedRect(PaintRect));
        }

        private void GetStampImage()
        {
            int drawWidth = System.Math.Max(1, (int)(ClientRect.Width * CurrentZoom));
            int drawHeight = System.Math.Max(1, (int)(ClientRect.Height * CurrentZoom));
            Rect drawRect = new Rect(0, 0, drawWidth, drawHeight);
            Matrix m = new Matrix();
            m.RotateAt(-90 * AnnotCore.Page.Rotation, drawRect.Width / 2, drawRect.Height / 2);
            drawRect.Transform(m);

            byte[] buf = new byte[(int)drawRect.Width * (int)drawRect.Height * 4];
            AnnotCore.RenderAnnot((int)drawRect.Width, (int)drawRect.Height, buf);
            WriteableBitmap bitmap = new WriteableBitmap((int)drawRect.Width, (int)drawRect.Height, Helpers.Dpi, Helpers.Dpi, PixelFormats.Bgra32, null);
            bitmap.WritePixels(new Int32Rect(0, 0, (int)drawRect.Width, (int)drawRect.Height), buf, (int)drawRect.Width * 4, 0);
            image = CommonTools.RotateImage(bitmap, (Rotation)AnnotCore.Page.Rotation);
        }

        public override void ArrangeZoom(double zoom)
        {
            if (zoom != CurrentZoom)
            {
                base.ArrangeZoom(zoom);
                image = null;
            }
        }

        internal override bool SaveChangeInternal(double CurrentZoom)
        {
            bool ret = base.SaveChangeInternal(CurrentZoom);
            if (ret)
            {
                image = null;
            }
            return ret;
        }

        public override AnnotHandlerEventArgs GetAnnotEventArgs()
        {
            StampAnnotArgs args = new StampAnnotArgs();
            args.Opacity = AnnotCore.GetTransparency() / 255.0;
            args.AnnotVisual = this;
            args.ClientRect = ClientRect;
            args.AnnotIndex = AnnotIndex;
            args.PageIndex = PageIndex;
            args.CreateTime = AnnotCore.GetCreationDate();
            args.UpdateTime = AnnotCore.GetModifyDate();
            args.Author = AnnotCore.GetAuthor();
            args.Content = AnnotCore.GetContent();
            args.Locked = AnnotCore.GetIsLocked();
            return args;
        }

        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs Args)
        {
            StampAnnotArgs args = Args as StampAnnotArgs;
            if (args == null)
            {
                return;
            }
            if (args.IsNeedSave)
            {
                if (args.ChangedAttribList.Contains(AnnotAttrib.Transparency))
                {
                    AnnotCore.SetTransparency((byte)(args.Opacity * 255));
                }
                if (args.ChangedAttribList.Contains(AnnotAttrib.NoteText) && args.Content != null)
                {
                    AnnotCore.SetContent(args.Content);
                }
                if (args.ChangedAttribList.Contains(AnnotAttrib.Author))
                {
                    AnnotCore.SetAuthor(args.Author);
                }
                AnnotCore.UpdateAp();
                AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
            }
            if (args.ChangedAttribList.Contains(AnnotAttrib.Locked))
            {
                AnnotLocked = args.Locked;
                AnnotCore.SetIsLocked(args.Locked);
            }
            if (args.IsNeedDraw)
            {
                image = null;
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }

        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            return new Dictionary<AnnotAttrib, object>
            {
                { AnnotAttrib.Transparency, AnnotCore.GetTransparency() / 255.0 },
                { AnnotAttrib.NoteText, AnnotCore.GetContent() },
                { AnnotAttrib.Locked, AnnotCore.GetIsLocked() },
                { AnnotAttrib.Author, AnnotCore.GetAuthor() }
            };
        }
    }
}
