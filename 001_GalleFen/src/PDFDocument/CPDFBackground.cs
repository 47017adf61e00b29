using System.Diagnostics;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;

namespace GalleFen.PDFDocument
{
    using GalleFen.Import;
    using GalleFen.NativeMethod;

    /// <summary>
    /// Represents a background in a PDF document.
    /// </summary>
    public class CPDFBackground
    {
        internal IntPtr BackgroundPtr { get; private set; } = IntPtr.Zero;

        internal CPDFBackground(IntPtr backgroundPtr)
        {
            if (!CPDFSDKVerifier.Background)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return;
            }
            BackgroundPtr = backgroundPtr;
        }

        /// <summary>
        /// Returns a boolean value indicating whether the background pointer is valid.
        /// </summary>
        /// <returns>True if the background pointer is valid; otherwise, false.</returns>
        public bool IsValid()
        {
            return BackgroundPtr != IntPtr.Zero;
        }
        /// <summary>
        /// Releases the background associated with the CPDFBackground object.
        /// </summary>
        public void Release()
        {
            if (!IsValid())
            {
                return;
            }
            CPDFNative.ReleaseBackground(BackgroundPtr);
            BackgroundPtr = IntPtr.Zero;
        }
        /// <summary>
        /// Gets the background type.
        /// </summary>
        /// <returns>The background type.</returns>
        public C_Background_Type GetBackgroundType()
        {
            if (!IsValid())
            {
                return C_Background_Type.BG_TYPE_UNKNOWN;
            }
            return (C_Background_Type)CPDFNative.GetBackgroundType(BackgroundPtr);
        }

