using GalleFen.NativeMethod;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GalleFen.PDFDocument;
using GalleFen.Import;

namespace GalleFen.PDFDocument.Action
{
    /// <summary>
    /// Represents an action associated with a PDF document.
    /// </summary>
    public class CPDFAction
    {
        /// <summary>
        /// The native handle. It is zero when allocation failed or after Release, and every member
        /// checks it through IsValid before use.
        /// </summary>
        internal IntPtr ActionPtr { get; private set; } = IntPtr.Zero;

        /// <summary>
        /// Gets the type of the action.
        /// </summary>
        public C_ACTION_TYPE ActionType { get; private set; } = C_ACTION_TYPE.ACTION_TYPE_ERROR;

        /// <summary>
        /// Wraps an existing native action as is, with no validity check. A zero pointer gives an
        /// object whose IsValid is false.
        /// </summary>
        internal CPDFAction(C_ACTION_TYPE actionType, IntPtr actionPtr)
        {
            ActionType = actionType;
            ActionPtr = actionPtr;
        }

        /// <summary>
        /// Initializes a new instance of the CPDFAction class.
        /// </summary>
        /// <param name="actionType">The type of the action.</param>
        public CPDFAction(C_ACTION_TYPE actionType)
        {
            // If native allocation fails, the pointer stays zero and the type is
            // ACTION_TYPE_ERROR.
            ActionPtr = CPDFNative.InitAction();
            if (!IsValid())
            {
                ActionType = C_ACTION_TYPE.ACTION_TYPE_ERROR;
                return;
            }
            // If the type is rejected, the native action still exists. IsValid then stays true
            // while ActionType reports ACTION_TYPE_ERROR, so callers checking only IsValid will
            // not see the failure.
            if (CPDFNative.SetActionType(ActionPtr, actionType))
            {
                ActionType = actionType;
            }
            else
            {
                ActionType = C_ACTION_TYPE.ACTION_TYPE_ERROR;
            }
        }

        /// <summary>
        /// Returns a boolean value indicating whether the <see cref="ActionPtr"/> is valid.
        /// </summary>
        /// <returns>True if the <see cref="ActionPtr"/> is valid; otherwise, false.</returns>
        public bool IsValid()
        {
            return ActionPtr != IntPtr.Zero;
        }

        /// <summary>
        /// Releases the action associated with the CPDFAction object.
        /// </summary>
        public void Release()
        {
            // Calling Release twice is harmless because the second call sees a zero pointer and
            // returns.
            if (!IsValid())
            {
                return;
            }
            CPDFNative.ClearAction(ActionPtr);
            // Zeroing the pointer makes all later getters return their defaults ("", null or
            // false) instead of touching the cleared native action.
            ActionPtr = IntPtr.Zero;
        }

        /// <summary>
        /// Maps a native action type to its wrapper class. Only Named, GoTo, GoToR and URI get a
        /// subclass. Every other type, including JavaScript, Launch, ResetForm and SubmitForm, is
        /// wrapped as a plain CPDFAction.
        /// </summary>
        internal static CPDFAction InstanceAction(C_ACTION_TYPE actionType, IntPtr actionPtr)
        {
            switch (actionType)
            {
                case C_ACTION_TYPE.ACTION_TYPE_NAMED:
                    return new CPDFNamedAction(actionPtr);
                case C_ACTION_TYPE.ACTION_TYPE_GOTO:
                    return new CPDFGoToAction(actionPtr);
                case C_ACTION_TYPE.ACTION_TYPE_GOTOR:
                    return new CPDFGoToRAction(actionPtr);
                case C_ACTION_TYPE.ACTION_TYPE_URI:
                    return new CPDFUriAction(actionPtr);
                default:
                    return new CPDFAction(actionType, actionPtr);
            }
        }
    }

    /// <summary>
    /// Represents a GoTo action in a PDF document.
    /// </summary>
    public class CPDFGoToAction : CPDFAction
    {
        internal CPDFGoToAction(IntPtr actionPtr) : base(C_ACTION_TYPE.ACTION_TYPE_GOTO, actionPtr)
        {

        }

        /// <summary>
        /// Initializes a new instance of the CPDFGoToAction class.
        /// </summary>
        public CPDFGoToAction() : base(C_ACTION_TYPE.ACTION_TYPE_GOTO)
        {

        }

        /// <summary>
        /// Gets the destination of the GoTo action.
        /// </summary>
        /// <param name="document">The CPDFDocument object representing the PDF document.</param>
        /// <returns>The destination of the GoTo action, or null if the destination is not available.</returns>
        public CPDFDestination GetDestination(CPDFDocument document)
        {
            if (!IsValid())
            {
                return null;
            }
            // These are only out-parameters for the native call. A destination is built only when
            // that call reports success.
            int PageIndex = 0;
            float PositionX = 0;
            float PositionY = 0;
            float Zoom = 0;
            // The document must be non-null, since its DocumentPtr is read before the native call.
            if (!CPDFNative.GetDestination(ActionPtr, document.DocumentPtr, ref PageIndex, ref PositionX, ref PositionY, ref Zoom))
            {
                return null;
            }
            CPDFDestination destination = new CPDFDestination()
            {
                PageIndex = PageIndex,
                Position_X = PositionX,
                Position_Y = PositionY,
                Zoom = Zoom
            };
            return destination;
        }

