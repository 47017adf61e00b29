/*
 * Wraps a native watermark handle with setters for placement, look, page range, text and image,
 * plus create, update, clear and release calls. CPDFImageWatermark and CPDFTextWatermark only fix
 * the Type passed to the shared base, which holds all the behaviour. Every method first checks
 * that WatermarkPtr is non-zero, so after Release zeroes it, setters return false and getters
 * their defaults. Setters backed by void native calls report true as soon as the handle exists.
 * SetText, SetFontName, SetFontSize, SetTextRGBColor, both SetImage overloads and CreateWatermark
 * instead return the native result.
 */
using System;
using GalleFen.NativeMethod;

namespace GalleFen.PDFWatermark
{
    /// <summary>
    /// Image-type wrapper, constructible only within this assembly through the internal
    /// constructor.
    /// </summary>
    public class CPDFImageWatermark : CPDFWatermark
    {
        internal CPDFImageWatermark(IntPtr watermarkPtr) : base(C_Watermark_Type.WATERMARK_TYPE_IMG, watermarkPtr)
        {
        }
    }

    public class CPDFTextWatermark : CPDFWatermark
    {
        internal CPDFTextWatermark(IntPtr watermarkPtr) : base(C_Watermark_Type.WATERMARK_TYPE_TEXT, watermarkPtr)
        {
        }
    }

    /// <summary>
    /// Holds the handle and type shared by both subclasses; the protected constructor means
    /// instances come only from a subclass.
    /// </summary>
    public class CPDFWatermark
    {
        /// <summary>
        /// Zero means no watermark. Release sets it to zero, and every method checks it before any
        /// native call.
        /// </summary>
        internal IntPtr WatermarkPtr { get; private set; }

        public C_Watermark_Type Type { get; private set; }

        protected CPDFWatermark(C_Watermark_Type type, IntPtr watermarkPtr)
        {
            Type = type;
            WatermarkPtr = watermarkPtr;
        }
        /// <summary>
        /// 验证水印是否有效
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            if (WatermarkPtr != IntPtr.Zero)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 设置水印缩放
        /// </summary>
        public bool SetScale(float scale)
        {
            // Zero or negative scales are refused before reaching native code; any positive value,
            // such as 0.5 or 2, is forwarded unchanged.
            if (WatermarkPtr == IntPtr.Zero || scale <= 0)
            {
                return false;
            }
            CPDFNative.SetWatermarkScale(WatermarkPtr, scale);
            return true;
        }

        /// <summary>
        /// 设置水印旋转度数
        /// </summary>
        public bool SetRotation(float rotation)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            // Rotation is forwarded without any range check.
            CPDFNative.SetWatermarkRotation(WatermarkPtr, rotation);
            return true;
        }

