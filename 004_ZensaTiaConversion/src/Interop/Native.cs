/*
 * Declares the entry points of the native converter library and wraps its start-up and license
 * check. CPDFConverter calls InitLibrary first to load the native modules from a folder, and
 * LicenseVerify runs only after that succeeds. The rest are plain bindings: a page count, an OCR
 * hand-off (a callback pointer in, JSON results back through C_SetOcrResult), and, for each output
 * format, an InitWork/StartWork/Cancel triple that shares one handle. LicenseVerify sends the
 * native check a machine string and an assembly name, and retries once with a different machine
 * string if the first attempt fails.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Management;
using RenvoNor.Converter;
using RenvoNor.Options;
using RenvoNor.Native;
using ComDocumentAIKit;
using static ComDocumentAIKit.ComDocumentAIResult;
using static ComDocumentAIKit.ComDocumentAITableRec;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenvoNor.Interop
{
    internal class Native
    {
        /// <summary>
        /// Every binding below resolves against this one module name, so the module must be
        /// loadable by that name when the first call runs.
        /// </summary>
        private const string DLLName = "CPDFConverterNative.dll";

        /// <summary>
        /// CharSet.Unicode passes the resource folder path as UTF-16, and
        /// CPDFConverter.InitResource calls this only after isLoadedLib is set.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_InitConverter")]
        public static extern void C_InitConverter(string p0);

        /// <summary>
        /// CPDFConverter's constructor passes the file path and password here and treats a negative
        /// result as zero pages.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "C_GetPagesCount")]
        public static extern int C_GetPagesCount(string p0, string p1);

        /// <summary>
        /// The pointer comes from Marshal.GetFunctionPointerForDelegate, and the caller keeps that
        /// delegate in a static field so it stays alive while native code may still call it.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "C_SetOcrCallback")]
        public static extern void C_SetOcrCallback(IntPtr p0);

        /// <summary>
        /// OCRCallback calls this up to three times per image, in this order: recognised text (only
        /// when enableOCR is set), layout boxes, then the table JSON.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_SetOcrResult")]
        public static extern void C_SetOcrResult(string p0);

        /// <summary>
        /// The returned secret is passed straight to C_GetOcrKey, and CPDFConverter.InitOCRLibrary
        /// reads the key pointer that comes back with PtrToStringUni.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_GetOcrSecret")]
        public static extern string C_GetOcrSecret();

        /// <summary>
        /// No CharSet is given, so the string argument is marshalled with the default ANSI
        /// encoding, unlike the Unicode bindings around it.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "C_GetOcrKey")]
        public static extern IntPtr C_GetOcrKey(string p0);

        /// <summary>
        /// Each format repeats this pattern: InitWork takes four strings, an options struct by
        /// value and an error code by reference, and returns the handle that its StartWork and
        /// Cancel then take. The int array is passed as a pointer to its first element, so its
        /// length travels separately in the following int.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToWord_InitWork")]
        public static extern IntPtr C_PdfToWord_InitWork(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToWord_StartWork")]
        public static extern void C_PdfToWord_StartWork(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

        [DllImport(DLLName, EntryPoint = "C_PdfToWord_Cancel")]
        public static extern void C_PdfToWord_Cancel(IntPtr p0);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToPPT_InitWork")]
        public static extern IntPtr C_PdfToPPT_InitWork(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToPPT_StartWork")]
        public static extern void C_PdfToPPT_StartWork(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

        [DllImport(DLLName, EntryPoint = "C_PdfToPPT_Cancel")]
        public static extern void C_PdfToPPT_Cancel(IntPtr p0);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToExcel_InitWork")]
        public static extern IntPtr C_PdfToExcel_InitWork(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToExcel_StartWork")]
        public static extern void C_PdfToExcel_StartWork(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

        [DllImport(DLLName, EntryPoint = "C_PdfToExcel_Cancel")]
        public static extern void C_PdfToExcel_Cancel(IntPtr p0);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToTable_InitWork")]
        public static extern IntPtr C_PdfToTable_InitWork(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToTable_StartWork")]
        public static extern void C_PdfToTable_StartWork(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

        [DllImport(DLLName, EntryPoint = "C_PdfToTable_Cancel")]
        public static extern void C_PdfToTable_Cancel(IntPtr p0);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToCSV_InitWork")]
        public static extern IntPtr C_PdfToCSV_InitWork(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToCSV_StartWork")]
        public static extern void C_PdfToCSV_StartWork(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

        [DllImport(DLLName, EntryPoint = "C_PdfToCSV_Cancel")]
        public static extern void C_PdfToCSV_Cancel(IntPtr p0);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToRTF_InitWork")]
        public static extern IntPtr C_PdfToRTF_InitWork(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToRTF_StartWork")]
        public static extern void C_PdfToRTF_StartWork(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

        [DllImport(DLLName, EntryPoint = "C_PdfToRTF_Cancel")]
        public static extern void C_PdfToRTF_Cancel(IntPtr p0);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToHTML_InitWork")]
        public static extern IntPtr C_PdfToHTML_InitWork(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToHTML_StartWork")]
        public static extern void C_PdfToHTML_StartWork(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

        [DllImport(DLLName, EntryPoint = "C_PdfToHTML_Cancel")]
        public static extern void C_PdfToHTML_Cancel(IntPtr p0);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToTxt_InitWork")]
        public static extern IntPtr C_PdfToTxt_InitWork(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToTxt_StartWork")]
        public static extern void C_PdfToTxt_StartWork(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

        [DllImport(DLLName, EntryPoint = "C_PdfToTxt_Cancel")]
        public static extern void C_PdfToTxt_Cancel(IntPtr p0);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToImg_InitWork")]
        public static extern IntPtr C_PdfToImg_InitWork(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToImg_StartWork")]
        public static extern void C_PdfToImg_StartWork(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

        [DllImport(DLLName, EntryPoint = "C_PdfToImg_Cancel")]
        public static extern void C_PdfToImg_Cancel(IntPtr p0);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToTableJson_InitWork")]
        public static extern IntPtr C_PdfToTableJson_InitWork(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToTableJson_StartWork")]
        public static extern void C_PdfToTableJson_StartWork(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

        [DllImport(DLLName, EntryPoint = "C_PdfToTableJson_Cancel")]
        public static extern void C_PdfToTableJson_Cancel(IntPtr p0);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToJsonText_InitWork")]
        public static extern IntPtr C_PdfToJsonText_InitWork(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);

        /// <summary>
        /// This StartWork and the JsonAll and Searchable ones return bool, and without MarshalAs
        /// the result is read as a 4-byte Win32 BOOL, while the other formats return nothing.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToJsonText_StartWork")]
        public static extern bool C_PdfToJsonText_StartWork(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

        [DllImport(DLLName, EntryPoint = "C_PdfToJsonText_Cancel")]
        public static extern void C_PdfToJsonText_Cancel(IntPtr p0);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToJsonAll_InitWork")]
        public static extern IntPtr C_PdfToJsonAll_InitWork(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToJsonAll_StartWork")]
        public static extern bool C_PdfToJsonAll_StartWork(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

        [DllImport(DLLName, EntryPoint = "C_PdfToJsonAll_Cancel")]
        public static extern void C_PdfToJsonAll_Cancel(IntPtr p0);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToSearchable_InitWork")]
        public static extern IntPtr C_PdfToSearchable_InitWork(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);

        [DllImport(DLLName, CharSet = CharSet.Unicode, EntryPoint = "C_PdfToSearchable_StartWork")]
        public static extern bool C_PdfToSearchable_StartWork(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

        [DllImport(DLLName, EntryPoint = "C_PdfToSearchable_Cancel")]
        public static extern void C_PdfToSearchable_Cancel(IntPtr p0);

        /// <summary>
        /// CharSet.Auto resolves to the Unicode LoadLibraryW on current Windows, and IntPtr.Zero
        /// means the module failed to load.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto, EntryPoint = "LoadLibrary")] 
        public static extern IntPtr LoadLibrary( 
            [MarshalAs(UnmanagedType.LPTStr)] string lpFileName);

        /// <summary>
        /// No CharSet or MarshalAs is given, so the strings go as ANSI and the flag as a 4-byte
        /// BOOL.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "C_LicenseVerify")]
        public static extern ConvertError C_LicenseVerify(string p0, bool p1, string p2, string p3);

        /// <summary>
        /// I1 reads the result as a single byte, so only the low byte decides true or false.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "C_IsSDKDeveloper")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool C_IsSDKDeveloper();

        /// <summary>
        /// Runs three management queries in turn and returns the first non-empty trimmed property
        /// value it finds. Because a loop exits as soon as a value is non-empty, reaching the end
        /// means every value read was empty, so the method returns an empty string.
        /// </summary>
        private static string GetMachineId()
        {
            string result = String.Empty;
            foreach (ManagementObject share in
                new ManagementObjectSearcher(StringTable.String1()).Get())
            {
                // A missing property makes ToString throw here, and LicenseVerify's catch then
                // returns e_ErrUnknown.
                result = share[StringTable.String2()].ToString().Trim();
                if (!String.IsNullOrEmpty(result))
                {
                    return result;
                }
            }

            foreach (ManagementObject share in
                new ManagementObjectSearcher(StringTable.String3()).Get())
            {
                result = share[StringTable.String2()].ToString().Trim();
                if (!String.IsNullOrEmpty(result))
                {
                    return result;
                }
            }

            foreach (ManagementObject share in
                new ManagementObjectSearcher(StringTable.String4()).Get())
            {
                result = share[StringTable.String5()].ToString().Trim();
                if (!String.IsNullOrEmpty(result))
                {
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Gives the name of the assembly whose method called this one. Its caller is LicenseVerify
        /// in this same class.
        /// </summary>
        private static string GetCallingAssemblyName()
        {
            return Assembly.GetCallingAssembly().GetName().Name;
        }

        /// <summary>
        /// The folder j is the path CPDFConverter.InitLibrary builds, which already picks a
        /// per-bitness subfolder.
        /// </summary>
        internal static bool InitLibrary(string j)
        {
            // A 64-bit process (pointer size 8) must load an extra dependency first; a 32-bit
            // process goes straight to the main module.
            if (IntPtr.Size != 4)
            {
                string dependencyPath = Path.Combine(j, StringTable.String6());
                // The File.Exists check short-circuits, so LoadLibrary is never attempted for a
                // path that isn't there, and either failure stops initialisation before the main
                // module.
                if (!(File.Exists(dependencyPath) && LoadLibrary(dependencyPath) != IntPtr.Zero))
                {
                    return false;
                }
            }

            
            string path = Path.Combine(j, StringTable.String7());
            // The result becomes CPDFConverter's isLoadedLib, which gates LicenseVerify and
            // InitResource.
            return File.Exists(path) && LoadLibrary(path) != IntPtr.Zero;
        }

        /// <summary>
        /// j is the license text or a license file path, and k says which of the two it is, as
        /// passed by CPDFConverter.LicenseVerify.
        /// </summary>
        public static ConvertError LicenseVerify(string j, bool k)
        {
            // Starting from e_ErrUnknown means an exception thrown before the first native call
            // returns that code from the catch.
            ConvertError result = ConvertError.e_ErrUnknown;

            try
            {
                string executingAssemblyDirectoryName = Path.GetDirectoryName(typeof(Native).Assembly.Location);
                // A null directory ends verification before any native call.
                if (executingAssemblyDirectoryName == null)
                {
                    return ConvertError.e_ErrUnknown;
                }

                string machine = StringTable.String0();
                // The machine string stays the string-table default unless the native side reports
                // a developer SDK, and only then are the management queries run.
                if (C_IsSDKDeveloper())
                {
                    machine = GetMachineId();
                }

                string processName = GetCallingAssemblyName();

                result = C_LicenseVerify(j, k, machine, processName);
                // Any code other than e_ErrSuccess triggers one retry, with the entry assembly's
                // name in place of the machine string and the same process name.
                if (result != ConvertError.e_ErrSuccess)
                {
                    // GetEntryAssembly can return null when there is no managed entry point, and
                    // the exception from that lands in the catch, which returns the first
                    // attempt's code.
                    machine = Assembly.GetEntryAssembly().GetName().Name;
                    result = C_LicenseVerify(j, k, machine, processName);
                }

                return result;
            }
            catch (Exception)
            {
                // After any exception, this returns whatever code was last stored: e_ErrUnknown if
                // no native call finished, otherwise the first attempt's result.
                return result;
            }
        }

    }
}
