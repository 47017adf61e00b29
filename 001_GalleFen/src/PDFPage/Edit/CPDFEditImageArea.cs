using GalleFen.Import;
using GalleFen.NativeMethod;
using System;
using System.Drawing;
using System.IO;
using System.Windows;
namespace GalleFen.PDFPage.Edit
{
    // CPDFEditImageArea represents an image area in a page. In normal editing mode, the application can only read attributes of CPDFEditImageArea objects. In edit mode, the application can change the size, location, and transparency of an CPDFEditImageArea object. Based on the size of the image and the transparency, the application can rotate and skew CPDFEditImageArea.
    public class CPDFEditImageArea : CPDFEditArea
    {
        internal CPDFEditImageArea(CPDFEditPage editPage, IntPtr editAreaPtr) : base(editPage, editAreaPtr, CPDFEditType.EditImage)
        {
        }

        /// <summary>
        /// Sets the position of the current image.
        /// </summary>
        internal bool TransformImage(float x, float y)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.TransformImage(EditAreaPtr, x, y, true);
        }

        /// <summary>
        /// Scales the image currently being edited.
        /// </summary>
        internal bool ScaleImage(float x, float y)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.ScaleImage(EditAreaPtr, x, y, true);
        }

        /// <summary>
        /// Get the angle at which the image currently being edited is rotated.
        /// </summary>
        public int GetRotation()
        {
            if (!IsValid())
            {
                return 0;
            }
            return CPDFNative.GetImageRotate(EditAreaPtr);
        }

        /// <summary>
        /// Rotates the image currently being edited according to the specified angle.
        /// </summary>
        /// <param name="angle"></param>
        public bool Rotate(int angle)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.RotateImage(EditAreaPtr, angle, true);
        }

        /// <summary>
        /// Mirrors the image currently being edited horizontally.
        /// </summary>
        public bool HorizontalMirror()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.HorizontalMirrorImage(EditAreaPtr, true);
        }

        /// <summary>
        /// Mirrors the image currently being edited vertically.
        /// </summary>
        public bool VerticalMirror()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.VerticalMirrorImage(EditAreaPtr, true);
        }

        /// <summary>
        /// Tailoring pictures.
        /// </summary>
        public bool CutWithRect(Rect rect)
        {
            if (!IsValid())
                return false;
            CRect cRect = new CRect((float)rect.X, (float)(rect.Y + rect.Height), (float)(rect.X + rect.Width), (float)rect.Y);
            return CPDFNative.CutWithRect(this.EditPage.Page.PagePtr, EditAreaPtr, cRect,true);
        }

        /// <summary>
        /// Get the display area of the image .
        /// </summary>
        public Rect GetClipRect()
        {
            Rect rect = new Rect();
            if (!IsValid() || !EditPage.Page.IsValid())
            {
                return rect;
            }
            CRect cRect = new CRect();
            if (CPDFNative.GetClipRect(EditPage.Page.PagePtr, EditAreaPtr, ref cRect))
            {
                rect = new Rect(cRect.left, cRect.top, cRect.width(), cRect.height());
            }
            return rect;
        }

        /// <summary>
        /// Gets the current transparency of the image. The value range is 0 ~ 255
        /// </summary>
        public byte GetImageTransparency()
        {
            if (!IsValid())
                return 0;

           return (byte)Math.Round(CPDFNative.GetImageTransparency(EditAreaPtr) * 255);
        }

        /// <summary>
        /// Set the transparency of the image. The value range is 0 ~ 255
        /// </summary>
        public bool SetImageTransparency(byte transparency)
        {
            if (!IsValid())
                return false;

            return CPDFNative.SetImageTransparency(EditAreaPtr, transparency/255.0f,true);
        }

        /// <summary>
        /// Gets the Bitmap corresponding to the current image.
        /// </summary>
        /// <returns> Computer image</returns>
        public Bitmap GetBitmapImage()
        {
            if (!IsValid())
                return null;
            return ExtractBitmap(EditAreaPtr);
        }

        /// <summary>
        /// Extracts the image of an image area through a temporary file, which is deleted; null when extraction fails.
        /// </summary>
        internal static Bitmap ExtractBitmap(IntPtr editAreaPtr)
        {
            String tempDirPath = Path.GetTempPath();
            String tempFileName = Guid.NewGuid().ToString("N");
            String tempFile = Path.Combine(tempDirPath, tempFileName + ".tmp");
            try
            {
                if (!CPDFNative.ExtractImageArea(editAreaPtr, tempFile))
                    return null;

                return new Bitmap(new MemoryStream(File.ReadAllBytes(tempFile)));
            }
            finally
            {
                File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Extracts the current image to the specified file.
        /// </summary>
        public bool ExtractImage(string filePath)
        {
            if (!IsValid())
                return false;

            return CPDFNative.ExtractImageArea(EditAreaPtr,filePath);
        }

        /// <summary>
        /// Extracts the original image to the specified file.
        /// </summary>
        internal bool ExtractOriginalImage(string filePath)
        {
            if (!IsValid())
                return false;

            return CPDFNative.ExtractOriginalImage(EditAreaPtr, filePath);
        }

        /// <summary>
        /// Extract the source image to the specified bitmap file.
        /// </summary>
        public bool ExtractImage(string filePath, float imageWidth, float imageHeight)
        {
            if (!IsValid())
                return false;

            return CPDFNative.ExtractThumbImage(EditAreaPtr, filePath, imageWidth, imageHeight);
        }

        /// <summary>
        /// Use bitmap format pictures to replace pictures in PDF files.
        /// </summary>
        /// <param name="rect"> The range of images is displayed.</param>
        /// <param name="imageData"> Image Pixel Bit Buffer.</param>
        /// <param name="imageWidth"> The length of the image.</param>
        /// <param name="imageHeight"> The height of the image.</param>
        public bool ReplaceImageArea(Rect rect , byte[] imageData, int imageWidth, int imageHeight)
        {
            if (!IsValid())
                return false;
            
            CRect cRect = new CRect((float)rect.X, (float)(rect.Y+rect.Height), (float)(rect.X + rect.Width), (float)rect.Y);
            IntPtr pArea= CPDFNative.ReplaceImageArea(this.EditPage.Page.PagePtr, this.EditPage.EditPagePtr, EditAreaPtr, cRect, imageData, imageWidth, imageHeight,true);
            if (pArea != IntPtr.Zero)
            {
                this.EditAreaPtr = pArea;

                return true;
            }
            else
                return false;
        }
        public bool ReplaceImageArea(Rect rect, String filePath, String smaskPath)
        {
            if (!IsValid())
                return false;

            CRect cRect = new CRect((float)rect.X, (float)(rect.Y + rect.Height), (float)(rect.X + rect.Width), (float)rect.Y);
            IntPtr pArea = CPDFNative.ReplaceImageArea2(this.EditPage.Page.PagePtr, this.EditPage.EditPagePtr, EditAreaPtr, cRect, filePath, smaskPath,true);
            if (pArea != IntPtr.Zero)
            {
                this.EditAreaPtr = pArea;

                return true;
            }
            else
                return false;
        }
    }
}
