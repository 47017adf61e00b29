using System;
using System.Windows;

namespace GalleFen.PDFDocument
{
    using GalleFen.NativeMethod;
    using System.Collections.Generic;
    using GalleFen.PDFDocument.Action;
    using System.Diagnostics;

    /// <summary>
    /// Represents a outline (bookmark) in a PDF document
    /// </summary>
    public class CPDFOutline
    {
        internal IntPtr OutlinePtr = IntPtr.Zero;
        private CPDFOutline parent = null;
        private CPDFAction action = null;
        private CPDFDestination dest = null;
        /// <summary>
        /// Gets or gets  the outline title
        /// </summary>
        public string Title { get; private set; } = null;

        /// 
        /// Gets the level of the outline (root outline is -1)
        /// 
        public int Level { get; private set; } = -1;

        /// <summary>
        /// Gets the list of child outlines
        /// </summary>
        public List<CPDFOutline> ChildList { get; private set; } = null;

        /// <summary>
        /// Initializes a new instance of the CPDFOutline class with the specified outline pointer.
        /// </summary>
        /// <param name="outlinePtr">The pointer to the PDF outline.</param>
        internal CPDFOutline(IntPtr outlinePtr)
        {
            OutlinePtr = outlinePtr;
            ChildList = new List<CPDFOutline>();
        }

        private static void RecurseOutline(IntPtr docPtr, CPDFOutline parent)
        {
            var current = CPDFNative.GetFirst(parent.OutlinePtr);
            while (CPDFNative.IsValid(current))
            {
                var childOutline = new CPDFOutline(current);
                childOutline.Title = CPDFNative.GetTitle(current);
                childOutline.Level = parent.Level + 1;
                childOutline.parent = parent;
                parent.ChildList.Add(childOutline);
                RecurseOutline(docPtr, childOutline);

                current = CPDFNative.GetNext(current);
            }
            CPDFNative.ClearOutline(current);
            current = IntPtr.Zero;
        }
        internal static List<CPDFOutline> LoadOutlineList(IntPtr docPtr, IntPtr outlineRootPtr)
        {
            var outlineList = new List<CPDFOutline>();

            if (!CPDFNative.IsValid(outlineRootPtr))
            {
                CPDFNative.ClearOutline(outlineRootPtr);
                outlineRootPtr = IntPtr.Zero;
                return outlineList;
            }

            IntPtr first = CPDFNative.GetFirst(outlineRootPtr);

            if (!CPDFNative.IsValid(first))
            {
                CPDFNative.ClearOutline(first);
                first = IntPtr.Zero;
                return outlineList;
            }

            var firstCPDFOutline = new CPDFOutline(first);
            firstCPDFOutline.Title = CPDFNative.GetTitle(first);
            firstCPDFOutline.Level = 0;
            outlineList.Add(firstCPDFOutline);

            var next = CPDFNative.GetNext(first);
            while (CPDFNative.IsValid(next))
            {
                var outlineN = new CPDFOutline(next);
                outlineN.Title = CPDFNative.GetTitle(next);
                outlineN.Level = 0;
                outlineList.Add(outlineN);
                next = CPDFNative.GetNext(next);
            }

            foreach (var outline in outlineList)
            {
                RecurseOutline(docPtr, outline);
            }

            CPDFNative.ClearOutline(next);
            next = IntPtr.Zero;

            return outlineList;
        }
        internal static void ClearOutline(CPDFOutline outline)
        {
            CPDFNative.ClearOutline(outline.OutlinePtr);
            outline.OutlinePtr = IntPtr.Zero;

            if (outline.ChildList != null)
            {
                foreach (var child in outline.ChildList)
                {
                    ClearOutline(child);
                }
            }
        }
        /// <summary>
        /// Returns a boolean value indicating whether the object is valid.
        /// </summary>
        /// <returns>True if the object is valid; otherwise, false.</returns>
        public bool IsValid()
        {
            return CPDFNative.IsValid(OutlinePtr);
        }
        internal CPDFOutline GetFirst()
        {
            return new CPDFOutline(CPDFNative.GetFirst(OutlinePtr));
        }
        internal CPDFOutline GetNext()
        {
            return new CPDFOutline(CPDFNative.GetNext(OutlinePtr));
        }

        /// <summary>
        /// Sets the title of the outline (bookmark).
        /// </summary>
        /// <param name="title">The title to set.</param>
        /// <returns>True if the title is successfully set, false otherwise.</returns>
        public bool SetTitle(string title)
        {
            if (!CPDFSDKVerifier.EditOutline)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetTitle(OutlinePtr, title);
            Title = title;
            return true;
        }
        /// <summary>
        /// Sets the action for the outline.
        /// </summary>
        /// <param name="action">The CPDFAction to set as the outline's action.</param>
        /// <returns>True if the action is successfully set, false otherwise.</returns>
        public bool SetAction(CPDFAction action)
        {
            if (!CPDFSDKVerifier.EditOutline)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetOutlineAction(OutlinePtr, action.ActionPtr);
            if (this.action != null && this.action != action)
            {
                this.action.Release();
            }
            this.action = action;
            return true;
        }

