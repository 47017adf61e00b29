using System;
using System.IO;
using System.Runtime.InteropServices;
using RenvoNor.Native;
using RenvoNor.Options;

namespace RenvoNor.Converter
{
    using Native = RenvoNor.Interop.Native;

    internal delegate IntPtr InitWorkFunc(string p0, string p1, string p2, string p3, NativeConvertOptions p4, ref ConvertError p5);
    internal delegate void StartWorkFunc(IntPtr p0, int[] p1, int p2, IntPtr p3, ref string p4);

    public abstract partial class CPDFConverter
    {
        /// <summary>
        /// Runs one conversion job: chosen pages, output name, OCR when asked, native init and start, progress per page.
        /// ext is the output extension, or null when the output is a folder.
        /// </summary>
        internal ConvertError Convert(InitWorkFunc initWork, StartWorkFunc startWork, NativeConvertOptions options, bool ocr, bool textOcr, string ext,
            string outputFolder, ref string outputFileName, int[] pageArray, OnProgress getProgress)
        {
            if (IsConverting)
            {
                return ConvertError.e_ErrConverting;
            }

            if (pageArray == null)
            {
                pageArray = new int[pagesCount];
                for (int i = 0; i < pagesCount; i++)
                {
                    pageArray[i] = i + 1;
                }
            }

            CheckPages(ref pageArray);
            if (pageArray.Length == 0 && pagesCount > 0)
            {
                return ConvertError.e_ErrPDFPage;
            }

            if (String.IsNullOrEmpty(outputFileName))
            {
                outputFileName = Path.GetFileNameWithoutExtension(inputFilePath);
            }

            if (ext == null)
            {
                CheckDirPath(outputFolder, ref outputFileName);
            }
            else
            {
                CheckFileName(ext, outputFolder, ref outputFileName);
            }

            if (ocr)
            {
                OCRInit();
            }

            enableOCR = textOcr && IsAllowOCR;
            options.isAllowOcr = ocr && IsAllowOCR;

            ConvertError error = ConvertError.e_ErrSuccess;
            convertHandler = initWork(inputFilePath, password, outputFolder, outputFileName, options, ref error);
            if (error != ConvertError.e_ErrSuccess)
            {
                return error;
            }

            string outputPath = outputFolder + "/" + outputFileName + ext;
            IsConverting = true;
            isCancelled = false;
            startWork(convertHandler, pageArray, pageArray.Length, getProgress == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(getProgress), ref outputPath);
            IsConverting = false;
            GC.KeepAlive(getProgress);

            if (String.IsNullOrEmpty(outputPath))
            {
                return isCancelled ? ConvertError.e_ErrCancel : pageArray.Length == 0 ? ConvertError.e_ErrPDFPage : ConvertError.e_ErrIO;
            }

            return ocr && !options.isAllowOcr ? ConvertError.e_ErrOCRFailure : ConvertError.e_ErrSuccess;
        }

        internal static NativeConvertOptions NativeOptions(bool containImages, bool containAnnotations, bool containOcrBg)
        {
            NativeConvertOptions options = new NativeConvertOptions();
            options.isContainImg = containImages;
            options.isContainAnnot = containAnnotations;
            options.isContainOcrBg = containOcrBg;
            options.wordLayoutMode = WordLayoutMode.BoxMode;
            return options;
        }
    }

    /// <summary>
    /// Converts PDF to Word (.docx)
    /// </summary>
    public class CPDFConverterWord : CPDFConverter
    {
        public CPDFConverterWord(string inputFilePath, string password) : base(inputFilePath, password) { }

        public ConvertError Convert(string outputFolder, ref string outputFileName, CPDFConvertWordOptions options, int[] pageArray = null, OnProgress getProgress = null)
        {
            options = options ?? new CPDFConvertWordOptions();
            ocr_language = options.OCRLanguage;
            NativeConvertOptions native = NativeOptions(options.IsContainImages, options.IsContainAnnotations, options.IsContainOCRBgImage);
            native.wordLayoutMode = options.LayoutOpts == LayoutOptions.RetainFlowingText ? WordLayoutMode.FlowMode
                : options.LayoutOpts == LayoutOptions.RetainFlowingTextWithTable ? WordLayoutMode.FlowTableMode : WordLayoutMode.BoxMode;
            return Convert(Native.C_PdfToWord_InitWork, Native.C_PdfToWord_StartWork, native, options.IsAllowOCR || options.IsAILayoutAnalysis, options.IsAllowOCR,
                StringTable.String30(), outputFolder, ref outputFileName, pageArray, getProgress);
        }

