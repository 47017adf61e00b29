/*
 * Static helpers between a CPDFDocument and the WPF viewer: page sizes, page rendering to a Bitmap
 * or a raw pixel buffer, text hit tests and selection, and annotation lookup by position. Sizes
 * and render zoom convert PDF points (72 per inch) to screen pixels through Helpers.Dpi; a
 * 612-point width at 96 DPI becomes 816 pixels. The text and annotation lookups pass the given
 * page point to the library without converting it.
 */
using GalleFen.PDFAnnotation;
using GalleFen.PDFDocument;
using GalleFen.PDFPage;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;

using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace MiveVo
{
    class CPDFWrapper
    {
        /// <summary>
        /// 获取页面的大小，因为这个大小是按照逻辑尺寸，是pdf文件定义里的标准页面大小，所以要和屏幕DPI进行换算大小
        /// </summary>
        public static Rect GetPageSizeAtLoad(CPDFDocument document, int pageIndex, bool cropSize = false)
        {
            // With cropSize, the crop box is used with its origin, and the page is released after
            // measuring; otherwise only the full page size is read and the origin is 0,0. An empty
            // or zero-sized crop box returns a zero rectangle, and an exception returns whatever
            // pageRect holds at that point, which is Rect.Empty if the failure comes before
            // assignment.
            Rect pageRect = Rect.Empty;
            try
            {
                if (cropSize)
                {
                    Rect temp = document.PageAtIndex(pageIndex, true).GetCropBounds();
                    if (temp.IsEmpty || temp.Width == 0 || temp.Height == 0)
                    {
                        return new Rect(0, 0, 0, 0);
                    }

                    pageRect = new Rect(temp.Left / 72 * Helpers.Dpi, temp.Top / 72 * Helpers.Dpi, temp.Width / 72 * Helpers.Dpi, temp.Height / 72 * Helpers.Dpi);
                    document.ReleasePages(pageIndex);
                }
                else
                {
                    Size tempSize = document.GetPageSize(pageIndex);
                    pageRect = new Rect(0, 0, tempSize.Width / 72 * Helpers.Dpi, tempSize.Height / 72 * Helpers.Dpi);
                }
            }
            catch (Exception)
            {

            }
            return pageRect;
        }

        /// <summary>
        /// 根据缩放比例获取PDF页面的图片
        /// </summary>
        public static Bitmap RenderPDFPageToBitmap(CPDFDocument document, int pageIndex, Rect renderRect, double currentZoom = 1, int flags = 0)
        {
            // Non-positive sizes return null before any bitmap is allocated; fractional sizes are
            // truncated.
            if (renderRect.Width <= 0 || renderRect.Height <= 0)
            {
                return null;
            }
            Bitmap bmp = new Bitmap((int)renderRect.Width, (int)renderRect.Height, PixelFormat.Format32bppArgb);
            bmp.SetResolution((float)Helpers.Dpi, (float)Helpers.Dpi);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, (int)renderRect.Width, (int)renderRect.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);

            try
            {
                CPDFPage page = document.PageAtIndex(pageIndex, true);
                // The zoom is combined with the DPI scale, so zoom 1 at 96 DPI renders at 1.333
                // pixels per point.
                currentZoom = currentZoom * Helpers.Dpi / 72;
                // Pixels are rendered directly into the locked bitmap memory through Scan0.
                page.RenderPageBitmapWithMatrix((float)currentZoom, renderRect, uint.MaxValue, data.Scan0, 1, true);//uint.MaxValue 白色
            }
            catch (Exception)
            {
                return null;
            }
            bmp.UnlockBits(data);
            return bmp;
        }

        /// <summary>
        ///  根据缩放比例获取PDF页面的图片
        /// </summary>
        public static byte[] RenderPDFPageToArray(CPDFDocument document, int pageIndex, Rect renderRect, double currentZoom, bool renderAnnot = false, bool renderForm = false, DrawModes mode = DrawModes.Draw_Mode_Normal, uint customBgColor = uint.MaxValue)
        {
            if (renderRect.Width <= 0 || renderRect.Height <= 0 || document == null)
            {
                return null;
            }
            try
            {
                // Four bytes per pixel, so a 100 by 50 region needs 20000 bytes. The buffer starts
                // zero-filled and is returned that way when the page is not valid.
                byte[] buf = new byte[(int)renderRect.Width * (int)renderRect.Height * 4];
                currentZoom = currentZoom * Helpers.Dpi / 72;
                // Value 1 is passed when annotations should be drawn; dark mode ORs further bits
                // into the same flag.
                int flag = 0;
                if (renderAnnot)
                {
                    flag = 1;
                }
                uint backGroundColor = uint.MaxValue;
                // Modes not listed keep the white default. customBgColor is read only in Custom
                // mode.
                switch (mode)
                {
                    case DrawModes.Draw_Mode_Normal:
                        backGroundColor = uint.MaxValue; // 4294967295
                        break;
                    case DrawModes.Draw_Mode_Dark:
                        // A=255 R=0 G=0 B=0
                        backGroundColor = 4278190080;
                        flag = flag | 8 | 65536;
                        break;
                    case DrawModes.Draw_Mode_Soft:
                        // A=255 R=255 G=239 B=178
                        backGroundColor = 4294963122;
                        break;
                    case DrawModes.Draw_Mode_Green:
                        // A=255 R=203 G=233 B=206
                        backGroundColor = 4291553742;
                        break;
                    case DrawModes.Draw_Mode_Custom:
                        backGroundColor = customBgColor;
                        break;
                }
                CPDFPage page = document.PageAtIndex(pageIndex, true);
                if (page.IsValid())
                {
                    page.RenderPageBitmapWithMatrix((float)currentZoom, renderRect, backGroundColor, buf, flag, renderForm);
                }
                return buf;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        ///指定坐标位置处是否有文字
        /// </summary>
        public static bool IsTextAtPos(CPDFDocument document, int pageIndex, Point pagePoint)
        {
            // Null page or text page gives false. The hit test allows a 10 by 10 tolerance around
            // pagePoint, and a returned index of -1 means no character.
            CPDFPage page = document.PageAtIndex(pageIndex, true);
            if (page == null)
            {
                return false;
            }
            CPDFTextPage pageText = page.GetTextPage();
            if (pageText == null)
            {
                return false;
            }
            int charIndex = pageText.GetCharIndexAtPos(pagePoint, new Point(10, 10));
            return !(charIndex == -1);
        }

        /// <summary>
        /// 获取框选的文本的UI坐标
        /// </summary>
        public static List<Rect> GetSelectTextRect(CPDFDocument document, int pageIndex, Point startPoint, Point endPoint)
        {
            // An empty list is returned when the page or its text page is null.
            CPDFPage page = document.PageAtIndex(pageIndex, true);
            if (page != null)
            {
                CPDFTextPage pageText = page.GetTextPage();
                if (pageText != null)
                {
                    return pageText.GetCharsRectAtPos(startPoint, endPoint, new Point(10, 10));
                }
            }
            return new List<Rect>();
        }

        /// <summary>
        /// 根据点击坐标获取当前的注释
        /// </summary>
        public static CPDFAnnotation GetAnnotAtPos(CPDFDocument document, int pageIndex, Point pagePoint)
        {
            // Walks the annotation list from the end, so among overlapping annotations the last
            // one listed wins. Each rectangle is built from the annotation's left, top, width and
            // height and tested against pagePoint without unit conversion, so pagePoint must be in
            // the annotation's own coordinates.
            CPDFPage page = document.PageAtIndex(pageIndex, true);
            if (page == null)
            {
                return null;
            }
            List<CPDFAnnotation> annotations = page.GetAnnotations();
            if (annotations == null)
            {
                return null;
            }
            for (int i = annotations.Count - 1; i >= 0; i--)
            {
                GalleFen.Import.CRect clientRect = annotations[i].GetRect();
                Rect annotRect = new Rect(clientRect.left, clientRect.top, clientRect.width(), clientRect.height());
                if (annotRect.Contains(pagePoint))
                {
                    return annotations[i];
                }
            }
            return null;
        }

        /// <summary>
        /// 获取选中的文本
        /// </summary>
        public static string GetSelectText(CPDFDocument document, int pageIndex, Point startPoint, Point endPoint)
        {
            // Unlike the other text helpers, this one also checks the document and calls IsValid
            // on the page and text page; any failed check yields an empty string.
            if (document != null)
            {
                CPDFPage pageObject = document.PageAtIndex(pageIndex, true);
                if (pageObject != null && pageObject.IsValid())
                {
                    CPDFTextPage pageText = pageObject.GetTextPage();
                    if (pageText != null && pageText.IsValid())
                    {
                        return pageText.GetSelectText(startPoint, endPoint, new Point(10, 10));
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 通过双击查找相邻的文本
        /// </summary>
        public static string GetDoubleClickText(CPDFDocument document, int pageIndex, Point startPoint, ref Rect uiRect)
        {
            // The word lookup uses a tighter 5 by 5 tolerance. uiRect is passed through to the
            // text page and stays as given when the page or text page is null.
            CPDFPage page = document.PageAtIndex(pageIndex, true);
            if (page != null)
            {
                CPDFTextPage pageText = page.GetTextPage();
                if (pageText != null)
                {
                    return pageText.GetSelectionForWordAtPos(startPoint, new Point(5, 5), ref uiRect);
                }
            }
            return string.Empty;
        }
    }
}
