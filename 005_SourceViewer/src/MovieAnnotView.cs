/*
 * Shows a PDF movie annotation as a bitmap of its normal appearance and opens its media outside
 * the viewer. The bitmap is rendered on the first draw and again whenever the zoom changes. Its
 * size is capped at 500 pixels per side or the viewport, and it is rotated to match the page. Play
 * resolves the media path once and caches it in videoPath. A URL source opens only if it is an
 * absolute http or https address, and a stream source is written to a temp file and opened only if
 * that file exists.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalleFen.PDFAnnotation;
using MiveVo.PdfViewer;
using MiveVo.Tools;

namespace MiveVo
{
  internal class MovieAnnotView : VisualElement
  {
    /// <summary>
    /// An empty value means the path is not yet resolved; Play fills it on its first call.
    /// </summary>
    string videoPath = "";

    BitmapImage image;
    C_MEDIASOURCE_TYPE mediaType;
    public MovieAnnotView(CPDFAnnotation AnnotCore, int AnnotIndex): base(AnnotCore,AnnotIndex)
    {
      mediaType = (AnnotCore as CPDFMovieAnnotation).GetMediaSrcType();
    }
    protected override void DrawRaw()
    {
      if (image == null)
      {
        GetMovieAnnotImage();
      }
      DrawContext?.DrawImage(image, Helpers.GetDpiUnrelatedRect(PaintRect));
    }

    void GetMovieAnnotImage()
    {
      PagesViewer pageView = VisualParent as PagesViewer;
      // Default cap on bitmap size, lowered further to the viewport size when the parent is a
      // PagesViewer.
      int targetWidth1 = 500;
      int targetHwight1 = 500;
      if (pageView != null)
      {
        targetWidth1 = (int)Math.Min(pageView.ViewportWidth, targetWidth1);
        targetHwight1 = (int)Math.Min(pageView.ViewportHeight, targetHwight1);
      }
      int curWidth = (int)(ClientRect.Width * CurrentZoom);
      // Clamping to 1 keeps the later divisions finite and the pixel buffer non-empty.
      curWidth = curWidth < 1 ? 1 : curWidth;
      int curHeight = (int)(ClientRect.Height * CurrentZoom);
      curHeight = curHeight < 1 ? 1 : curHeight;
      // The scale never exceeds 1, so the bitmap only shrinks. For example, a 200x100 rect at zoom
      // 4 gives 800x400, and scale min(500/800, 500/400, 1) = 0.625 yields 500x250.
      double scale = Math.Min(Math.Min((double)targetWidth1 / curWidth, (double)targetHwight1 / curHeight), 1);
      curWidth = (int)(scale * curWidth);
      curHeight = (int)(scale * curHeight);
      Rect rect;
      rect = new Rect(0, 0, curWidth, curHeight);
      Matrix mtx = new Matrix();
      mtx.RotateAt(-90 * AnnotCore.Page.Rotation, (PaintRect.Left + PaintRect.Right) / 2.0, (PaintRect.Top + PaintRect.Bottom) / 2.0);
      rect.Transform(mtx);//rotate the rect
      // 4 bytes per pixel matches the Bgra32 format and the stride of width*4 used in WritePixels.
      byte[] dataBuffer = new byte[(int)rect.Width * (int)rect.Height * 4];
      AnnotCore.RenderAnnot((int)rect.Width, (int)rect.Height, dataBuffer, CPDFAppearanceType.Normal);
      WriteableBitmap _imageSource = new WriteableBitmap((int)rect.Width, (int)rect.Height, Helpers.Dpi, Helpers.Dpi, PixelFormats.Bgra32, null);
      _imageSource.WritePixels(new Int32Rect(0, 0, (int)rect.Width, (int)rect.Height), dataBuffer, (int)rect.Width * 4, 0);
      image = CommonTools.RotateImage(_imageSource, (Rotation)AnnotCore.Page.Rotation);
    }

    public override void ArrangeZoom(double zoom)
    {
      // Skipping equal zooms avoids re-rendering the bitmap when nothing changed.
      if (zoom != CurrentZoom)
      {
        base.ArrangeZoom(zoom);
        GetMovieAnnotImage();
      }
    }

    internal void Play()
    {
      // Any exception from resolving or launching the media is caught and discarded, so Play never
      // throws to its caller.
      try
      {
        if (string.IsNullOrEmpty(videoPath))
        {
          switch (mediaType)
          {
            case C_MEDIASOURCE_TYPE.MEDIA_SRC_TYPE_URL:
              videoPath = (AnnotCore as CPDFMovieAnnotation).GetRichMediaUrl();
              break;
            case C_MEDIASOURCE_TYPE.MEDIA_SRC_TYPE_STREAM:
              string sTempPath = System.IO.Path.GetTempPath();
              // Cutting at the last backslash removes the trailing separator that GetTempPath
              // returns on Windows.
              sTempPath = sTempPath.Substring(0, sTempPath.LastIndexOf("\\"));
              // The "N" format gives 32 hex digits with no hyphens, so each extraction gets its
              // own file name.
              string fileName = Guid.NewGuid().ToString("N");
              videoPath = (AnnotCore as CPDFMovieAnnotation).LoadRichMediaSource(sTempPath, fileName);
              break;
            default:
              // A non-empty marker stops the path from being resolved again; neither launch branch
              // below acts on it.
              videoPath = "Unknown";
              break;
          }
        }
        switch (mediaType)
        {
          case C_MEDIASOURCE_TYPE.MEDIA_SRC_TYPE_URL:
            Uri videoUri;
            if (Uri.TryCreate(videoPath, UriKind.Absolute, out videoUri)
              && (videoUri.Scheme == Uri.UriSchemeHttp || videoUri.Scheme == Uri.UriSchemeHttps))
            {
              System.Diagnostics.Process.Start(videoUri.AbsoluteUri);
            }
            break;
          case C_MEDIASOURCE_TYPE.MEDIA_SRC_TYPE_STREAM:
            if (File.Exists(videoPath))
            {
              System.Diagnostics.Process.Start(videoPath);
            }
            break;
        }
      }
      catch (Exception)
      {
      }
    }
  }
}
