/*
 * Creates a stamp annotation on a PDF page from a StampAnnotArgs. ProcessSave centres a rectangle
 * of the stored save size, scaled by the viewer zoom, on the start point, converts it to page
 * coordinates in ClientRect, marks the args as saved and calls SaveInternal. SaveInternal picks a
 * text, image or standard stamp writer by stamp type, or an ink writer for other types when
 * SaveAsInk is set, then records the page and annotation index. GetAnnotEventArgs later rebuilds
 * event args from CreatedArgs, as freehand args for ink or as a fresh StampAnnotArgs for stamps.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalleFen.PDFPage;
using GalleFen.PDFAnnotation;
using GalleFen.Import;

namespace MiveVo
{
    class StampCreate : SimpleShapeCreate
    {
        /// <summary>
        /// The constructor arguments cast to StampAnnotArgs; every save path reads type, size,
        /// text, image and lock settings from here.
        /// </summary>
        MiveVo.AnnotEvent.StampAnnotArgs stampArgs;

        public StampCreate(MiveVo.AnnotEvent.AnnotHandlerEventArgs args)
            : base(args)
        {
            // The as-cast yields null for any other args type, and every later member access would
            // then throw.
            stampArgs = args as MiveVo.AnnotEvent.StampAnnotArgs;
        }

        public override bool ProcessSave()
        {
            PdfViewer.PagesViewer viewer = this.VisualParent as PdfViewer.PagesViewer;

            // Stops a second save of the same args, and any save when the tool is not hosted in a
            // PagesViewer, because the viewer's zoom is needed below.
            if (stampArgs.IsSaved || viewer == null)
            {
                return false;
            }

            // The saved size is scaled by the viewer zoom and centred on the click. For StartPoint
            // (200,300), SaveWidth 100, SaveHeight 50 and zoom 2, the rect is 200 by 100 with its
            // top-left at (100,250).
            Rect stamppingRect = new Rect(
                this.StartPoint.X - (this.stampArgs.SaveWidth * viewer.ZoomFactor) / 2,
                this.StartPoint.Y - (this.stampArgs.SaveHeight * viewer.ZoomFactor) / 2,
                this.stampArgs.SaveWidth * viewer.ZoomFactor, this.stampArgs.SaveHeight * viewer.ZoomFactor);

            Rect pdfRect = Helpers.GetDpiUnrelatedRect(this.PageBound);

            if (stamppingRect.Left < pdfRect.Left)
            {
                mLeft = pdfRect.Left;
            }

            if (stamppingRect.Right > pdfRect.Right)
            {
                mRight = pdfRect.Right;
            }

            if (stamppingRect.Top < pdfRect.Top)
            {
                mUp = pdfRect.Top;
            }

            if (stamppingRect.Bottom > pdfRect.Bottom)
            {
                mDown = pdfRect.Bottom;
            }

            // Turns the screen rect into page space: the DPI-related position minus the page's
            // top-left, divided by the tool's zoom, plus the crop offset. The width and height are
            // only rescaled and divided by zoom.
            this.ClientRect = new Rect(
                (Helpers.GetDpiRelatedNum(stamppingRect.Left) - this.PageBound.Left) / this.ZoomFactor + this.CropLeft,
                (Helpers.GetDpiRelatedNum(stamppingRect.Top) - this.PageBound.Top) / this.ZoomFactor + this.CropTop,
                Helpers.GetDpiRelatedNum(stamppingRect.Width) / this.ZoomFactor,
                Helpers.GetDpiRelatedNum(stamppingRect.Height) / this.ZoomFactor);

            // The flag is set before the write, so this path will not retry a failed save with the
            // same args.
            stampArgs.IsSaved = true;
            return SaveInternal();
        }

        internal override bool SaveInternal()
        {
            // Any exception from a writer is swallowed, so the method returns whatever bSaved held
            // when it was thrown, which is false when the writer itself failed.
            bool bSaved = false;

            try
            {
                switch (this.stampArgs.Type)
                {
                    case MiveVo.AnnotEvent.StampType.TEXT_STAMP:
                        bSaved = this.SaveTextStamp();
                        break;

                    case MiveVo.AnnotEvent.StampType.IMAGE_STAMP:
                        // An image stamp whose page rect is 1 unit or smaller in either direction
                        // is not written, and the save reports false.
                        if (this.ClientRect.Width > 1 && this.ClientRect.Height > 1)
                        {
                            bSaved = this.SaveImageStamp();
                        }
                        break;

                    case MiveVo.AnnotEvent.StampType.STANDARD_STAMP:
                        bSaved = this.SaveStandStamp();
                        break;

                    default:
                        // Any type other than the three stamp kinds is written only as an ink
                        // annotation, and only when SaveAsInk is set; otherwise nothing is saved.
                        if (this.stampArgs.SaveAsInk)
                        {
                            bSaved = this.SaveAsInk();
                        }
                        break;
                }


                if (bSaved)
                {
                    CPDFPage page = this.Document.PageAtIndex(this.PageIndex, true);
                    stampArgs.PageIndex = this.PageIndex;
                    // The new annotation's index is taken as the last one on the page, and both
                    // the args and the tool record it.
                    stampArgs.AnnotIndex = page.GetAnnotCount() - 1;
                    this.AnnotIndex = stampArgs.AnnotIndex;
                    this.CreatedArgs = stampArgs;
                }
            }
            catch (Exception)
            {
            }
            return bSaved;
        }


        /// <summary>
        /// Writes a text stamp whose text, date, shape and colour come from the args. The library
        /// generates the appearance, and the stamp then takes the size the appearance reports.
        /// </summary>
        private bool SaveTextStamp()
        {
            CPDFPage page = this.Document.PageAtIndex(this.PageIndex, true);

            CPDFStampAnnotation stampAnnot = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_STAMP) as CPDFStampAnnotation;

            if (stampAnnot == null)
            {
                return false;
            }

            // The position comes from ClientRect scaled by InvertScaleFactor; its width and height
            // are replaced below.
            Rect saveRect = new Rect(this.ClientRect.Left * Helpers.InvertScaleFactor,
                                     this.ClientRect.Top * Helpers.InvertScaleFactor,
                                     this.ClientRect.Width * Helpers.InvertScaleFactor,
                                     this.ClientRect.Height * Helpers.InvertScaleFactor);

            // A null date is sent as an empty string. The shape and colour numbers are cast
            // straight to the library's enums, so they must match those enum values.
            stampAnnot.SetTextStamp(this.stampArgs.StampText,
                                    this.stampArgs.StampTextDate == null ? string.Empty : this.stampArgs.StampTextDate,
                                    (C_TEXTSTAMP_SHAPE)this.stampArgs.TextSharp, (C_TEXTSTAMP_COLOR)this.stampArgs.TextColor, page.Rotation);

            // The appearance is built before GetRect, so the rect read back holds the size that
            // fits the rendered text.
            stampAnnot.UpdateAp();

            CRect fitRect = stampAnnot.GetRect();
            saveRect = new Rect(saveRect.Left, saveRect.Top, fitRect.width(), fitRect.height());


            // For a paste, the size stored in the args' own ClientRect wins over the fitted size,
            // so the copy keeps the size of the original.
            if (this.stampArgs.IsPasteParam)
            {
                saveRect.Width = this.stampArgs.ClientRect.Width * Helpers.InvertScaleFactor;
                saveRect.Height = this.stampArgs.ClientRect.Height * Helpers.InvertScaleFactor;
            }

            // Every CRect in this class is built in the order left, bottom, right, top, taken from
            // a WPF rect whose Bottom is Top plus Height.
            stampAnnot.SetRect(new CRect((float)saveRect.Left, (float)saveRect.Bottom, (float)saveRect.Right, (float)saveRect.Top));

            stampAnnot.SetCreationDate(Helpers.GetCurrentPdfTime());

            if (this.AnnotArgs.Author != null && this.AnnotArgs.Author != string.Empty)
            {
                stampAnnot.SetAuthor(this.AnnotArgs.Author);
            }

            if (this.stampArgs.Content != null && this.stampArgs.Content != string.Empty)
            {
                stampAnnot.SetContent(this.stampArgs.Content);
            }

            // The lock state is written only when it differs from what the new annotation already
            // reports.
            if (stampAnnot.GetIsLocked() != this.stampArgs.Locked)
            {
                stampAnnot.SetIsLocked(this.stampArgs.Locked);
            }

            return true;
        }


        /// <summary>
        /// Same steps as SaveTextStamp, but for a standard stamp named by StampText. The first size
        /// comes from SaveWidth and SaveHeight instead of ClientRect, and the fitted appearance
        /// size then replaces it.
        /// </summary>
        private bool SaveStandStamp()
        {
            CPDFPage page = this.Document.PageAtIndex(this.PageIndex, true);

            CPDFStampAnnotation stampAnnot = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_STAMP) as CPDFStampAnnotation;

            if (stampAnnot == null)
            {
                return false;
            }

            Rect saveRect = new Rect(this.ClientRect.Left * Helpers.InvertScaleFactor,
                                     this.ClientRect.Top * Helpers.InvertScaleFactor,
                                     this.stampArgs.SaveWidth * Helpers.InvertScaleFactor,
                                     this.stampArgs.SaveHeight * Helpers.InvertScaleFactor);

            stampAnnot.SetStandardStamp(this.stampArgs.StampText, page.Rotation);

            // The appearance must exist before GetRect for the fitted width and height to be
            // meaningful.
            stampAnnot.UpdateAp();

            CRect fitRect = stampAnnot.GetRect();
            saveRect = new Rect(saveRect.Left, saveRect.Top, fitRect.width(), fitRect.height());

            // As with text stamps, a paste keeps the size stored with the copied args.
            if (this.stampArgs.IsPasteParam)
            {
                saveRect.Width = this.stampArgs.ClientRect.Width * Helpers.InvertScaleFactor;
                saveRect.Height = this.stampArgs.ClientRect.Height * Helpers.InvertScaleFactor;
            }

            stampAnnot.SetRect(new CRect((float)saveRect.Left, (float)saveRect.Bottom, (float)saveRect.Right, (float)saveRect.Top));

            stampAnnot.SetCreationDate(Helpers.GetCurrentPdfTime());

            if (this.AnnotArgs.Author != null && this.AnnotArgs.Author != string.Empty)
            {
                stampAnnot.SetAuthor(this.AnnotArgs.Author);
            }

            if (this.stampArgs.Content != null && this.stampArgs.Content != string.Empty)
            {
                stampAnnot.SetContent(this.stampArgs.Content);
            }

            if (stampAnnot.GetIsLocked() != this.stampArgs.Locked)
            {
                stampAnnot.SetIsLocked(this.stampArgs.Locked);
            }

            return true;
        }


        /// <summary>
        /// Writes an image stamp from one of three sources, tried in order: an existing file path,
        /// then a raw byte array, then a stream. The first that succeeds ends the search.
        /// </summary>
        private bool SaveImageStamp()
        {
            CPDFPage page = Document.PageAtIndex(PageIndex, true);

            ImageSource drawing = this.stampArgs.GetStampDrawing();


            Rect saveRect = new Rect(this.ClientRect.Left * Helpers.InvertScaleFactor, this.ClientRect.Top * Helpers.InvertScaleFactor,
                                     this.ClientRect.Width * Helpers.InvertScaleFactor, this.ClientRect.Height * Helpers.InvertScaleFactor);

            // Bails out before any annotation is created when no source is usable: no existing
            // file, no non-empty array and no stream.
            if (string.IsNullOrEmpty(this.stampArgs.ImagePath) || !File.Exists(this.stampArgs.ImagePath))
            {
                if (this.stampArgs.ImageArray == null || this.stampArgs.ImageArray.Length == 0)
                {
                    if (this.stampArgs.ImageStream == null)
                    {
                        return false;
                    }
                }
            }

            CPDFStampAnnotation stampAnnot = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_STAMP) as CPDFStampAnnotation;

            if (stampAnnot == null)
            {
                return false;
            }

            // Unlike the text and standard stamps, the image stamp keeps the ClientRect size and
            // does not resize to its appearance.
            stampAnnot.SetRect(new CRect((float)saveRect.Left, (float)saveRect.Bottom, (float)saveRect.Right, (float)saveRect.Top));

            bool bSaveImageStamp = false;

            // The file source is used only if the path still exists at save time, and its result
            // decides whether the array source is tried.
            if (!string.IsNullOrEmpty(this.stampArgs.ImagePath) && File.Exists(this.stampArgs.ImagePath))
            {
                bSaveImageStamp = stampAnnot.SetImageStamp(this.stampArgs.ImagePath, "", page.Rotation);
            }

            if (!bSaveImageStamp && this.stampArgs.ImageArray != null && this.stampArgs.ImageArray.Length > 0)
            {
                bSaveImageStamp = stampAnnot.SetImageStamp(this.stampArgs.ImageArray, this.stampArgs.ImageWidth, this.stampArgs.ImageHeight, page.Rotation);
            }

            if (!bSaveImageStamp && this.stampArgs.ImageStream != null)
            {
                // Rewinding lets a stream that has already been read, for example for a preview,
                // be decoded again from the start.
                this.stampArgs.ImageStream.Seek(0, SeekOrigin.Begin);
                BitmapDecoder imgDecoder = BitmapDecoder.Create(this.stampArgs.ImageStream, BitmapCreateOptions.None, BitmapCacheOption.Default);

                BitmapFrame imgFrame = null;
                if (imgDecoder != null && imgDecoder.Frames.Count > 0)
                {
                    // Only the first frame of a multi-frame image is used.
                    imgFrame = imgDecoder.Frames[0];
                }

                if (imgFrame != null)
                {
                    // Four bytes per pixel for BGRA, with a stride of width times 4. A 10 by 5
                    // frame gives a 200-byte buffer and a stride of 40.
                    byte[] pixels = new byte[imgFrame.PixelWidth * imgFrame.PixelHeight * 4];

                    if (imgFrame.Format != PixelFormats.Bgra32)
                    {
                        // Frames in any other pixel format are converted to Bgra32 first, so the
                        // buffer layout is the same in both branches.
                        FormatConvertedBitmap bitmap = new FormatConvertedBitmap(imgFrame, PixelFormats.Bgra32, imgFrame.Palette, 0);
                        bitmap.CopyPixels(pixels, imgFrame.PixelWidth * 4, 0);
                    }
                    else
                    {
                        imgFrame.CopyPixels(pixels, imgFrame.PixelWidth * 4, 0);
                    }

                    stampAnnot.SetImageStamp(pixels, this.stampArgs.ImageWidth, this.stampArgs.ImageHeight, page.Rotation);
                }
            }

            stampAnnot.UpdateAp();

            stampAnnot.SetCreationDate(Helpers.GetCurrentPdfTime());

            if (this.AnnotArgs.Author != null && this.AnnotArgs.Author != string.Empty)
            {
                stampAnnot.SetAuthor(this.AnnotArgs.Author);
            }

            if (this.stampArgs.Content != null && this.stampArgs.Content != string.Empty)
            {
                stampAnnot.SetContent(this.stampArgs.Content);
            }

            if (stampAnnot.GetIsLocked() != this.stampArgs.Locked)
            {
                stampAnnot.SetIsLocked(this.stampArgs.Locked);
            }

            return true;
        }


        /// <summary>
        /// Writes the stamp's strokes as an ink annotation. The raw points are shifted by the
        /// DPI-unrelated ClientRect origin, converted from 96-per-inch units to 72-per-inch PDF
        /// points, and the union of their bounds becomes the ink rect.
        /// </summary>
        private bool SaveAsInk()
        {
            CPDFPage page = this.Document.PageAtIndex(this.PageIndex, true);

            CPDFInkAnnotation inkAnnot = page.CreateAnnot(C_ANNOTATION_TYPE.C_ANNOTATION_INK) as CPDFInkAnnotation;

            if (inkAnnot == null)
            {
                return false;
            }

            // The strokes, colour, author and content are read from AnnotArgs, while the thickness
            // and lock state come from stampArgs.
            MiveVo.AnnotEvent.StampAnnotArgs inkArgs = this.AnnotArgs as MiveVo.AnnotEvent.StampAnnotArgs;

            // Only the RGB channels are passed, so the ink colour's alpha is not stored.
            byte[] colors = new byte[] { inkArgs.InkColor.R, inkArgs.InkColor.G, inkArgs.InkColor.B };
            inkAnnot.SetInkColor(colors);

            inkAnnot.SetThickness((float)this.stampArgs.InkThickness);

            List<List<CPoint>> pointArrayList = new List<List<CPoint>>();

            // The value -1 marks that no stroke has been measured yet; the first non-empty stroke
            // sets each bound directly.
            float fMinX = -1, fMaxX = -1, fMinY = -1, fMaxY = -1;

            List<List<Point>> points = new List<List<Point>>();

            foreach (var tlist in inkArgs.RawPointList)
            {
                List<Point> plist = new List<Point>();
                foreach (var pn in tlist)
                {
                    plist.Add(new Point(pn.X + Helpers.GetDpiUnrelatedNum(this.ClientRect.Left),
                                        pn.Y + Helpers.GetDpiUnrelatedNum(this.ClientRect.Top)));
                }

                // Empty strokes are dropped, so Min and Max below never run on an empty list.
                if (plist.Count > 0)
                {
                    points.Add(plist);
                }
            }

            foreach (var clst in points)
            {
                List<CPoint> cplist = new List<CPoint>();
                pointArrayList.Add(cplist);

                foreach (var cl in clst)
                {
                    // Each coordinate is scaled by 72/96, so 192 becomes 144 and 96 becomes 72.
                    cplist.Add(new CPoint((float)(cl.X * 72 / 96), (float)(cl.Y * 72 / (double)96)));
                }

                //计算 InkRect

                if (fMinX == -1)
                {
                    fMinX = cplist.Min((x) => x.x);
                }
                else
                {
                    fMinX = Math.Min(fMinX, cplist.Min((x) => x.x));
                }

                if (fMaxX == -1)
                {
                    fMaxX = cplist.Max((x) => x.x);
                }
                else
                {
                    fMaxX = Math.Max(fMaxX, cplist.Max((x) => x.x));
                }

                if (fMinY == -1)
                {
                    fMinY = cplist.Min((x) => x.y);
                }
                else
                {
                    fMinY = Math.Min(fMinY, cplist.Min((x) => x.y));
                }

                if (fMaxY == -1)
                {
                    fMaxY = cplist.Max((x) => x.y);
                }
                else
                {
                    fMaxY = Math.Max(fMaxY, cplist.Max((x) => x.y));
                }
            }

            inkAnnot.SetInkPath(pointArrayList);
            // The ink rect is passed as left, bottom, right, top from the bounds: minimum X,
            // maximum Y, maximum X, minimum Y.
            inkAnnot.SetInkRect(new CRect(fMinX, fMaxY, fMaxX, fMinY));

            inkAnnot.SetCreationDate(Helpers.GetCurrentPdfTime());

            if (inkArgs.Author != null && inkArgs.Author != string.Empty)
            {
                inkAnnot.SetAuthor(inkArgs.Author);
            }

            if (inkArgs.Content != null && inkArgs.Content != string.Empty)
            {
                inkAnnot.SetContent(inkArgs.Content);
            }

            if (inkAnnot.GetIsLocked() != this.stampArgs.Locked)
            {
                inkAnnot.SetIsLocked(this.stampArgs.Locked);
            }

            inkAnnot.UpdateAp();

            // The annotation handle is released after its appearance is built; only the page is
            // used after this point.
            inkAnnot.ReleaseAnnot();

            // The ink args get their own rect and indices here. SaveInternal then records the same
            // last-annotation index in stampArgs.
            inkArgs.ClientRect = this.ClientRect;
            inkArgs.PageIndex = this.PageIndex;
            inkArgs.AnnotIndex = page.GetAnnotCount() - 1;

            this.AnnotIndex = inkArgs.AnnotIndex;

            return true;
        }


        /// <summary>
        /// Returns null until a save has set CreatedArgs. Otherwise it builds a new args object, so
        /// callers never get the tool's own instance.
        /// </summary>
        public override object GetAnnotEventArgs()
        {
            if (this.CreatedArgs != null)
            {
                MiveVo.AnnotEvent.StampAnnotArgs stampEventArgs = this.CreatedArgs as MiveVo.AnnotEvent.StampAnnotArgs;

                // Ink saves are reported as freehand args with full opacity. Their points are
                // offset by the page-space ClientRect origin with no DPI or 72/96 conversion.
                if (stampEventArgs.SaveAsInk)
                {
                    MiveVo.AnnotEvent.FreehandAnnotArgs freehandEventArgs = new MiveVo.AnnotEvent.FreehandAnnotArgs();
                    freehandEventArgs.InkColor = stampEventArgs.InkColor;
                    freehandEventArgs.LineWidth = stampEventArgs.InkThickness;
                    freehandEventArgs.Transparency = 1;
                    freehandEventArgs.ClientRect = this.ClientRect;
                    freehandEventArgs.AnnotIndex = this.AnnotIndex;
                    freehandEventArgs.PageIndex = this.PageIndex;

                    List<List<Point>> points = new List<List<Point>>();
                    foreach (var tl in stampEventArgs.RawPointList)
                    {
                        List<Point> plist = new List<Point>();
                        foreach (var tp in tl)
                        {
                            plist.Add(new Point(tp.X + this.ClientRect.Left, tp.Y + this.ClientRect.Top));
                        }
                        if (plist.Count > 0)
                        {
                            points.Add(plist);
                        }
                    }

                    freehandEventArgs.RawPointList = points;
                    freehandEventArgs.Author = stampEventArgs.Author;
                    freehandEventArgs.Content = stampEventArgs.Content;
                    freehandEventArgs.Locked = stampEventArgs.Locked;
                    return freehandEventArgs;
                }
                else
                {
                    // Only the byte-array image source is copied; ImagePath and ImageStream are
                    // not carried into the returned args.
                    return new MiveVo.AnnotEvent.StampAnnotArgs()
                    {
                        Type = stampEventArgs.Type,
                        StampText = stampEventArgs.StampText,
                        StampTextDate = stampEventArgs.StampTextDate,
                        TextSharp = stampEventArgs.TextSharp,

                        TextColor = stampEventArgs.TextColor,

                        ImageArray = stampEventArgs.ImageArray,
                        ImageWidth = stampEventArgs.ImageWidth,
                        ImageHeight = stampEventArgs.ImageHeight,

                        Opacity = stampEventArgs.Opacity,

                        ClientRect = this.ClientRect,
                        AnnotIndex = this.AnnotIndex,
                        PageIndex = this.PageIndex,
                        Author = string.IsNullOrEmpty(stampEventArgs.Author) ? Environment.UserName : stampEventArgs.Author,
                        Content = stampEventArgs.Content,
                        Locked = stampEventArgs.Locked
                    };
                }

            }

            return null;
        }
    }
}