        /// <summary>
        /// Sets the destination of the GoTo action.
        /// </summary>
        /// <param name="document">The CPDFDocument object representing the PDF document.</param>
        /// <param name="dest">The CPDFDestination object representing the destination.</param>
        /// <returns>True if the destination is set successfully, false otherwise.</returns>
        public bool SetDestination(CPDFDocument document, CPDFDestination dest)
        {
            if (!IsValid())
            {
                return false;
            }
            // Both document and dest must be non-null. Their fields are read directly with no
            // checks.
            return CPDFNative.SetDestination(ActionPtr, document.DocumentPtr, dest.PageIndex, dest.Position_X, dest.Position_Y, dest.Zoom);
        }
    }

    /// <summary>
    /// Represents a GoToR (Go to Remote) action in a PDF document.
    /// </summary>
    public class CPDFGoToRAction : CPDFAction
    {
        internal CPDFGoToRAction(IntPtr actionPtr) : base(C_ACTION_TYPE.ACTION_TYPE_GOTOR, actionPtr)
        {

        }
        /// <summary>
        /// Initializes a new instance of the CPDFGoToRAction class.
        /// </summary>
        public CPDFGoToRAction() : base(C_ACTION_TYPE.ACTION_TYPE_GOTOR)
        {

        }

        /// <summary>
        /// Gets the file path specified in the GoToR action.
        /// </summary>
        /// <returns>The file path specified in the GoToR action.</returns>
        public string GetFileSpec()
        {
            if (!IsValid())
            {
                // An invalid action yields an empty string rather than null. The other string
                // getters on these classes follow the same rule.
                return "";
            }
            return CPDFNative.GetFilePath(ActionPtr);
        }

        /// <summary>
        /// Sets the file specification for the CPDFGoToRAction.
        /// </summary>
        /// <param name="fileSpec">The file specification to set.</param>
        /// <returns>True if the file specification is set successfully, false otherwise.</returns>
        public bool SetFileSpec(string fileSpec)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetFilePath(ActionPtr, fileSpec);
        }

        /// <summary>
        /// Gets the destination of the GoToRAction based on the provided document.
        /// </summary>
        /// <param name="document">The CPDFDocument object representing the PDF document.</param>
        /// <returns>The destination of the GoToRAction.</returns>
        public CPDFDestination GetDestination(CPDFDocument document)
        {
            if (!IsValid())
            {
                return null;
            }
            int PageIndex = 0;
            float PositionX = 0;
            float PositionY = 0;
            float Zoom = 0;
            // Same protocol as CPDFGoToAction.GetDestination: null on an invalid action or on
            // native failure.
            if (!CPDFNative.GetDestination(ActionPtr, document.DocumentPtr, ref PageIndex, ref PositionX, ref PositionY, ref Zoom))
            {
                return null;
            }
            CPDFDestination destination = new CPDFDestination()
            {
                PageIndex = PageIndex,
                Position_X = PositionX,
                Position_Y = PositionY,
                Zoom = Zoom
            };
            return destination;
        }