        /// <summary>
        /// Sets the background type for the CPDFBackground object.
        /// </summary>
        /// <param name="type">The background type to set.</param>
        /// <returns>True if the background type was successfully set, false otherwise.</returns>
        public bool SetBackgroundType(C_Background_Type type)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetBackgroundType(BackgroundPtr, (int)type);
            return true;
        }

        /// <summary>
        /// Gets the opacity of the background.
        /// </summary>
        /// <returns>The opacity value of the background.</returns>
        public byte GetOpacity()
        {
            if (!IsValid())
            {
                return 0;
            }
            return (byte)Math.Round(CPDFNative.GetBackgroundOpacity(BackgroundPtr) * 255);
        }

        /// <summary>
        /// Sets the opacity of the background.
        /// </summary>
        /// <param name="opacity">The opacity value to set. Must be between 0 and 255.</param>
        /// <returns>True if the opacity was successfully set, false otherwise.</returns>
        public bool SetOpacity(byte opacity)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetBackgroundOpacity(BackgroundPtr, opacity / 255f);
            return true;
        }

        /// <summary>
        /// Gets the scale of the background.
        /// </summary>
        /// <returns>The scale of the background.</returns>
        public float GetScale()
        {
            if (!IsValid())
            {
                return 0.0f;
            }
            return CPDFNative.GetBackgroundScale(BackgroundPtr);
        }

        /// <summary>
        /// Sets the scale of the background.
        /// </summary>
        /// <param name="scale">The scale value to set. Must be a positive value.</param>
        /// <returns>True if the scale is successfully set, false otherwise.</returns>
        public bool SetScale(float scale)
        {
            if (!IsValid() || scale <= 0)
            {
                return false;
            }
            CPDFNative.SetBackgroundScale(BackgroundPtr, scale);
            return true;
        }

        /// <summary>
        /// Gets the rotation angle of the background.
        /// </summary>
        /// <returns>The rotation angle of the background.</returns>
        public float GetRotation()
        {
            if (!IsValid())
            {
                return 0.0f;
            }
            return CPDFNative.GetBackgroundRotation(BackgroundPtr);
        }

        /// <summary>
        /// Sets the rotation of the background by the specified angle.
        /// </summary>
        /// <param name="rotation">The angle of rotation in degrees.</param>
        /// <returns>True if the rotation was successfully set, false otherwise.</returns>
        public bool SetRotation(float rotation)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetBackgroundRotation(BackgroundPtr, rotation);
            return true;
        }

        /// <summary>
        /// Gets the horizontal alignment of the background.
        /// </summary>
        /// <returns>The horizontal alignment of the background.</returns>
        public C_Background_Horizalign GetHorizalign()
        {
            if (!IsValid())
            {
                return C_Background_Horizalign.BG_HORIZALIGN_UNKNOWN;
            }
            return (C_Background_Horizalign)CPDFNative.GetBackgroundHorizalign(BackgroundPtr);
        }

        /// <summary>
        /// Sets the horizontal alignment of the background.
        /// </summary>
        /// <param name="horizalign">The horizontal alignment value.</param>
        /// <returns>True if the alignment was set successfully, false otherwise.</returns>
        public bool SetHorizalign(C_Background_Horizalign horizalign)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetBackgroundHorizalign(BackgroundPtr, (int)horizalign);
            return true;
        }

        /// <summary>
        /// Gets the vertical alignment of the background.
        /// </summary>
        /// <returns>The vertical alignment of the background.</returns>
        public C_Background_Vertalign GetVertalign()
        {
            if (!IsValid())
            {
                return C_Background_Vertalign.BG_VERTALIGN_UNKNOWN;
            }
            return (C_Background_Vertalign)CPDFNative.GetBackgroundVertalign(BackgroundPtr);
        }

        /// <summary>
        /// Sets the vertical alignment of the background.
        /// </summary>
        /// <param name="vertalign">The vertical alignment value.</param>
        /// <returns>True if the vertical alignment is set successfully; otherwise, false.</returns>
        public bool SetVertalign(C_Background_Vertalign vertalign)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetBackgroundVertalign(BackgroundPtr, (int)vertalign);
            return true;
        }

        /// <summary>
        /// Gets the X offset of the background.
        /// </summary>
        /// <returns>The X offset of the background.</returns>
        public float GetXOffset()
        {
            if (!IsValid())
            {
                return 0.0f;
            }
            return CPDFNative.GetBackgroundHorizvalue(BackgroundPtr);
        }

        /// <summary>
        /// Sets the X offset of the background.
        /// </summary>
        /// <param name="xOffect">The X offset value to set.</param>
        /// <returns>True if the offset is successfully set, false otherwise.</returns>
        public bool SetXOffset(float xOffect)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetBackgroundHorizvalue(BackgroundPtr, xOffect);
            return true;
        }

        /// <summary>
        /// Gets the Y offset of the background.
        /// </summary>
        /// <returns>The Y offset of the background.</returns>
        public float GetYOffset()
        {
            if (!IsValid())
            {
                return 0.0f;
            }
            return CPDFNative.GetBackgroundVertvalue(BackgroundPtr);
        }

        /// <summary>
        /// Sets the Y offset of the background.
        /// </summary>
        /// <param name="yOffect">The Y offset value to set.</param>
        /// <returns>True if the offset is successfully set, false otherwise.</returns>
        public bool SetYOffset(float yOffect)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetBackgroundVertvalue(BackgroundPtr, yOffect);
            return true;
        }

        /// <summary>
        /// Checks if the background allows view.
        /// </summary>
        /// <returns>True if the background allows view, false otherwise.</returns>
        public bool IsAllowsView()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.GetBackgroundAllowsView(BackgroundPtr);
        }

        /// <summary>
        /// Sets whether the background allows view.
        /// </summary>
        /// <param name="allowsView">A boolean indicating whether the background allows view.</param>
        /// <returns>True if the background allows view, false otherwise.</returns>
        public bool SetAllowsView(bool allowsView)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetBackgroundAllowsView(BackgroundPtr, allowsView);
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether the background allows printing.
        /// </summary>
        /// <returns>True if the background allows printing; otherwise, false.</returns>
        public bool IsAllowsPrint()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.GetBackgroundAllowsPrint(BackgroundPtr);
        }

        /// <summary>
        /// Sets whether the background allows printing.
        /// </summary>
        /// <param name="allowsPrint">A boolean value indicating whether to allow printing.</param>
        /// <returns>True if the background allows printing; otherwise, false.</returns>
        public bool SetAllowsPrint(bool allowsPrint)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetBackgroundAllowsPrint(BackgroundPtr, allowsPrint);
            return true;
        }

        /// <summary>
        /// Gets the pages of the background.
        /// </summary>
        /// <returns>The pages of the background as a string.</returns>
        public string GetPages()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetBackgroundPages(BackgroundPtr);
        }

        /// <summary>
        /// Sets the pages of the background.
        /// </summary>
        /// <param name="pages">The pages to set for the background.</param>
        /// <returns>True if the pages are successfully set; otherwise, false.</returns>
        public bool SetPages(string pages)
        {
            if (!IsValid() || string.IsNullOrEmpty(pages))
            {
                return false;
            }
            CPDFNative.SetBackgroundPages(BackgroundPtr, pages);
            return true;
        }

        /// <summary>
        /// Gets the image associated with the background.
        /// </summary>
        /// <returns>The image associated with the background, or null if the background is not of type image.</returns>
        public Bitmap GetImage()
        {
            if (!IsValid())
            {
                return null;
            }
            if ((C_Background_Type)CPDFNative.GetBackgroundType(BackgroundPtr) != C_Background_Type.BG_TYPE_IMAGE)
            {
                return null;
            }
            int width = 0;
            int height = 0;
            CPDFNative.GetBackgroundImageSize(BackgroundPtr, ref width, ref height);
            Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite, bitmap.PixelFormat);
            CPDFNative.GetBackgroundImage(BackgroundPtr, bitmapData.Scan0);
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        /// <summary>
        /// Sets the background image.
        /// </summary>
        /// <param name="imageData">The byte array containing the image data.</param>
        /// <param name="imageWidth">The width of the image.</param>
        /// <param name="imageHeight">The height of the image.</param>
        /// <param name="scaleType">The scale type of the image.</param>
        /// <returns>True if the background image is set successfully, false otherwise.</returns>
        public bool SetImage(byte[] imageData, int imageWidth, int imageHeight, C_Scale_Type scaleType)
        {
            if (!IsValid())
            {
                return false;
            }
            if ((C_Background_Type)CPDFNative.GetBackgroundType(BackgroundPtr) != C_Background_Type.BG_TYPE_IMAGE)
            {
                return false;
            }
            return CPDFNative.SetBackgroundBitmap(BackgroundPtr, imageData, imageWidth, imageHeight, scaleType);
        }

        /// <summary>
        /// Sets the background image for a CPDF background.
        /// </summary>
        /// <param name="imagePath">The path to the image file.</param>
        /// <param name="smaskPath">The path to the smask file (optional).</param>
        /// <param name="scaleType">The scale type for the image.</param>
        /// <returns>True if the background image is set successfully, false otherwise.</returns>
        public bool SetImage(string imagePath, string smaskPath, C_Scale_Type scaleType)
        {
            if (!IsValid())
            {
                return false;
            }
            if ((C_Background_Type)CPDFNative.GetBackgroundType(BackgroundPtr) != C_Background_Type.BG_TYPE_IMAGE)
            {
                return false;
            }
            return CPDFNative.SetBackgroundImage(BackgroundPtr, imagePath, smaskPath, scaleType);
        }

        /// <summary>
        /// Gets the RGB color of the background.
        /// </summary>
        /// <returns>An array of 3 bytes representing the RGB color of the background.</returns>
        public byte[] GetColor()
        {
            byte[] rgbValues = new byte[3];
            if (!IsValid())
            {
                return rgbValues;
            }
            float R = 0;
            float G = 0;
            float B = 0;
            CPDFNative.GetBackgroundColor(BackgroundPtr, ref R, ref G, ref B);
            rgbValues[0] = (byte)Math.Round(R * 255);
            rgbValues[1] = (byte)Math.Round(G * 255);
            rgbValues[2] = (byte)Math.Round(B * 255);
            return rgbValues;
        }

        /// <summary>
        /// Sets the color of the background.
        /// </summary>
        /// <param name="color">An array of bytes representing the RGB color.</param>
        /// <returns>True if the color is set successfully, false otherwise.</returns>
        public bool SetColor(byte[] color)
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetBackgroundColor(BackgroundPtr, color[0] / 255f, color[1] / 255f, color[2] / 255f);
            return true;
        }

        /// <summary>
        /// Updates the background and re-renders it.
        /// This method is used to refresh the background of a PDF document.
        /// </summary>
        /// <returns>True if the background is updated successfully; otherwise, false.</returns>
        public bool Update()
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.UpdateBackground(BackgroundPtr);
            return true;
        }

        /// <summary>
        /// Clears the background.
        /// </summary>
        /// <returns>True if the background is cleared successfully, false otherwise.</returns>
        public bool Clear()
        {
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.ClearBackground(BackgroundPtr);
            return true;
        }
    }
}
