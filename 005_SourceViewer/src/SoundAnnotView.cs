/*
 * Shows a sound annotation as a bitmap of the core annotation's rendered appearance, and lets its
 * sound data be extracted to a temporary file and opened. The bitmap is built on the first draw
 * and rebuilt whenever the zoom changes, then stretched over PaintRect with a nearly invisible
 * cover rectangle on top. The temporary file is extracted at most once per view: Play and
 * GetAnnotEventArgs both go through GetSoundTempFile, which keeps the resulting path in
 * soundFilePath. Updates handle only the lock state and the author.
 */
using System;
using System.Diagnostics;
using System.IO;

    using MiveVo.AnnotEvent;
using MiveVo.Tools;
using GalleFen.PDFAnnotation;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

    namespace MiveVo {
    class SoundAnnotView : AnnotVisualRect {
        private BitmapImage image;
        private SolidColorBrush CoverBrush;
        /// <summary>
        /// Empty until the sound is extracted; once it is set, extraction is not tried again for
        /// this view.
        /// </summary>
        private String soundFilePath = "";

        public SoundAnnotView(CPDFAnnotation AnnotCore, int AnnotIndex) : base(AnnotCore, AnnotIndex) {
            // White at alpha 1 of 255, drawn over the image without visibly changing it.
            CoverBrush = new SolidColorBrush(Color.FromArgb(0x01, 0xFF, 0xFF, 0xFF));
        }

        protected override void DrawRaw() {
            if (image == null) {
                GetSoundAnnotImage();
            }
            DrawContext?.DrawImage(image, Helpers.GetDpiUnrelatedRect(PaintRect));
            DrawContext?.DrawRectangle(CoverBrush, null, Helpers.GetDpiUnrelatedRect(PaintRect));
        }

        private void GetSoundAnnotImage()
        {
            // The bitmap is rendered at twice the zoomed size and at least 1 pixel each way: a 20
            // by 10 area at zoom 1.5 gives 60 by 30.
            int drawWidth = (int)((ClientRect.Width) * CurrentZoom) * 2;
            drawWidth = drawWidth < 1 ? 1 : drawWidth ;
            int drawHeight = (int)((ClientRect.Height) * CurrentZoom) * 2;
            drawHeight = drawHeight < 1 ? 1 : drawHeight;
            Rect drawRect = new Rect(0, 0, drawWidth, drawHeight);
            // Rotating by the page's quarter-turns swaps width and height for 90 and 270 degrees;
            // only the resulting size is used, to match the unrotated appearance the core renders.
            Matrix m = new Matrix();
            m.RotateAt(-90 * AnnotCore.Page.Rotation, (PaintRect.Left + PaintRect.Right) / 2, (PaintRect.Top + PaintRect.Bottom) / 2);
            drawRect.Transform(m);

            byte[] buf = new byte[((int)drawRect.Width) * ((int)drawRect.Height) * 4];
            AnnotCore.RenderAnnot((int)drawRect.Width, (int)drawRect.Height, buf);

            var bitmap = new WriteableBitmap((int)drawRect.Width, (int)drawRect.Height, Helpers.Dpi, Helpers.Dpi, PixelFormats.Bgra32, null);
            bitmap.WritePixels(
                new Int32Rect(0, 0, (int)drawRect.Width, (int)drawRect.Height),
                buf,
                ((int)drawRect.Width) * 4,
                0
            );
            // The finished image is turned by the page rotation so it lines up with the displayed
            // page.
            image = CommonTools.RotateImage(bitmap, (System.Windows.Media.Imaging.Rotation)AnnotCore.Page.Rotation);


        }
        public override void ArrangeZoom(double zoom) {
            // Rebuilds only when the zoom actually changes, so repeated calls with the same value
            // do not re-render.
            if (zoom != CurrentZoom) {
                base.ArrangeZoom(zoom);
                GetSoundAnnotImage();
            }
        }

        protected override void DrawActive() {
            RectangleGeometry RectGeom = new RectangleGeometry();
            // Called first because the frame below is built from mLeft, mUp, mRight and mDown.
            CalcVisualBound();
            AnnotEditRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
            RectGeom.Rect = Helpers.GetDpiUnrelatedRect(AnnotEditRect);

            DrawContext?.DrawGeometry(null, ActivePen, RectGeom);
        }

        private void GetSoundTempFile() {
            // Failures are swallowed, and callers check File.Exists before using the path.
            try {
                if (String.IsNullOrEmpty(soundFilePath) && (this.AnnotCore as CPDFSoundAnnotation).HasSoundSource()) {
                    string tempPath = Path.GetTempPath();
                    // Cuts the temp folder path at its last backslash, which drops the trailing
                    // separator.
                    tempPath = tempPath.Substring(0, tempPath.LastIndexOf("\\"));
                    // A GUID in N format, 32 hex digits without hyphens, serves as the file name;
                    // LoadSoundSource returns the final path, which replaces it.
                    soundFilePath = Guid.NewGuid().ToString("N");
                    soundFilePath = (this.AnnotCore as CPDFSoundAnnotation).LoadSoundSource(tempPath, soundFilePath);
                }
            } catch (Exception) {

            }
        }

        internal void Play() {
            try {
                GetSoundTempFile();
                if (File.Exists(soundFilePath)) {
                    // Hands the extracted file to Process.Start; any error there is ignored as
                    // well.
                    Process.Start(soundFilePath);
                }
            } catch (Exception) {

            }
        }

        public override AnnotHandlerEventArgs GetAnnotEventArgs() {
            SoundAnnotArgs args = new SoundAnnotArgs();
            CPDFSoundAnnotation AnnotCore = this.AnnotCore as CPDFSoundAnnotation;
            args.AnnotVisual = this;
            args.ClientRect = ClientRect;
            args.AnnotIndex = AnnotIndex;
            args.PageIndex = PageIndex;
            args.CreateTime = AnnotCore.GetCreationDate();
            args.UpdateTime = AnnotCore.GetModifyDate();
            args.Author = AnnotCore.GetAuthor();
            args.Content = AnnotCore.GetContent();
            args.Locked = AnnotCore.GetIsLocked();
            // Reading the arguments extracts the sound file as a side effect, and SoundFilePath is
            // set only when that file exists.
            GetSoundTempFile();
            if (File.Exists(soundFilePath)) {
                args.SoundFilePath = soundFilePath; 
            }
            return args;
        }

        internal override void UpdateAnnotInternal(AnnotHandlerEventArgs Args) {
            CPDFSoundAnnotation AnnotCore = this.AnnotCore as CPDFSoundAnnotation;
            SoundAnnotArgs args = Args as SoundAnnotArgs;

            // The lock state goes to the view and to the core whether or not IsNeedSave is set.
            if (args.ChangedAttribList.Contains(AnnotAttrib.Locked)) {
                AnnotLocked = args.Locked;
                AnnotCore.SetIsLocked(args.Locked);
            }

            if (args.ChangedAttribList.Contains(AnnotAttrib.Author)) {
                this.AnnotCore.SetAuthor(args.Author);
            }

            if (args.IsNeedSave) {
                AnnotCore.UpdateAp();
                this.AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());// 标注属性修改后需要更新修改时间，否则不会重绘
            }

            if (args.IsNeedDraw) {
                OpenDraw();
                Draw();
                CloseDraw();
            }
        }
    }
}
