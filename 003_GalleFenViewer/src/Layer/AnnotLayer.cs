/*
 * Turns a list of annotation records into drawable annotation and form objects, and controls how
 * they are shown and picked. UpdataRenderFrame rebuilds AnnotList and sends widget records through
 * UpdataFormFrame. Draw then rebuilds the layer's children from that list but sets plain
 * highlights aside, and DrawHighlights later draws those against a RenderTargetBitmap, so Draw
 * must run first. AnnotHitTest and GetUpdata read the same list, and the two show flags filter
 * both drawing and hit testing.
 */
using GalleFen.PDFAnnotation;
using GalleFen.PDFAnnotation.Form;
using MiveVo.Annot;
using MiveVo.BaseObject;
using MiveVo.Form;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace MiveVo.Layer
{
    public class AnnotLayer : BaseLayer
    {
        /// <summary>
        /// Rebuilt in input order on every UpdataRenderFrame. Later entries are drawn above earlier
        /// ones and win hit tests.
        /// </summary>
        List<BaseAnnot> AnnotList = null;
        /// <summary>
        /// Filled only by Draw, with entries whose exact type is HighlightAnnot; read by
        /// DrawHighlights.
        /// </summary>
        List<HighlightAnnot> HighlightsList = null;
        /// <summary>
        /// The flags are read when drawing and hit testing, so a change takes effect on the next
        /// Draw or hit test.
        /// </summary>
        private bool IsShowAnnot = true;
        private bool IsShowForm = true;

        public AnnotLayer() 
        {
            CurrentType = LayerType.kAnnot;
            AnnotList = new List<BaseAnnot>();
            HighlightsList = new List<HighlightAnnot>();
        }

        /// <summary>
        /// Discards the previous objects and creates one object per supported record. Types with an
        /// empty case, such as polygon, polyline, caret, popup and media, produce nothing and use
        /// no index. Indexes count only created non-form annotations: for records [Text, Popup,
        /// Widget, Square], Text gets 0, Square gets 1, and the form gets no index from this layer.
        /// A null annotDatas throws at the foreach.
        /// </summary>
        internal void UpdataRenderFrame(List<AnnotData> annotDatas)
        {
            if(AnnotList != null)
            {
                // Counter for SetAnnotIndex; it advances only when an object is actually created.
                int index = 0;
                AnnotList.Clear();
                foreach(AnnotData annotData in annotDatas)
                {
                    BaseAnnot baseAnnot = null;
                    switch (annotData.AnnotType)
                    {
                        case C_ANNOTATION_TYPE.kUnknown:
                            baseAnnot = new UnkownAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kText:
                            baseAnnot = new TextAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kLink:
                            baseAnnot = new LinkAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kFreeText:
                            baseAnnot = new FreeTextAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kLine:
                            baseAnnot = new LineAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kSquare:
                            baseAnnot = new SquareAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kCircle:
                            baseAnnot = new CircleAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kPDFAnnotationPolygon:
                            break;
                        case C_ANNOTATION_TYPE.kPolyLine:
                            break;
                        case C_ANNOTATION_TYPE.kHighlight:
                            baseAnnot = new HighlightAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kUnderline:
                            baseAnnot = new UnderLineAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kSquiggly:
                            baseAnnot = new SquigglyAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kStrikeout:
                            baseAnnot = new StrikeoutAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kStamp:
                            baseAnnot = new StampAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kCaret:
                            break;
                        case C_ANNOTATION_TYPE.kInk:
                            baseAnnot = new InkAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kPopup:
                            break;
                        case C_ANNOTATION_TYPE.kFileAttachment:
                            break;
                        case C_ANNOTATION_TYPE.kSound:
                            break;
                        case C_ANNOTATION_TYPE.kMovie:
                            break;
                        case C_ANNOTATION_TYPE.kWidget:
                            // UpdataFormFrame adds the widget to AnnotList itself, so baseAnnot
                            // stays null here and the widget is not indexed below.
                            UpdataFormFrame(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kScreen:
                            break;
                        case C_ANNOTATION_TYPE.kPrinterMark:
                            break;
                        case C_ANNOTATION_TYPE.kTrapNet:
                            break;
                        case C_ANNOTATION_TYPE.kWatermark:
                            break;
                        case C_ANNOTATION_TYPE.kTriD:
                            break;
                        case C_ANNOTATION_TYPE.kRedaction:
                            baseAnnot = new RedactionAnnot();
                            baseAnnot.UpdataAnnotData(annotData);
                            break;
                        case C_ANNOTATION_TYPE.kRichMedia:
                            break;
                    }

                    if (baseAnnot != null)
                    {
                        baseAnnot.SetAnnotIndex(index);
                        index++;
                        AnnotList.Add(baseAnnot);
                    }
                }
            }
        }
        /// <summary>
        /// Requires annotData.Annot to be a CPDFWidget; otherwise the as-cast yields null and
        /// reading WidgeType throws. Every listed widget type becomes a BaseForm, and an unlisted
        /// type adds nothing. The form is appended directly, without SetAnnotIndex.
        /// </summary>
        internal void UpdataFormFrame(AnnotData annotData)
        {
            BaseAnnot baseAnnot = null;
            
            CPDFWidget widget = annotData.Annot as CPDFWidget;
            switch (widget.WidgeType)
            {
                case C_WIDGET_TYPE.kUnknown:
                    {
                        baseAnnot = new BaseForm();
                        baseAnnot.UpdataAnnotData(annotData);
                    }
                    break;
                case C_WIDGET_TYPE.kButton:
                    {
                        baseAnnot = new BaseForm();
                        baseAnnot.UpdataAnnotData(annotData);
                    }
                    break;
                case C_WIDGET_TYPE.kListBox:
                    {
                        baseAnnot = new BaseForm();
                        baseAnnot.UpdataAnnotData(annotData);
                    }
                    break;
                case C_WIDGET_TYPE.kComboBox:
                    {
                        baseAnnot = new BaseForm();
                        baseAnnot.UpdataAnnotData(annotData);
                    }
                    break;
                case C_WIDGET_TYPE.kTextField:
                    {
                        baseAnnot = new BaseForm();
                        baseAnnot.UpdataAnnotData(annotData);
                    }
                    break;
                case C_WIDGET_TYPE.kRadiobutton:
                    {
                        baseAnnot = new BaseForm();
                        baseAnnot.UpdataAnnotData(annotData);
                    }
                    break;
                case C_WIDGET_TYPE.kCheckbox:
                    {
                        baseAnnot = new BaseForm();
                        baseAnnot.UpdataAnnotData(annotData);
                    }
                    break;
                case C_WIDGET_TYPE.kSignature:
                    {
                        baseAnnot = new BaseForm();
                        baseAnnot.UpdataAnnotData(annotData);
                    }
                    break;
            }

            if (baseAnnot != null)
            {
                AnnotList.Add(baseAnnot);
            }
        }

        public override void Draw()
        {
            // The children are rebuilt from scratch on each call, so hidden or removed items are
            // simply not added again.
            Children.Clear();
            if (AnnotList != null)
            {
                HighlightsList.Clear();
                foreach (var item in AnnotList)
                {
                    // This compares exact types, so a subclass of HighlightAnnot takes the normal
                    // path instead.
                    if (item.GetType() == typeof(HighlightAnnot))
                    {
                        // Not drawn here: DrawHighlights attaches and draws these.
                        HighlightsList.Add(item as HighlightAnnot);
                    }
                    else
                    {
                        if (item is BaseForm)
                        {
                            if (IsShowForm)
                            {
                                // A logically removed record keeps its object in AnnotList, but
                                // the object is neither attached nor drawn.
                                if(!item.GetAnnotData().IsLogicRemoved)
                                {
                                    this.Children.Add(item);
                                    item.Draw();
                                }
                            }
                        }
                        else 
                        {
                            if (IsShowAnnot)
                            {
                                if (!item.GetAnnotData().IsLogicRemoved)
                                {
                                    this.Children.Add(item);
                                    item.Draw();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the HighlightsList collected by the latest Draw and appends highlights after the
        /// other children, so they render above them. Draws nothing while annotations are hidden.
        /// </summary>
        public void DrawHighlights(RenderTargetBitmap renderTargetBitmap)
        {
            if (IsShowAnnot)
            {
                foreach (var item in HighlightsList)
                {
                    if (!item.GetAnnotData().IsLogicRemoved)
                    {
                        this.Children.Add(item);
                        item.Draw(renderTargetBitmap);
                    }
                }
            }
        }
        public BaseAnnot AnnotHitTest(Point point)
        {
            // Walks backwards, so when shapes overlap the entry added last, which is drawn on top,
            // is returned first. Items of a hidden category are skipped, and the result is null
            // when nothing is hit.
            for (int i = AnnotList.Count - 1; i >= 0; i--)
            {
                BaseAnnot annot = AnnotList[i];
                if (annot is BaseForm)
                {
                    if (IsShowForm)
                    {
                        // Each object hit-tests against its own visual, so only drawn content
                        // counts.
                        if (annot.AnnotHitTest(point))
                        {
                            return annot;
                        }
                    }
                    else
                        continue;
                }
                else
                {
                    if (IsShowAnnot)
                    {
                        if (annot.AnnotHitTest(point))
                        {
                            return annot;
                        }
                    }
                    else
                        continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces baseAnnot with the list entry whose index matches, for example to pick up the
        /// new object after a rebuild. The loop does not stop early, so with several matches the
        /// last one wins, and with none the argument is left as passed.
        /// </summary>
        public void GetUpdata(ref BaseAnnot baseAnnot)
        {
            foreach (BaseAnnot item in AnnotList)
            {
                if (item.GetAnnotIndex() == baseAnnot.GetAnnotIndex())
                {
                    baseAnnot = item;
                }
            }
        }

        public void SetIsShowAnnot(bool isShowAnnot) 
        {
            IsShowAnnot = isShowAnnot;
        }

        public void SetIsShowForm(bool isShowForm)
        {
            IsShowForm = isShowForm;
        }
    }
}