        /// <summary>
        /// 设置水印不透明度
        /// </summary>
        public bool SetOpacity(byte opacity)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            // The byte is mapped onto 0..1: 255 gives 1.0, 128 gives about 0.502, and 0 gives 0.
            CPDFNative.SetWatermarkOpacity(WatermarkPtr, opacity / 255.0f);
            return true;
        }

        /// <summary>
        /// 设置水印垂直对齐方式
        /// </summary>
        public bool SetVertalign(C_Watermark_Vertalign vertalign)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            CPDFNative.SetWatermarkVertalign(WatermarkPtr, vertalign);
            return true;
        }

        /// <summary>
        /// 设置水印水平对齐方式
        /// </summary>
        public bool SetHorizalign(C_Watermark_Horizalign horizalign)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            CPDFNative.SetWatermarkHorizalign(WatermarkPtr, horizalign);
            return true;
        }

        /// <summary>
        /// 设置水印垂直偏移
        /// </summary>
        public bool SetVertOffset(float vertOffset)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            CPDFNative.SetWatermarkVertOffset(WatermarkPtr, vertOffset);
            return true;
        }

        /// <summary>
        /// 设置水印水平偏移
        /// </summary>
        public bool SetHorizOffset(float horizOffset)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            CPDFNative.SetWatermarkHorizOffset(WatermarkPtr, horizOffset);
            return true;
        }

        /// <summary>
        /// 设置水印页面字符串，支持16进制和-~的格式，不设置或者设置为空则水印基于所有页面添加，添加页面按照16进制值升序依次添加到文档页面上。
        /// </summary>
        public bool SetPages(string pages)
        {
            // A null or empty string returns false without a native call, so this method only ever
            // sets a non-empty page string.
            if (WatermarkPtr == IntPtr.Zero || string.IsNullOrEmpty(pages))
            {
                return false;
            }
            CPDFNative.SetWatermarkPages(WatermarkPtr, pages);
            return true;
        }

        /// <summary>
        /// 设置水印是否在页面前边，false当前水印会添加到页面下边
        /// </summary>
        public bool SetFront(bool isFront)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            CPDFNative.SetWatermarkIsFront(WatermarkPtr, isFront);
            return true;
        }

        /// <summary>
        /// 设置水印是否基于整个页面添加
        /// </summary>
        public bool SetFullScreen(bool isFullScreen)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            CPDFNative.SetWatermarkIsFullScreen(WatermarkPtr, isFullScreen);
            return true;
        }

        /// <summary>
        /// 设置水印水平间距
        /// </summary>
        public bool SetHorizontalSpacing(float horizontalSpacing)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            CPDFNative.SetWatermarkHorizontalSpacing(WatermarkPtr, horizontalSpacing);
            return true;
        }

        /// <summary>
        /// 设置水印垂直间距
        /// </summary>
        public bool SetVerticalSpacing(float verticalSpacing)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            CPDFNative.SetWatermarkVerticalSpacing(WatermarkPtr, verticalSpacing);
            return true;
        }

        /// <summary>
        /// 设置文字
        /// </summary>
        public bool SetText(string text)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            // Unlike the void-backed setters, the result comes from the native call, so false can
            // also mean that call returned false.
            return CPDFNative.SetWatermarkText(WatermarkPtr, text);
        }

        /// <summary>
        /// 设置字体名称
        /// </summary>
        public bool SetFontName(string fontName)
        {
            // A null or empty font name is refused before the native call.
            if (WatermarkPtr == IntPtr.Zero || string.IsNullOrEmpty(fontName))
            {
                return false;
            }
            return CPDFNative.SetWatermarkFontName(WatermarkPtr, fontName);
        }

        /// <summary>
        /// 设置字体大小
        /// </summary>
        public bool SetFontSize(float fontSize)
        {
            if (WatermarkPtr == IntPtr.Zero || fontSize <= 0)
            {
                return false;
            }
            // Sizes of zero or below are refused; the native result is returned for the rest.
            return CPDFNative.SetWatermarkFontSize(WatermarkPtr, fontSize);
        }

        /// <summary>
        /// 设置文字颜色
        /// </summary>
        public bool SetTextRGBColor(byte[] color)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            // Each of the first three bytes is divided by 255, so {255, 128, 0} becomes 1.0, about
            // 0.502 and 0. A null array or one with fewer than three elements throws.
            return CPDFNative.SetWatermarkTextRGBColor(WatermarkPtr, color[0] / 255.0f, color[1] / 255.0f, color[2] / 255.0f);
        }
        /// <summary>
        /// 设置图片
        /// </summary>
        public bool SetImage(Byte[] imageData, Int32 imageWidth, Int32 imageHeight)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            // Raw image bytes and their pixel width and height go to one native call; the overload
            // below takes imagePath and smaskPath instead.
            return CPDFNative.SetWatermarkBitmap(WatermarkPtr, imageData, imageWidth, imageHeight);
        }
        /// <summary>
        /// 设置图片
        /// </summary>
        public bool SetImage(String imagePath, String smaskPath, Int32 imageWidth, Int32 imageHeight)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            return CPDFNative.SetWatermarkImage(WatermarkPtr, imagePath, smaskPath, imageWidth, imageHeight);
        }
        /// <summary>
        /// On a zero handle these internal size helpers fall back: the getters return false and 0,
        /// and the setters return false.
        /// </summary>
        internal bool GetAutoSize()
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            return CPDFNative.GetWatermarkAutoSize(WatermarkPtr);
        }
        internal bool SetAutoSize(bool autoSize)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            CPDFNative.SetWatermarkAutoSize(WatermarkPtr, autoSize);
            return true;
        }

        internal float GetFontSizeWithPercentage()
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return 0;
            }
            return CPDFNative.GetWatermarkFontSizeWithPercentage(WatermarkPtr);
        }
        internal bool SetFontSizeWithPercentage(float percentage)
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            CPDFNative.SetWatermarkFontSizeWithPercentage(WatermarkPtr, percentage);
            return true;
        }

        /// <summary>
        /// 创建水印
        /// </summary>
        public bool CreateWatermark()
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            // Unlike ClearWatermark and UpdateWatermark, which report true for any live handle,
            // this returns the native call's result.
            return CPDFNative.CreateWatermark(WatermarkPtr);
        }

        /// <summary>
        /// 清除水印
        /// </summary>
        public bool ClearWatermark()
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            CPDFNative.ClearWatermark(WatermarkPtr);
            return true;
        }
        /// <summary>
        /// 更新水印
        /// </summary>
        public bool UpdateWatermark()
        {
            if (WatermarkPtr == IntPtr.Zero)
            {
                return false;
            }
            CPDFNative.UpdateWatermark(WatermarkPtr);
            return true;
        }
        /// <summary>
        /// 释放水印
        /// </summary>
        public void Release()
        {
            // The handle is zeroed after the native release, so a second call does nothing and
            // every other method then returns false or 0.
            if (WatermarkPtr != IntPtr.Zero)
            {
                CPDFNative.ReleaseWatermark(WatermarkPtr);
                WatermarkPtr = IntPtr.Zero;
            }
        }
    }
}