        /// <summary>
        /// Gets the CPDFAction associated with the current CPDFOutline object.
        /// </summary>
        /// <returns>The CPDFAction associated with the current CPDFOutline object, or null if no action is found.</returns>
        public CPDFAction GetAction()
        {
            if (action != null)
            {
                return action;
            }
            if (!IsValid())
            {
                return null;
            }
            IntPtr actionPtr = CPDFNative.GetOutlineAction(OutlinePtr);
            if (actionPtr == IntPtr.Zero)
            {
                return null;
            }
            var actionType = CPDFNative.GetActionType(actionPtr);
            action = CPDFAction.InstanceAction(actionType, actionPtr);
            return action;
        }

        /// <summary>
        /// Gets the destination for the outline (bookmark).
        /// </summary>
        /// <param name="document">The CPDFDocument object representing the PDF document.</param>
        /// <returns>The CPDFDestination object representing the destination, or null if the destination is not found.</returns>
        public CPDFDestination GetDestination(CPDFDocument document)
        {
            if (dest != null)
            {
                return dest;
            }
            if (!IsValid())
            {
                return null;
            }

            int PageIndex = 0;
            float PositionX = 0;
            float PositionY = 0;
            float Zoom = 0;
            if (!CPDFNative.GetOutlineDestination(document.DocumentPtr, OutlinePtr, ref PageIndex, ref PositionX, ref PositionY, ref Zoom))
            {
                return null;
            }
            dest = new CPDFDestination();
            dest.PageIndex = PageIndex;
            dest.Position_X = PositionX;
            dest.Position_Y = PositionY;
            dest.Zoom = Zoom;
            return dest;
        }
        /// <summary>
        /// Sets the destination for this outline. 
        /// </summary>
        /// <param name="document">The PDF document.</param>
        /// <param name="dest">The destination to set.</param>
        /// <returns>True if the destination was set successfully, false otherwise.</returns>
        public bool SetDestination(CPDFDocument document, CPDFDestination dest)
        {
            if (!CPDFSDKVerifier.EditOutline)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (!IsValid())
            {
                return false;
            }
            CPDFNative.SetOutlineDestination(document.DocumentPtr, OutlinePtr, dest.PageIndex, dest.Position_X, dest.Position_Y, dest.Zoom);
            this.dest = dest;
            return true;
        }

        /// <summary>
        /// Gets the parent outline of the current outline.
        /// </summary>
        /// <returns>The parent outline of the current outline.</returns>
        public CPDFOutline GetParent()
        {
            return parent;
        }
        internal void SetParent(CPDFOutline parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Inserts a child outline at the specified index.
        /// </summary>
        /// <param name="document">The CPDFDocument instance.</param>
        /// <param name="index">The index at which to insert the child outline.</param>
        /// <param name="outline">The inserted outline.</param>
        /// <returns>True if the child outline was successfully inserted; otherwise, false.</returns>
        public bool InsertChildAtIndex(CPDFDocument document, int index, ref CPDFOutline outline)
        {
            if (!CPDFSDKVerifier.EditOutline)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (!IsValid())
            {
                return false;
            }
            if (index < 0 || index > ChildList.Count)
            {
                return false;
            }
            var outlinePtr = CPDFNative.InsertChildAtIndex(document.DocumentPtr, OutlinePtr, index);
            outline = new CPDFOutline(outlinePtr);
            outline.Level = Level + 1;
            outline.parent = this;
            ChildList.Insert(index, outline);
            return true;
        }

        /// <summary>
        /// Moves a child outline to a specified index.
        /// </summary>
        /// <param name="document">The CPDFDocument instance.</param>
        /// <param name="child">The child outline to be moved.</param>
        /// <param name="index">The index at which to move the child outline.</param>
        /// <returns>True if the child outline was successfully moved, otherwise false.</returns>
        public bool MoveChildAtIndex(CPDFDocument document, CPDFOutline child, int index)
        {
            if (!CPDFSDKVerifier.EditOutline)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (!IsValid())
            {
                return false;
            }
            if (!CPDFNative.MoveChildAtIndex(document.DocumentPtr, OutlinePtr, child.OutlinePtr, index))
            {
                return false;
            }
            child.parent?.ChildList.Remove(child);
            ChildList.Insert(Math.Min(index, ChildList.Count), child);
            child.parent = this;
            child.SetBranchLevel(Level + 1);
            return true;
        }

        private void SetBranchLevel(int level)
        {
            Level = level;
            ChildList.ForEach(item => item.SetBranchLevel(level + 1));
        }

        /// <summary>
        /// Removes the outline from its parent document.
        /// </summary>
        /// <param name="document">The CPDFDocument instance representing the parent document.</param>
        /// <returns>True if the outline was successfully removed from the parent document, false otherwise.</returns>
        public bool RemoveFromParent(CPDFDocument document)
        {
            if (!CPDFSDKVerifier.EditOutline)
            {
                Trace.WriteLine("Your license does not support this feature, please upgrade your license privilege.");
                return false;
            }
            if (!IsValid())
            {
                return false;
            }
            if (!CPDFNative.RemoveFromParent(document.DocumentPtr, OutlinePtr))
            {
                return false;
            }
            parent?.ChildList.Remove(this);
            return true;
        }
    }
}