        public override void Cancel() { isCancelled = true; Native.C_PdfToWord_Cancel(convertHandler); }
    }

    /// <summary>
    /// Converts PDF to PowerPoint (.pptx)
    /// </summary>
    public class CPDFConverterPPT : CPDFConverter
    {
        public CPDFConverterPPT(string inputFilePath, string password) : base(inputFilePath, password) { }

        public ConvertError Convert(string outputFolder, ref string outputFileName, CPDFConvertPPTOptions options, int[] pageArray = null, OnProgress getProgress = null)
        {
            options = options ?? new CPDFConvertPPTOptions();
            ocr_language = options.OCRLanguage;
            return Convert(Native.C_PdfToPPT_InitWork, Native.C_PdfToPPT_StartWork, NativeOptions(options.IsContainImages, options.IsContainAnnotations, options.IsContainOCRBgImage),
                options.IsAllowOCR || options.IsAILayoutAnalysis, options.IsAllowOCR, StringTable.String28(), outputFolder, ref outputFileName, pageArray, getProgress);
        }

        public override void Cancel() { isCancelled = true; Native.C_PdfToPPT_Cancel(convertHandler); }
    }

    /// <summary>
    /// Converts PDF to Excel (.xlsx)
    /// </summary>
    public class CPDFConverterExcel : CPDFConverter
    {
        public CPDFConverterExcel(string inputFilePath, string password) : base(inputFilePath, password) { }

        public ConvertError Convert(string outputFolder, ref string outputFileName, CPDFConvertExcelOptions options, int[] pageArray = null, OnProgress getProgress = null)
        {
            options = options ?? new CPDFConvertExcelOptions();
            ocr_language = options.OCRLanguage;
            NativeConvertOptions native = NativeOptions(options.IsContainImages, options.IsContainAnnotations, options.IsContainOCRBgImage);
            native.isSingleSheetOfExcel = options.WorksheetOpts == WorksheetOptions.ForTheDocument;
            if (options.ContentOpts == ContentOptions.OnlyText)
            {
                native.excelMode = ExcelMode.PageTextsOnSheet;
            }
            else if (options.WorksheetOpts == WorksheetOptions.ForEachTable)
            {
                native.excelMode = ExcelMode.OneTableOneSheet;
            }
            else if (options.ContentOpts == ContentOptions.OnlyTable)
            {
                native.excelMode = native.isSingleSheetOfExcel ? ExcelMode.AllPagesTablesSingleSheet : ExcelMode.PageTablesOneSheet;
            }
            else
            {
                native.excelMode = native.isSingleSheetOfExcel ? ExcelMode.AllPagesTablesTextsSingleSheet : ExcelMode.PageTablesTextsOneSheet;
            }

            return Convert(Native.C_PdfToExcel_InitWork, Native.C_PdfToExcel_StartWork, native, options.IsAllowOCR || options.IsAILayoutAnalysis, options.IsAllowOCR,
                StringTable.String27(), outputFolder, ref outputFileName, pageArray, getProgress);
        }

        public override void Cancel() { isCancelled = true; Native.C_PdfToExcel_Cancel(convertHandler); }
    }

    /// <summary>
    /// Converts PDF to CSV (.csv when merged, else a .zip of one .csv per page)
    /// </summary>
    public class CPDFConverterCsv : CPDFConverter
    {
        public CPDFConverterCsv(string inputFilePath, string password) : base(inputFilePath, password) { }

        public ConvertError Convert(string outputFolder, ref string outputFileName, CPDFConvertCsvOptions options, int[] pageArray = null, OnProgress getProgress = null)
        {
            options = options ?? new CPDFConvertCsvOptions();
            ocr_language = options.OCRLanguage;
            NativeConvertOptions native = NativeOptions(false, false, false);
            native.isCsvMerge = options.IsMergeCSV;
            return Convert(Native.C_PdfToCSV_InitWork, Native.C_PdfToCSV_StartWork, native, options.IsAllowOCR || options.IsAILayoutAnalysis, options.IsAllowOCR,
                options.IsMergeCSV ? StringTable.String25() : StringTable.String26(), outputFolder, ref outputFileName, pageArray, getProgress);
        }

