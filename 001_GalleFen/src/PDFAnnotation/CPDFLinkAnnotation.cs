/*
 * Wraps a native link annotation. A link can carry an action object, which is loaded on first
 * request, cached, and released when it is replaced or when the annotation is released.
 * Destinations are read and written straight through native calls with the owning document's
 * handle and are never cached.
 */
using GalleFen.NativeMethod;
using GalleFen.PDFDocument;
using GalleFen.PDFDocument.Action;
using GalleFen.PDFPage;
using System;

namespace GalleFen.PDFAnnotation
{
    /// <summary>
    /// Link annotation.
    /// </summary>
    public class CPDFLinkAnnotation : CPDFAnnotation
    {
        /// <summary>
        /// Cached action owned by this annotation and released in ReleaseAnnot or when
        /// SetLinkAction replaces it with a different object.
        /// </summary>
        private CPDFAction action = null;

        internal CPDFLinkAnnotation(CPDFPage page, IntPtr annotPtr) : base(page, annotPtr, C_ANNOTATION_TYPE.C_ANNOTATION_LINK)
        {

        }

        /// <summary>
        /// Setting the link action.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool SetLinkAction(CPDFAction action)
        {
            // The native link is updated first; the previous action is released only when it is a
            // different object, so setting the same action again doesn't release it.
            if(!CPDFNative.SetLinkAction(AnnotPtr, action.ActionPtr)) {
                return false;
            }
            if(this.action!=null && this.action!=action) {
                this.action.Release();
            }
            this.action = action;
            return true;
        }

        /// <summary>
        /// Get Link Operations.
        /// </summary>
        /// <returns></returns>
        public CPDFAction GetLinkAction()
        {
            // A cached action is returned before validity is checked.
            if(action!=null) {
                return action;
            }
            if(!IsValid()) {
                return null;
            }
            IntPtr actionPtr = CPDFNative.GetLinkAction(AnnotPtr);
            if(actionPtr==IntPtr.Zero) {
                return null;
            }
            // The native action type selects which CPDFAction subclass InstanceAction builds
            // around the pointer.
            C_ACTION_TYPE type = CPDFNative.GetActionType(actionPtr);
            action = CPDFAction.InstanceAction(type, actionPtr);
            return action;
        }

        /// <summary>
        /// Get Link Destination.
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public CPDFDestination GetDestination(CPDFDocument document)
        {
            if (!IsValid()) {
                return null;
            }
            int pageIndex = 0;
            float posX = 0;
            float posY = 0;
            float zoom = 0;
            // The four values are filled by ref; a false native result returns null instead of a
            // destination with zeros.
            if (!CPDFNative.GetLinkDestination(document.DocumentPtr, AnnotPtr, ref pageIndex, ref posX, ref posY, ref zoom)) {
                return null;
            }
            return new CPDFDestination()
            {
                PageIndex = pageIndex,
                Position_X = posX,
                Position_Y = posY,
                Zoom = zoom
            };
        }

        /// <summary>
        /// Set Link Destination.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="dest"></param>
        /// <returns></returns>
        public bool SetDestination(CPDFDocument document, CPDFDestination dest)
        {
            if (!IsValid()) {
                return false;
            }
            // The destination is passed field by field and nothing is cached.
            return CPDFNative.SetLinkDestination(document.DocumentPtr, AnnotPtr, dest.PageIndex, dest.Position_X, dest.Position_Y, dest.Zoom);
        }

        /// <summary>
        /// The owned action is released and cleared before the base releases the annotation.
        /// </summary>
        public override void ReleaseAnnot()
        {
            if(action!=null) {
                action.Release();
                action = null;
            }
            base.ReleaseAnnot();
        }

    }
}
