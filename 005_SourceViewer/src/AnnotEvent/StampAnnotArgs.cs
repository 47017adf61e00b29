/*
 * Holds a stamp annotation whose picture can come from raw BGRA pixel bytes, an image file on disk
 * or freehand ink strokes, along with stamp text, type and styling fields. GetStampDrawing turns
 * whichever source is usable into a WriteableBitmap, caches it in ImageData and records SaveWidth
 * and SaveHeight. Later calls return that cache. SetInkData supplies the ink source.
 * ReduceStampArgs encodes the drawing to PNG in ImageStream and drops the pixel data. Clone
 * duplicates the image buffers, point lists and stream, and only opacity, note text, lock and
 * author are editable through UpdateAnnotAttrib.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiveVo.AnnotEvent
{
    /// <summary>
    /// 传递 章印批注属性参数
    /// </summary>
    public class StampAnnotArgs : AnnotHandlerEventArgs
    {
        /// <summary>
        /// 透明度
        /// </summary>
        public double Opacity;

        /// <summary>
        /// 本地图片路径
        /// </summary>
        public string ImagePath = string.Empty;

        /// <summary>
        /// 图片最大宽度
        /// </summary>
        public int MaxWidth = 300;

        /// <summary>
        /// 图片最大高度
        /// </summary>
        public int MaxHeight = 200;

        /// <summary>
        /// 图片数据
        /// </summary>
        public byte[] ImageArray;

        /// <summary>
        /// 图片宽度
        /// </summary>
        public int ImageWidth;

        /// <summary>
        /// 图片高度
        /// </summary>
        public int ImageHeight;

        /// <summary>
        /// 保存的图片宽度
        /// </summary>
        internal int SaveWidth;

        /// <summary>
        /// 保存的图片高度
        /// </summary>
        internal int SaveHeight;

        /// <summary>
        /// 墨迹批注数据
        /// </summary>
        internal List<List<Point>> RawPointList = new List<List<Point>>();

        /// <summary>
        /// 外联文字
        /// </summary>
        public string StampText = string.Empty;

        /// <summary>
        /// 日期文字
        /// </summary>
        public string StampTextDate = string.Empty;

        /// <summary>
        /// 章印类型
        /// </summary>
        public StampType Type;

        /// <summary>
        /// 文字的大小类型
        /// </summary>
        public TextStampSharp TextSharp;

        /// <summary>
        /// 文字颜色
        /// </summary>
        public TextStampColor TextColor;

        /// <summary>
        /// 绘图墨迹数据
        /// </summary>
        public WriteableBitmap ImageData { get; internal set; }

        /// <summary>
        /// 是否已保存
        /// </summary>
        internal bool IsSaved;

        /// <summary>
        /// 墨迹宽度
        /// </summary>
        internal double InkThickness;

        /// <summary>
        /// 墨迹颜色
        /// </summary>
        internal Color InkColor;

        /// <summary>
        /// 墨迹是否保存
        /// </summary>
        internal bool SaveAsInk;

        /// <summary>
        /// EMF批注时保留图片数据
        /// </summary>
        internal MemoryStream ImageStream;

        /// <summary>
        /// 构造函数
        /// </summary>
        public StampAnnotArgs()
            : base()
        {
            EventType = AnnotArgsType.AnnotStamp;
        }

        /// <summary>
        /// 批注是否相同
        /// </summary>
        /// <param name="compareArgs">对比的参数</param>
        /// <returns>true [bool]: 相同</returns>
        public override bool CheckDataEqual(AnnotHandlerEventArgs compareArgs)
        {
            bool isEqual = true;

            // Only stamp arguments can match, and this test guards the cast that follows.
            if (compareArgs.EventType != AnnotArgsType.AnnotStamp)
            {
                return false;
            }

            StampAnnotArgs innerCompareArgs = (StampAnnotArgs)compareArgs;

            // Image size is compared, but the pixel bytes, file path and ink points are not. Two
            // same-sized stamps with different pictures therefore compare equal when their other
            // listed fields match.
            isEqual = isEqual && ClientRect == innerCompareArgs.ClientRect;
            isEqual = isEqual && Opacity == innerCompareArgs.Opacity;
            isEqual = isEqual && Type == innerCompareArgs.Type;
            isEqual = isEqual && TextSharp == innerCompareArgs.TextSharp;
            isEqual = isEqual && TextColor == innerCompareArgs.TextColor;
            isEqual = isEqual && StampText == innerCompareArgs.StampText;
            isEqual = isEqual && StampTextDate == innerCompareArgs.StampTextDate;
            isEqual = isEqual && ImageWidth == innerCompareArgs.ImageWidth;
            isEqual = isEqual && ImageHeight == innerCompareArgs.ImageHeight;
            isEqual = isEqual && Content == innerCompareArgs.Content;
            isEqual = isEqual && Locked == innerCompareArgs.Locked;
            isEqual = isEqual && Author == innerCompareArgs.Author;

            return isEqual;
        }

        /// <summary>
        /// 批注属性参数
        /// </summary>
        /// <param name="attrib">注释参数</param>
        /// <param name="updateData">更新数据</param>
        internal override void UpdateAnnotAttrib(AnnotAttrib attrib, object updateData)
        {
            switch (attrib)
            {
                // The Transparency attribute is stored in Opacity. Images, stamp text and type
                // have no case here and cannot be changed this way.
                case AnnotAttrib.Transparency:
                    Opacity = Convert.ToDouble(updateData);
                    break;
                case AnnotAttrib.NoteText:
                    Content = (string)updateData;
                    break;
                case AnnotAttrib.Locked:
                    // Convert.ToBoolean turns null into false and also accepts numbers, where the
                    // other argument classes unbox and throw on null.
                    Locked = Convert.ToBoolean(updateData);
                    break;
                case AnnotAttrib.Author:
                    Author = (string)updateData;
                    break;
                default:
                    break;
            }
            if (!ChangedAttribList.Contains(attrib))
            {
                ChangedAttribList.Add(attrib);
            }
        }

        /// <summary>
        /// 获取批注参数
        /// </summary>
        /// <returns></returns>
        internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
        {
            // Mirrors the four UpdateAnnotAttrib cases, again reading Opacity under the
            // Transparency key.
            return new Dictionary<AnnotAttrib, object>
            {
                { AnnotAttrib.Transparency, Opacity },
                { AnnotAttrib.NoteText, Content },
                { AnnotAttrib.Locked, Locked },
                { AnnotAttrib.Author, Author }
            };
        }

        /// <summary>
        /// 获取图片
        /// </summary>
        /// <returns> 图片 [<see cref="WriteableBitmap"/>]: 圖片 </returns>
        public WriteableBitmap GetStampDrawing()
        {
            // A cached bitmap takes priority over every source, so changing ImageArray, ImagePath
            // or the ink points has no effect while ImageData is set.
            if (ImageData != null)
            {
                return ImageData;
            }

            // Any exception from decoding, pixel copying or rendering is swallowed, and the method
            // falls through to return null.
            try
            {
                //第一优先尝试转换字节图片数据
                if (ImageArray != null && ImageArray.Length > 0 && ImageWidth > 0 && ImageHeight > 0)
                {
                    // ImageArray is read as Bgra32 with a stride of ImageWidth * 4 bytes, so it
                    // must hold at least ImageWidth * ImageHeight * 4 bytes. A shorter array makes
                    // WritePixels throw, and the result is null.
                    WriteableBitmap wb = new WriteableBitmap(ImageWidth, ImageHeight, 96, 96, PixelFormats.Bgra32, null);
                    wb.WritePixels(new Int32Rect(0, 0, ImageWidth, ImageHeight), ImageArray, ImageWidth * 4, 0);

                    ImageData = wb;
                    // The scale fits the image inside MaxWidth by MaxHeight without enlarging it.
                    // A 600 x 300 image gives min(0.5, 0.667) = 0.5 and saves as 300 x 150, while
                    // 100 x 50 gives min(3, 4) = 3, which is clamped to 1. In this branch
                    // ImageData keeps the full size and only SaveWidth and SaveHeight shrink.
                    double scale = Math.Min((double)MaxWidth / ImageWidth, (double)MaxHeight / ImageHeight);
                    scale = Math.Min(scale, 1.0f);
                    SaveWidth = (int)(scale * ImageWidth);
                    SaveHeight = (int)(scale * ImageHeight);

                    return ImageData;
                }
                else if (ImagePath != null && ImagePath.Length > 0 && File.Exists(ImagePath))
                {
                    //第二优先加载本地路径特定解析格式
                    using (FileStream fs = File.OpenRead(ImagePath))
                    {
                        string strExt = System.IO.Path.GetExtension(ImagePath).ToLower();
                        BitmapFrame frame = null;
                        var decoder = BitmapDecoder.Create(fs, BitmapCreateOptions.None, BitmapCacheOption.Default);
                        // Only the first frame of a multi-frame file is used. If no frame decodes,
                        // the method moves on to the ink source.
                        if (decoder != null && decoder.Frames.Count > 0)
                        {
                            frame = decoder.Frames[0];
                        }

                        if (frame != null)
                        {
                            // ImageArray receives the full-size pixels, converted to Bgra32 when
                            // the file uses another format. ImageData, built below, is decoded at
                            // the reduced save size instead.
                            ImageArray = new byte[frame.PixelWidth * frame.PixelHeight * 4];
                            ImageWidth = frame.PixelWidth;
                            ImageHeight = frame.PixelHeight;

                            double scale = Math.Min((double)MaxWidth / ImageWidth, (double)MaxHeight / ImageHeight);
                            scale = Math.Min(scale, 1.0f);
                            SaveWidth = (int)(scale * ImageWidth);
                            SaveHeight = (int)(scale * ImageHeight);

                            if (frame.Format != PixelFormats.Bgra32)
                            {
                                FormatConvertedBitmap convertFormat = new FormatConvertedBitmap(frame, PixelFormats.Bgra32, frame.Palette, 0.0f);
                                convertFormat.CopyPixels(ImageArray, frame.PixelWidth * 4, 0);
                            }
                            else
                            {
                                frame.CopyPixels(ImageArray, frame.PixelWidth * 4, 0);
                            }

                            BitmapImage image = new BitmapImage();
                            image.BeginInit();
                            // The decoder has already read the stream, so it is rewound before the
                            // BitmapImage reads it again. OnLoad makes EndInit consume the whole
                            // stream at once, before the using block closes the file.
                            fs.Seek(0, SeekOrigin.Begin);
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.CreateOptions = BitmapCreateOptions.None;
                            // Setting both decode sizes scales the image to exactly SaveWidth by
                            // SaveHeight. A very elongated image such as 10000 x 10 gives scale
                            // 0.03 and a save height of 0. The zero-sized buffer or bitmap then
                            // throws into the catch, yielding null.
                            image.DecodePixelWidth = SaveWidth;
                            image.DecodePixelHeight = SaveHeight;
                            image.StreamSource = fs;
                            image.EndInit();

                            byte[] scaleArray = new byte[SaveWidth * SaveHeight * 4];
                            image.CopyPixels(scaleArray, SaveWidth * 4, 0);

                            WriteableBitmap wb = new WriteableBitmap(SaveWidth, SaveHeight, 96, 96, PixelFormats.Bgra32, null);
                            wb.WritePixels(new Int32Rect(0, 0, SaveWidth, SaveHeight), scaleArray, SaveWidth * 4, 0);
                            ImageData = wb;

                            return ImageData;
                        }
                    }
                }

                // Reached when neither the byte array nor the file produced an image. The strokes
                // are drawn as vector lines and rendered into a bitmap.
                if (RawPointList != null && RawPointList.Count > 0)
                {
                    //绘制矢量图
                    GeometryGroup geometryGroup = new GeometryGroup();
                    // -1 marks that no point has been seen yet. The first point sets all four
                    // edges, and each later point can only widen the box.
                    int left = -1;
                    int top = -1;
                    int right = -1;
                    int bottom = -1;

                    #region 记录四个边

                    foreach (List<Point> pts in RawPointList)
                    {
                        for (int j = 0; j < pts.Count; j++)
                        {
                            Point pt = pts[j];
                            if (left == -1)
                            {
                                left = (int)pt.X;
                                right = (int)pt.X;
                                top = (int)pt.Y;
                                bottom = (int)pt.Y;
                            }
                            else
                            {
                                left = (int)Math.Min(left, pt.X);
                                right = (int)Math.Max(right, pt.X);
                                top = (int)Math.Min(top, pt.Y);
                                bottom = (int)Math.Max(bottom, pt.Y);
                            }
                        }
                    }
                    #endregion 记录四个边

                    // The box must have positive width and height and non-negative edges. A lone
                    // point, or strokes lying on one horizontal or vertical line, fail this test
                    // and end in null.
                    if (left >= 0 && right > left && top >= 0 && bottom > top)
                    {
                        List<List<Point>> checkRawPointList = new List<List<Point>>();
                        foreach (List<Point> pts in RawPointList)
                        {
                            PathGeometry pathGeometry = new PathGeometry();
                            PathFigureCollection pfc = new PathFigureCollection();
                            PathFigure pf = new PathFigure();
                            pfc.Add(pf);
                            pathGeometry.Figures = pfc;
                            geometryGroup.Children.Add(pathGeometry);

                            List<Point> checkPts = new List<Point>();
                            for (int j = 0; j < pts.Count; j++)
                            {
                                Point thisPoint = pts[j];
                                // Points are shifted so the box's top-left becomes the origin,
                                // then passed through Helpers.GetDpiUnrelatedPoint. For example,
                                // strokes spanning (10, 20) to (50, 80) become (0, 0) to (40, 60)
                                // before that conversion.
                                thisPoint = Helpers.GetDpiUnrelatedPoint(new Point(thisPoint.X - left, thisPoint.Y - top));
                                checkPts.Add(thisPoint);
                                // The first point opens the figure and each later point adds a
                                // straight segment, so a stroke of n points yields n - 1 segments.
                                if (j == 0)
                                {
                                    pf.StartPoint = thisPoint;
                                }
                                else
                                {
                                    LineSegment ls = new LineSegment();
                                    ls.Point = thisPoint;
                                    pf.Segments.Add(ls);
                                }
                            }

                            // An empty stroke still adds an empty figure to the drawing but is
                            // dropped from the stored point list.
                            if (checkPts.Count > 0)
                            {
                                checkRawPointList.Add(checkPts);
                            }
                        }

                        int w = Helpers.GetDpiUnrelatedNum(right - left);
                        int h = Helpers.GetDpiUnrelatedNum(bottom - top);

                        // RawPointList is replaced by the shifted, converted points, so it no
                        // longer holds the coordinates SetInkData supplied.
                        RawPointList = checkRawPointList;

                        DrawingVisual drawingVisual = new DrawingVisual();
                        DrawingContext drawingContext = drawingVisual.RenderOpen();
                        // Ink colour and thickness come from SetInkData and keep their default
                        // values if it was never called.
                        Pen pen = new Pen(new SolidColorBrush(InkColor), InkThickness);
                        drawingContext?.DrawGeometry(null, pen, geometryGroup);
                        drawingContext.Close();

                        // The bitmap is w by h, the box width and height passed through
                        // Helpers.GetDpiUnrelatedNum, rendered at 96 DPI.
                        RenderTargetBitmap renderBitmap = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
                        renderBitmap.Render(drawingVisual);

                        byte[] buffer = new byte[renderBitmap.PixelWidth * renderBitmap.PixelHeight * 4];
                        renderBitmap.CopyPixels(
                                    new Int32Rect(0, 0, renderBitmap.PixelWidth, renderBitmap.PixelHeight),
                                    buffer,
                                    renderBitmap.PixelWidth * 4,
                                    0);

                        // The rendered pixels are copied into a WriteableBitmap so the ink result
                        // has the same type as the other sources. At 96 DPI its Width and Height
                        // in device-independent units equal its pixel counts, which become
                        // SaveWidth and SaveHeight.
                        WriteableBitmap wbCrossInk = new WriteableBitmap(renderBitmap.PixelWidth, renderBitmap.PixelHeight, 96, 96, PixelFormats.Bgra32, null);
                        wbCrossInk.WritePixels(new Int32Rect(0, 0, renderBitmap.PixelWidth, renderBitmap.PixelHeight), buffer, renderBitmap.PixelWidth * 4, 0);

                        //获取缩放的点数
                        SaveWidth = (int)wbCrossInk.Width;
                        SaveHeight = (int)wbCrossInk.Height;

                        ImageData = wbCrossInk;
                        return ImageData;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached when no source produced an image or an exception was caught. ImageData stays
            // null in both cases, so a later call tries again.
            return null;
        }

        /// <summary>
        /// 获取章印图片
        /// </summary>
        /// <param name="format">图像的格式</param>
        /// <param name="stride">图像数据行长（字节数）</param>
        /// <returns>Image</returns>
        public WriteableBitmap GetStampDrawing(PixelFormat format, int stride)
        {
            // Unlike the parameterless overload, this one uses only the cache or ImageArray and
            // never the file or ink sources. The caller chooses the pixel format and stride, and
            // exceptions are not caught, so a stride or array length that does not fit the format
            // throws to the caller.
            if (ImageData != null)
            {
                return ImageData;
            }

            //第一优先尝试转换字节图片数据
            if (ImageArray != null && ImageArray.Length > 0 && ImageWidth > 0 && ImageHeight > 0)
            {
                WriteableBitmap wb = new WriteableBitmap(ImageWidth, ImageHeight, 96, 96, format, null);
                wb.WritePixels(new Int32Rect(0, 0, ImageWidth, ImageHeight), ImageArray, stride, 0);

                ImageData = wb;
                // Uses the same fit-inside-the-box scale as the other overload, and ImageData
                // keeps the full size.
                double scale = Math.Min((double)MaxWidth / ImageWidth, (double)MaxHeight / ImageHeight);
                scale = Math.Min(scale, 1.0f);
                SaveWidth = (int)(scale * ImageWidth);
                SaveHeight = (int)(scale * ImageHeight);

                return ImageData;
            }

            return null;
        }

        /// <summary>
        /// 墨迹批注数据
        /// </summary>
        public void SetInkData(List<List<Point>> inkData, double inkThickness, Color inkColor, bool saveAsInk = true)
        {
            // The caller's list is stored, not copied, so later edits to it are seen here. An
            // already cached ImageData is kept and still returned by GetStampDrawing.
            RawPointList = inkData;
            InkThickness = inkThickness;
            InkColor = inkColor;
            SaveAsInk = saveAsInk;
        }

        /// <summary>
        /// 克隆函数
        /// </summary>
        /// <returns></returns>
        internal override AnnotHandlerEventArgs Clone()
        {
            // AnnotVisual is cleared, and the change list, pixel bytes, bitmap, point lists and
            // stream are each duplicated below rather than shared with the copy.
            StampAnnotArgs cloneData = new StampAnnotArgs
            {
                AnnotIndex = AnnotIndex,
                Author = Author,
                Content = Content,
                CreateTime = CreateTime,
                EventType = EventType,
                MarkupContent = MarkupContent,
                PageIndex = PageIndex,
                UpdateTime = UpdateTime,
                AnnotVisual = null,
                ChangedAttribList = new List<AnnotAttrib>(ChangedAttribList),
                ClientRect = ClientRect,
                Locked = Locked
            };

            //处理ImageArray
            if (ImageArray != null && ImageArray.Length > 0)
            {
                cloneData.ImageArray = new byte[ImageArray.Length];
                ImageArray.CopyTo(cloneData.ImageArray, 0);
            }

            //处理ImageData
            if (ImageData != null)
            {
                cloneData.ImageData = ImageData.Clone();
            }

            cloneData.ImageHeight = ImageHeight;
            cloneData.ImagePath = ImagePath;
            cloneData.ImageWidth = ImageWidth;
            cloneData.MaxHeight = MaxHeight;
            cloneData.MaxWidth = MaxWidth;
            cloneData.Opacity = Opacity;
            cloneData.SaveHeight = SaveHeight;
            cloneData.SaveWidth = SaveWidth;
            cloneData.StampText = StampText;
            cloneData.StampTextDate = StampTextDate;
            cloneData.TextColor = TextColor;
            cloneData.TextSharp = TextSharp;
            cloneData.Type = Type;
            cloneData.Locked = Locked;
            // ConvertAll copies each inner list, and Point is a struct, so the copies hold their
            // own point values.
            cloneData.RawPointList = RawPointList?.ConvertAll(pts => new List<Point>(pts));
            cloneData.InkThickness = InkThickness;
            cloneData.InkColor = InkColor;
            cloneData.SaveAsInk = SaveAsInk;
            // ToArray copies the whole stream regardless of its current position, and the new
            // stream starts at position 0.
            cloneData.ImageStream = ImageStream != null ? new MemoryStream(ImageStream.ToArray()) : null;
            return cloneData;
        }

        /// <summary>
        /// 减少不必要数据
        /// </summary>
        internal void ReduceStampArgs()
        {
            // Failures are swallowed. For example, if GetStampDrawing returns null,
            // BitmapFrame.Create throws, which leaves ImageStream null and the pixel data in
            // place.
            try
            {
                //墨迹批注且需在保存为pdf时再处理
                if (ImageStream == null)
                {
                    //ImageData转存ImageStream

                    GetStampDrawing();
                    // The first GetStampDrawing call builds and caches the bitmap, so the second
                    // returns the cached one. The PNG goes into a new MemoryStream whose position
                    // is left at its end.
                    var pngEncoder = new PngBitmapEncoder();
                    var bitmap = BitmapFrame.Create(GetStampDrawing());
                    pngEncoder.Frames.Add(bitmap);
                    ImageStream = new MemoryStream();
                    pngEncoder.Save(ImageStream);

                    // Dropping the pixel data frees memory, but GetStampDrawing never reads
                    // ImageStream. Later calls can therefore only rebuild the picture from
                    // ImagePath or RawPointList.
                    ImageArray = null;
                    ImageData = null;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