        public override void Cancel() { isCancelled = true; Native.C_PdfToCSV_Cancel(convertHandler); }
    }

    /// <summary>
    /// Converts PDF to plain text (.txt)
    /// </summary>
    public class CPDFConverterTxt : CPDFConverter
    {
        public CPDFConverterTxt(string inputFilePath, string password) : base(inputFilePath, password) { }

        public ConvertError Convert(string outputFolder, ref string outputFileName, CPDFConvertTxtOptions options, int[] pageArray = null, OnProgress getProgress = null)
        {
            options = options ?? new CPDFConvertTxtOptions();
            ocr_language = options.OCRLanguage;
            return Convert(Native.C_PdfToTxt_InitWork, Native.C_PdfToTxt_StartWork, NativeOptions(false, false, false), options.IsAllowOCR || options.IsAILayoutAnalysis,
                options.IsAllowOCR, StringTable.String29(), outputFolder, ref outputFileName, pageArray, getProgress);
        }

        public override void Cancel() { isCancelled = true; Native.C_PdfToTxt_Cancel(convertHandler); }
    }

    /// <summary>
    /// Converts PDF to RTF (.rtf)
    /// </summary>
    public class CPDFConverterRTF : CPDFConverter
    {
        public CPDFConverterRTF(string inputFilePath, string password) : base(inputFilePath, password) { }

        public ConvertError Convert(string outputFolder, ref string outputFileName, CPDFConvertRTFOptions options, int[] pageArray = null, OnProgress getProgress = null)
        {
            options = options ?? new CPDFConvertRTFOptions();
            ocr_language = options.OCRLanguage;
            return Convert(Native.C_PdfToRTF_InitWork, Native.C_PdfToRTF_StartWork, NativeOptions(options.IsContainImages, options.IsContainAnnotations, options.IsContainOCRBgImage),
                options.IsAllowOCR || options.IsAILayoutAnalysis, options.IsAllowOCR, StringTable.String24(), outputFolder, ref outputFileName, pageArray, getProgress);
        }

        public override void Cancel() { isCancelled = true; Native.C_PdfToRTF_Cancel(convertHandler); }
    }

    /// <summary>
    /// Converts PDF to HTML (.html)
    /// </summary>
    public class CPDFConverterHTML : CPDFConverter
    {
        public CPDFConverterHTML(string inputFilePath, string password) : base(inputFilePath, password) { }

        public ConvertError Convert(string outputFolder, ref string outputFileName, CPDFConvertHTMLOptions options, int[] pageArray = null, OnProgress getProgress = null)
        {
            options = options ?? new CPDFConvertHTMLOptions();
            ocr_language = options.OCRLanguage;
            NativeConvertOptions native = NativeOptions(options.IsContainImages, options.IsContainAnnotations, options.IsContainOCRBgImage);
            native.htmlOptions = options.PageAndNavigationPaneOpts;
            return Convert(Native.C_PdfToHTML_InitWork, Native.C_PdfToHTML_StartWork, native, options.IsAllowOCR || options.IsAILayoutAnalysis, options.IsAllowOCR,
                StringTable.String21(), outputFolder, ref outputFileName, pageArray, getProgress);
        }

        public override void Cancel() { isCancelled = true; Native.C_PdfToHTML_Cancel(convertHandler); }
    }

    /// <summary>
    /// Converts PDF pages to images, written into a folder
    /// </summary>
    public class CPDFConverterImg : CPDFConverter
    {
        public CPDFConverterImg(string inputFilePath, string password) : base(inputFilePath, password) { }

        public ConvertError Convert(string outputFolder, ref string outputFileName, CPDFConvertImgOptions options, int[] pageArray = null, OnProgress getProgress = null)
        {
            options = options ?? new CPDFConvertImgOptions();
            NativeConvertOptions native = NativeOptions(true, options.IsContainAnnotations, false);
            native.imgType = options.ImageType;
            native.imgDpi = options.ImageDpi;
            return Convert(Native.C_PdfToImg_InitWork, Native.C_PdfToImg_StartWork, native, false, false, null, outputFolder, ref outputFileName, pageArray, getProgress);
        }

        public override void Cancel() { isCancelled = true; Native.C_PdfToImg_Cancel(convertHandler); }
    }

