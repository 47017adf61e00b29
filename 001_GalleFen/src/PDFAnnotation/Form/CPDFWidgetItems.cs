using GalleFen.NativeMethod;
using GalleFen.PDFAnnotation;
using GalleFen.Import;
using GalleFen.PDFPage;
using System.Runtime.InteropServices;
using System;

namespace GalleFen.PDFAnnotation.Form
{
    /// <summary>
    /// The object of PDF form with items.
    /// </summary>
    public class CPDFWidgetItems : CPDFWidget
    {
        /// <summary>
        /// Protected, so only derived widget classes can create instances.
        /// </summary>
        protected CPDFWidgetItems(CPDFPage page, IntPtr annotPtr, C_WIDGET_TYPE widgetType) : base(page, annotPtr, widgetType)
        {
        }

        /// <summary>
        /// Load items of PDF form.
        /// </summary>
        /// <returns>The items of PDF form.</returns>
        public CWidgetItem[] LoadWidgetItems()
        {
            if (!IsValid())
            {
                return null;
            }
            int count = CPDFNative.GetItemsCount(AnnotPtr);
            // Null means either no items or an invalid widget; callers never get an empty array.
            if (count == 0)
            {
                return null;
            }
            CWidgetItem[] widgetItems = new CWidgetItem[count];
            // Unmanaged buffer holding count native structs back to back, filled by the native
            // call below.
            IntPtr pWidgetItemToArray = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WidgetItem_Cpp)) * count);

            CPDFNative.GetWidgetItems(AnnotPtr, pWidgetItemToArray);

            for (int i = 0; i < count; i++)
            {
                // Element i starts at base + i * SizeOf(WidgetItem_Cpp). With a size of 16, item 2
                // is at offset 32.
                WidgetItem_Cpp tmpWidgetItem = (WidgetItem_Cpp)Marshal.PtrToStructure(pWidgetItemToArray + (i * Marshal.SizeOf(typeof(WidgetItem_Cpp))), typeof(WidgetItem_Cpp));
                // The UTF-16 text is copied into managed strings, so nothing here depends on the
                // buffer after it is freed. A null pointer yields a null string.
                string value = Marshal.PtrToStringUni(tmpWidgetItem.values);
                string text = Marshal.PtrToStringUni(tmpWidgetItem.strings);
                widgetItems[i] = new CWidgetItem(value, text);
            }
            // Freed only after every item is copied. The string memory the struct pointers refer
            // to is not released here.
            Marshal.FreeHGlobal(pWidgetItemToArray);
            return widgetItems;
        }
        /// <summary>
        /// Get items count of PDF form.
        /// </summary>
        /// <returns>the count of items.</returns>
        public int GetItemsCount()
        {
            if (!IsValid())
            {
                return 0;
            }
            return CPDFNative.GetItemsCount(AnnotPtr);
        }
        /// <summary>
        /// Set selected item.
        /// </summary>
        /// <param name="index">item index</param>
        /// <returns>if select success is true else false.</returns>
        public bool SelectItem(int index)
        {
            // The index is checked against the current count, so an out-of-range value returns
            // false without reaching the native side.
            if (!IsValid() || index < 0 || index >= GetItemsCount())
            {
                return false;
            }
            return CPDFNative.SetItemsSelectedIndex(AnnotPtr, index);
        }

        /// <summary>
        /// Get selected item.
        /// </summary>
        /// <returns>the selected item.</returns>
        public CWidgetItem GetSelectedItem()
        {
            if (!IsValid())
            {
                return null;
            }
            // An empty struct is passed by reference for the native call to fill in the string
            // pointers.
            WidgetItem_Cpp wid = new WidgetItem_Cpp();
            CPDFNative.GetItemsSelectedItem(AnnotPtr, ref wid);
            string value = Marshal.PtrToStringUni(wid.values);
            string text = Marshal.PtrToStringUni(wid.strings);
            return new CWidgetItem(value, text);
        }
        internal bool IsMultiSelectListBox()
        {
            if (!IsValid())
            {
                return false;
            }
            return CPDFNative.IsMultiSelectListBox(AnnotPtr);
        }
        /// <summary>
        /// Adds an item to the options on an editable or list box.
        /// </summary>
        /// <param name="index">Option index.<br/>·Index = 0, which is inserted at the beginning<br/>·index = -1, which is inserted at the last.</param>
        /// <param name="value">The value of the modified items.</param>
        /// <param name="text">The text of the modified items.</param>
        /// <returns> If successful, return true; otherwise false.</returns>
        public bool AddOptionItem(int index, string value, string text)
        {
            if (!IsValid())
            {
                return false;
            }
            // The index is not range-checked here, because -1 is a valid request to append.
            return CPDFNative.AddOptionItem(AnnotPtr, index, value, text);
        }
        /// <summary>
        /// Removes an option from a combo or list box.
        /// </summary>
        /// <param name="index">Option index.</param>
        /// <returns>If successful, return true; otherwise false.</returns>
        public bool RemoveOptionItem(int index)
        {
            if (!IsValid() || index < 0 || index >= GetItemsCount())
            {
                return false;
            }
            return CPDFNative.RemoveOptionItem(AnnotPtr, index);
        }
    }

    /// <summary>
    /// One item of PDF form.
    /// </summary>
    public class CWidgetItem
    {
        /// <summary>
        /// Value of PDF form item.
        /// </summary>
        public string Value { get; private set; }
        /// <summary>
        /// Text of PDF form item.
        /// </summary>
        public string Text { get; private set; }

        internal CWidgetItem(string value,string text)
        {
            Value = value;
            Text = text;
        }
    }
}