        /// <summary>
        /// Sets the destination of the GoToR action in a PDF document.
        /// </summary>
        /// <param name="document">The CPDFDocument object representing the PDF document.</param>
        /// <param name="dest">The CPDFDestination object representing the destination.</param>
        /// <returns>True if the destination is set successfully, false otherwise.</returns>
        public bool SetDestination(CPDFDocument document, CPDFDestination dest)
        {
            if (!IsValid())
            {
                return false;
            }
            // Both document and dest must be non-null. Their fields are read directly with no
            // checks.
            return CPDFNative.SetDestination(ActionPtr, document.DocumentPtr, dest.PageIndex, dest.Position_X, dest.Position_Y, dest.Zoom);
        }
    }

    /// <summary>
    /// Represents a JavaScript action in a PDF document.
    /// </summary>
    internal class CPDFJSAction : CPDFAction
    {
        internal CPDFJSAction(IntPtr actionPtr) : base(C_ACTION_TYPE.ACTION_TYPE_JAVASCRIPT, actionPtr)
        {

        }

        public CPDFJSAction() : base(C_ACTION_TYPE.ACTION_TYPE_JAVASCRIPT)
        {

        }

        public string GetJavaScript()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetJavaScript(ActionPtr);
        }
    }

    /// <summary>
    /// Represents a Launch action in a PDF document.
    /// </summary>
    internal class CPDFLaunchAction : CPDFAction
    {
        internal CPDFLaunchAction(IntPtr actionPtr) : base(C_ACTION_TYPE.ACTION_TYPE_LAUNCH, actionPtr)
        {

        }
        public CPDFLaunchAction() : base(C_ACTION_TYPE.ACTION_TYPE_LAUNCH)
        {

        }

        public string GetFileSpec()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetFilePath(ActionPtr);
        }

        public bool SetFileSpec(string fileSpec)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetFilePath(ActionPtr, fileSpec);
        }
    }

    /// <summary>
    /// Represents a named action in a PDF document.
    /// </summary>
    public class CPDFNamedAction : CPDFAction
    {
        internal CPDFNamedAction(IntPtr actionPtr) : base(C_ACTION_TYPE.ACTION_TYPE_NAMED, actionPtr)
        {

        }

        /// <summary>
        /// Initializes a new instance of the CPDFNamedAction class.
        /// </summary>
        public CPDFNamedAction() : base(C_ACTION_TYPE.ACTION_TYPE_NAMED)
        {

        }

        public string GetName()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetNamedAction(ActionPtr);
        }

        public bool SetName(string name)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetNamedAction(ActionPtr, name);
        }
    }

    /// <summary>
    /// Represents a reset form action in a PDF document.
    /// </summary>
    internal class CPDFResetFormAction : CPDFAction
    {
        internal CPDFResetFormAction(IntPtr actionPtr) : base(C_ACTION_TYPE.ACTION_TYPE_RESETFORM, actionPtr)
        {

        }
        public CPDFResetFormAction() : base(C_ACTION_TYPE.ACTION_TYPE_RESETFORM)
        {

        }
    }

    /// <summary>
    /// Represents a submit form action in a PDF document.
    /// </summary>
    internal class CPDFSubmitFormAction : CPDFAction
    {
        internal CPDFSubmitFormAction(IntPtr actionPtr) : base(C_ACTION_TYPE.ACTION_TYPE_SUBMITFORM, actionPtr)
        {

        }
        public CPDFSubmitFormAction() : base(C_ACTION_TYPE.ACTION_TYPE_SUBMITFORM)
        {

        }

        public string GetUrl()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetSubmitUrl(ActionPtr);
        }
        public bool SetUrl(string url)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetSubmitUrl(ActionPtr, url);
        }

        /// <summary>
        /// Caches the result of the first GetFields call. Later calls return this same list
        /// instance and never re-query the native side.
        /// </summary>
        private List<string> fields = null;
        public List<string> GetFields()
        {
            // Once the cache is built, it is returned even if the action has since been released
            // or changed.
            if (fields != null)
            {
                return fields;
            }
            fields = new List<string>();
            // An invalid action yields an empty list, and that empty list is cached as the
            // permanent result.
            if (!IsValid())
            {
                return fields;
            }
            int count = CPDFNative.GetSubmitFieldsCount(ActionPtr);
            // With no fields, nothing is allocated and the empty list is returned.
            if (count == 0)
            {
                return fields;
            }
            // The buffer holds count Field_Cpp structs back to back, and the native call fills it.
            // For example, 3 fields with a 16-byte struct need 48 bytes, and field i is read at
            // offset i * 16.
            IntPtr pArray = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Field_Cpp)) * count);
            CPDFNative.GetSubmitFields(ActionPtr, pArray);

            for (int i = 0; i < count; i++)
            {
                Field_Cpp value = (Field_Cpp)Marshal.PtrToStructure(pArray + i * Marshal.SizeOf(typeof(Field_Cpp)), typeof(Field_Cpp));
                // Each name is read as a null-terminated UTF-16 string. Only the array is freed
                // below; the strings these pointers reference are not released here.
                string fieldName = Marshal.PtrToStringUni(value.fieldName);
                fields.Add(fieldName);
            }
            // The field names were copied into managed strings above, so the buffer can be freed
            // before returning.
            Marshal.FreeHGlobal(pArray);
            return fields;
        }
    }

    /// <summary>
    /// Represents a URI action in a PDF document.
    /// </summary>
    public class CPDFUriAction : CPDFAction
    {
        internal CPDFUriAction(IntPtr actionPtr) : base(C_ACTION_TYPE.ACTION_TYPE_URI, actionPtr)
        {

        }

        /// <summary>
        /// Initializes a new instance of the CPDFUriAction class.
        /// </summary>
        public CPDFUriAction() : base(C_ACTION_TYPE.ACTION_TYPE_URI)
        {

        }

        public string GetUri()
        {
            if (!IsValid())
            {
                return "";
            }
            return CPDFNative.GetUriPath(ActionPtr);
        }
        public bool SetUri(string uri)
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.SetUriPath(ActionPtr, uri);
        }
    }
}