    /// <summary>
    /// Converts the tables of a PDF to JSON (.json)
    /// </summary>
    public class CPDFConverterJsonTable : CPDFConverter
    {
        public CPDFConverterJsonTable(string inputFilePath, string password) : base(inputFilePath, password) { }

        public ConvertError Convert(string outputFolder, ref string outputFileName, CPDFConvertJsonOptions options, int[] pageArray = null, OnProgress getProgress = null)
        {
            options = options ?? new CPDFConvertJsonOptions();
            ocr_language = options.OCRLanguage;
            return Convert(Native.C_PdfToTableJson_InitWork, Native.C_PdfToTableJson_StartWork, NativeOptions(false, false, false), options.IsAllowOCR || options.IsAILayoutAnalysis,
                options.IsAllowOCR, StringTable.String22(), outputFolder, ref outputFileName, pageArray, getProgress);
        }

        public override void Cancel() { isCancelled = true; Native.C_PdfToTableJson_Cancel(convertHandler); }
    }

    /// <summary>
    /// Converts the text of a PDF to JSON (.json)
    /// </summary>
    public class CPDFConverterJsonText : CPDFConverter
    {
        public CPDFConverterJsonText(string inputFilePath, string password) : base(inputFilePath, password) { }

        public ConvertError Convert(string outputFolder, ref string outputFileName, CPDFConvertJsonOptions options, int[] pageArray = null, OnProgress getProgress = null)
        {
            options = options ?? new CPDFConvertJsonOptions();
            ocr_language = options.OCRLanguage;
            return Convert(Native.C_PdfToJsonText_InitWork, (IntPtr h, int[] p, int n, IntPtr cb, ref string o) => { if (!Native.C_PdfToJsonText_StartWork(h, p, n, cb, ref o)) o = null; },
                NativeOptions(false, false, false), options.IsAllowOCR || options.IsAILayoutAnalysis, options.IsAllowOCR, StringTable.String22(), outputFolder, ref outputFileName, pageArray, getProgress);
        }

        public override void Cancel() { isCancelled = true; Native.C_PdfToJsonText_Cancel(convertHandler); }
    }

    /// <summary>
    /// Converts the text and tables of a PDF to JSON (.json)
    /// </summary>
    public class CPDFConverterJsonPDF : CPDFConverter
    {
        public CPDFConverterJsonPDF(string inputFilePath, string password) : base(inputFilePath, password) { }

        public ConvertError Convert(string outputFolder, ref string outputFileName, CPDFConvertJsonOptions options, int[] pageArray = null, OnProgress getProgress = null)
        {
            options = options ?? new CPDFConvertJsonOptions();
            ocr_language = options.OCRLanguage;
            return Convert(Native.C_PdfToJsonAll_InitWork, (IntPtr h, int[] p, int n, IntPtr cb, ref string o) => { if (!Native.C_PdfToJsonAll_StartWork(h, p, n, cb, ref o)) o = null; },
                NativeOptions(false, false, false), options.IsAllowOCR || options.IsAILayoutAnalysis, options.IsAllowOCR, StringTable.String22(), outputFolder, ref outputFileName, pageArray, getProgress);
        }

        public override void Cancel() { isCancelled = true; Native.C_PdfToJsonAll_Cancel(convertHandler); }
    }

    /// <summary>
    /// Converts PDF to a searchable PDF (.pdf) through OCR
    /// </summary>
    public class CPDFConverterSearchablePDF : CPDFConverter
    {
        public CPDFConverterSearchablePDF(string inputFilePath, string password) : base(inputFilePath, password) { }

        public ConvertError Convert(string outputFolder, ref string outputFileName, CPDFConvertPDFSearchableOptions options, int[] pageArray = null, OnProgress getProgress = null)
        {
            options = options ?? new CPDFConvertPDFSearchableOptions();
            ocr_language = options.OCRLanguage;
            return Convert(Native.C_PdfToSearchable_InitWork, (IntPtr h, int[] p, int n, IntPtr cb, ref string o) => { if (!Native.C_PdfToSearchable_StartWork(h, p, n, cb, ref o)) o = null; },
                NativeOptions(false, false, false), true, true, StringTable.String23(), outputFolder, ref outputFileName, pageArray, getProgress);
        }

        public override void Cancel() { isCancelled = true; Native.C_PdfToSearchable_Cancel(convertHandler); }
    }
}
