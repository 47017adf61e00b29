/*
 * Holds a hit-test outcome: whether an annotation was hit, its type, the visual hit and a
 * multi-select flag.
 */
using System;
using System.Windows;

namespace MiveVo.PdfViewer
{
    internal class AnnotHitResult
    {
        public Boolean IsHitOnAnnot
        {
            get; set;
        }

        public AnnotEvent.AnnotArgsType HitAnnotType
        {
            get; set;
        }

        public Boolean IsHitMultiSelect
        {
            get; set;
        }

        public VisualElement HitAnnot { get; set; }

        /// <summary>
        /// True only when a hit exists and its type is WidgetViewForm.
        /// </summary>
        public Boolean IsHitOnForm { get { if (IsHitOnAnnot && HitAnnotType == AnnotEvent.AnnotArgsType.WidgetViewForm) { return true; } return false; } }

        /// <summary>
        /// Starts as a miss: both flags false, type AnnotNone, HitAnnot null.
        /// </summary>
        public AnnotHitResult()
        {
            IsHitOnAnnot = false;
            IsHitMultiSelect = false;
            HitAnnotType = AnnotEvent.AnnotArgsType.AnnotNone;
        }
    }
}
