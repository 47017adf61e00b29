using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ComDocumentAIKit;
using RenvoNor.Converter;
using RenvoNor.Interop;
using RenvoNor.Options;
using static ComDocumentAIKit.ComDocumentAIResult;
using static ComDocumentAIKit.ComDocumentAITableRec;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenvoNor.Converter
{
    using Native = RenvoNor.Interop.Native;

    /// <summary>
    /// Exports the contents of the PDF file to different types of files
    /// </summary>
    public abstract partial class CPDFConverter
    {
        internal static bool IsAllowOCR = false;
        internal static bool enableOCR = false;
        private static bool isLoadedOCR = false;
        private static bool isLoadedLib = false;
        internal static ComDocumentAIResult.ErrorCode ocrErr = (ComDocumentAIResult.ErrorCode)(-1);
        internal static ComDocumentAIOCR ocrEngine = null;
        internal static ComDocumentAIDetection detectionEngine = null;
        internal static ComDocumentAITableRec tablerecEngine = null;
        internal static string ocrModelFolderPath = StringTable.String0();
        internal static ComDocumentAIOCR.Language ocr_language = ComDocumentAIOCR.Language.ChineseChineseAndEnglish;
        private static ComDocumentAIOCR.Language ocrEngineLanguage;

        /// <summary>
        /// Convert handle
        /// </summary>
        internal IntPtr convertHandler;

        /// <summary>
        /// Whether Cancel() was called during the current conversion
        /// </summary>
        internal bool isCancelled;

        /// <summary>
        /// Pages count of PDF file
        /// </summary>
        internal int pagesCount;

        internal bool isImage = false;
        internal string inputFilePath;
        internal string password;
        private static RenvoNor.Native.StringCallback ocrCallback;

        /// <summary>
        /// Whether the conversion is in progress
        /// </summary>
        public bool IsConverting { get; protected set; }

        /// <summary>
        /// Constructor that initializes the PDF file and password
        /// </summary>
        /// <param name="inputFilePath">PDF file</param>
        /// <param name="password">Password</param>
        public CPDFConverter(string inputFilePath, string password)
        {
            if (String.IsNullOrEmpty(password))
            {
                password = String.Empty;
            }

            pagesCount = Native.C_GetPagesCount(inputFilePath, password);

            if (pagesCount < 0)
            {
                pagesCount = 0;
            }

            string ext = Path.GetExtension(inputFilePath).ToLower();
            if (ext == ".jpeg" || ext == ".jpg"  || ext == ".png" || ext == ".tif")
            {
                pagesCount = 1;
                isImage = true;
            }
            else
            {
                isImage = false;
            }
            
            this.inputFilePath = inputFilePath;
            this.password = password; 
        }

        /// <summary>
        /// Validate the license
        /// </summary>
        /// <param name="license">License or license file path</param>
        /// <param name="isFile">Whether it is a license file path</param>
        /// <returns>Verification result</returns>
        public static ConvertError LicenseVerify(string license, bool isFile = false)
        {
            if (!isLoadedLib)
            {
                return ConvertError.e_ErrLibraryNotLoad;
            }

            return Native.LicenseVerify(license, isFile);
        }

        /// <summary>
        /// Load the dependent library for conversion
        /// </summary>
        /// <param name="libraryPath">Folder path where the library is located</param>
        /// <returns>Whether the initialization was successful</returns>
        public static bool InitLibrary(string libraryPath)
        {
            isLoadedLib = Native.InitLibrary(Path.Combine(libraryPath, IntPtr.Size == 4 ? StringTable.String13() : StringTable.String12()));

            return isLoadedLib;
        }

        /// <summary>
        /// Set the resource path for word conversion
        /// </summary>
        /// <param name="resPath">Resource folder path</param>
        /// <returns>Whether the initialization was successful</returns>
        public static bool InitResource(string resPath)
        {
            if (isLoadedLib)
            {
                Native.C_InitConverter(resPath);
            }

            return isLoadedLib;
        }
        
        /// <summary>
        /// Load the dependent OCR library
        /// </summary>
        /// <param name="ocrLibraryPath">Folder path where the library is located</param>
        /// <returns>Whether the initialization was successful</returns>
        public static bool InitOCRLibrary(string ocrLibraryPath)
        {
            IsAllowOCR = ComDocumentAIHelper.LoadNativeLibrary(ocrLibraryPath);
            if (IsAllowOCR)
            {
                ocrErr = ComDocumentAIHelper.AddLicense(Marshal.PtrToStringUni(Native.C_GetOcrKey(Native.C_GetOcrSecret())));
                if (ocrErr != ComDocumentAIResult.ErrorCode.Success)
                {
                    IsAllowOCR = false;
                }
            }

            return IsAllowOCR;
        }

        /// <summary>
        /// Set the OCR model file location
        /// </summary>
        /// <param name="ocrModelPath">OCR model folder directory</param>
        public static void SetOCRModelPath(string ocrModelPath)
        {
            ocrModelFolderPath = ocrModelPath;
        }

        /// <summary>
        /// Get the number of pages in the PDF file
        /// </summary>
        /// <returns>Actual number of pages in this file</returns>
        public int GetPagesCount()
        {
            return pagesCount;
        }

        /// <summary>
        /// Cancel the conversion 
        /// </summary>
        public virtual void Cancel()
        {

        }

        /// <summary>
        /// Process the pages to be converted, sort them in ascending order, and exclude pages not included in the document
        /// </summary>
        /// <param name="pages">Array of pages to be converted</param>
        internal void CheckPages(ref int[] pages)
        {
            List<int> pageList = new List<int>();

            //Sort
            for (int i = 0; i < pages.Length - 1; i++)
            {
                for (int j = i + 1; j < pages.Length; j++)
                {
                    if (pages[i] > pages[j])
                    {
                        int temp = pages[i];
                        pages[i] = pages[j];
                        pages[j] = temp;
                    }
                }
            }

            //Remove duplicates
            for (int i = 0; i < pages.Length; i++)
            {
                if (pageList.Count >= pagesCount || pages[i] > pagesCount)
                {
                    break;
                }

                if (pages[i] >= 1 && !pageList.Contains(pages[i]))
                {
                    pageList.Add(pages[i]);
                }
            }

            pages = pageList.ToArray();
        }

        /// <summary>
        /// If the file already exists, a '-number' suffix will be added to shouldBackupFileName. For example, a.pptx will be changed to a-1.pptx.
        /// </summary>
        /// <param name="backup">Backup file name</param>
        /// <param name="path">File path</param>
        /// <param name="shouldBackupFileName">File name that should be backed up</param>
        internal void CheckFileName(string backup, string path, ref string shouldBackupFileName)
        {
            string backupName = String.Empty;
            string str = path + "/" + shouldBackupFileName + backup;
            int count = 0;

            while (File.Exists(str))
            {
                count++;
                backupName = shouldBackupFileName + "-" + count.ToString();

                str = path + "/" + backupName + backup;
            }

            if (!String.IsNullOrEmpty(backupName))
            {
                shouldBackupFileName = backupName;
            }
        }

        /// <summary>
        /// If the folder already exists, a '-number' suffix will be added to dirPath. For example, a will be changed to a-1.
        /// </summary>
        /// <param name="path">Folder path</param>
        /// <param name="dirPath">Directory that should be backed up</param>
        internal void CheckDirPath(string path, ref string dirPath)
        {
            string backupName = dirPath;
            string str = path + "/" + dirPath;
            int count = 0;

            while (Directory.Exists(str))
            {
                count++;
                backupName = dirPath + "-" + count.ToString();

                str = path + "/" + backupName;
            }

            dirPath = backupName;
        }

        internal static void CPDFConverter_SetOCRModelPath(string ocrModelPath)
        {
            ocrModelFolderPath = ocrModelPath;
        }

        internal static void OCRInit()
        {
            if (isLoadedOCR && (ocrEngine == null || ocrEngineLanguage == ocr_language))
            {
                return;
            }

            if (IntPtr.Size == 4)
            {
                isLoadedOCR = true;
                IsAllowOCR = false;
                return;
            }

            if (!IsAllowOCR)
            {
                isLoadedOCR = true;
                IsAllowOCR = false;
                return;
            }

            if (ocrErr == ComDocumentAIResult.ErrorCode.Success)
            {
                detectionEngine = ComDocumentAIHelper.GetDocumentAIDetection(Path.Combine(ocrModelFolderPath, "pp_structure"));
                tablerecEngine = ComDocumentAIHelper.GetDocumentAITableRec(Path.Combine(ocrModelFolderPath, "pp_structure"));
                ocrEngine = ComDocumentAIHelper.GetDocumentAIOCR(ocrModelFolderPath, ocr_language);
                ocrEngineLanguage = ocr_language;
                
                ocrCallback = OCRCallback;
                Native.C_SetOcrCallback(Marshal.GetFunctionPointerForDelegate(ocrCallback));

                IsAllowOCR = true;
            }
            else
            {
                IsAllowOCR = false;
            }

            isLoadedOCR = true;
        }

        // OCR Callback
        private static bool OCRCallback(string imagePath)
        {
            ComDocumentAIResult.ErrorCode errCode = ComDocumentAIResult.ErrorCode.Success;
            List<OcrModel> ocrBlocks = [];
            if (enableOCR)
            {
                List<OCRResult> ret = ocrEngine.Predict(imagePath, out errCode);
                if (errCode != ComDocumentAIResult.ErrorCode.Success)
                {
                    return false;
                }
                foreach (var ocr in ret)
                {
                    int[] positions = new int[]{ocr.boxes[0], ocr.boxes[1], ocr.boxes[2], ocr.boxes[3],
                                            ocr.boxes[4], ocr.boxes[5], ocr.boxes[6], ocr.boxes[7]};

                    OcrModel model = new OcrModel(positions, ocr.text, ocr.rec_scores);
                    ocrBlocks.Add(model);
                }

                string ocrJson = JsonConvert.SerializeObject(ocrBlocks);
                ocrJson = StringTable.String17() + ocrJson + StringTable.String18();
                Native.C_SetOcrResult(ocrJson);
                ocrBlocks.Clear();
            }

            List<DetectionResult> detections = detectionEngine.LayoutAnalysis(imagePath, out errCode);
            if ((int)errCode != 0)
            {
                return false;
            }

            // Process layout detection results
            foreach (DetectionResult detect in detections)
            {
                int[] positions = new int[]{(int)detect.boxes[0], (int)detect.boxes[1], (int)detect.boxes[2], (int)detect.boxes[1],
                                        (int)detect.boxes[2], (int)detect.boxes[3], (int)detect.boxes[0], (int)detect.boxes[3]};
                OcrModel model = new OcrModel(positions, detect.labels, detect.scores);
                ocrBlocks.Add(model);
            }
            string detJson = JsonConvert.SerializeObject(ocrBlocks);
            detJson = StringTable.String19() + detJson + StringTable.String18();

            Native.C_SetOcrResult(detJson);

            // Process table recognition
            List<TableRecResult> tables = tablerecEngine.Predict(imagePath, true, false, TableType.Excel, out errCode);
            if ((int)errCode != 0 && (int)errCode != -200)
            {
                return false;
            }
            JObject jsonObj = new JObject();
            JArray tableArray = new JArray();
            for (int i = 0; i < tables.Count; i++)
            {
                // Process each table's JSON string
                JObject structure = JObject.Parse(tables[i].json_str);
                tableArray.Add(structure);
            }

            jsonObj.Add(StringTable.String20(), tableArray);
            string tableJson = JsonConvert.SerializeObject(jsonObj);
            Native.C_SetOcrResult(tableJson);

            return true;
        }

        internal struct OcrModel
        {
            public int[] position { get; private set; }
            public string text { get; private set; }
            public float score { get; private set; }

            public OcrModel(int[] pos, string txt, float sc)
            {
                position = pos; text = txt; score = sc;
            }
        }

    }

    /// <summary>
    /// CPDF 转换工厂类
    /// </summary>
    public class CPDFConvertFactroy
    {
        /// <summary>
        /// 创建转换器
        /// </summary>
        /// <param name="type">要转换为类型</param>
        /// <param name="inputFilePath">输入PDF文件路径</param>
        /// <param name="password">密码</param>
        /// <returns></returns>
        public static CPDFConverter CreateConverter(CPDFConvertType type, string inputFilePath, string password = "")
        {
            switch (type)
            {
                case CPDFConvertType.CPDFConvertTypeWord: return new CPDFConverterWord(inputFilePath, password);
                case CPDFConvertType.CPDFConvertTypePPT: return new CPDFConverterPPT(inputFilePath, password);
                case CPDFConvertType.CPDFConvertTypeExcel: return new CPDFConverterExcel(inputFilePath, password);
                case CPDFConvertType.CPDFConvertTypeTxt: return new CPDFConverterTxt(inputFilePath, password);
                case CPDFConvertType.CPDFConvertTypeCsv: return new CPDFConverterCsv(inputFilePath, password);
                case CPDFConvertType.CPDFConvertTypeImg: return new CPDFConverterImg(inputFilePath, password);
                case CPDFConvertType.CPDFConvertTypeRtf: return new CPDFConverterRTF(inputFilePath, password);
                case CPDFConvertType.CPDFConvertTypeHtml: return new CPDFConverterHTML(inputFilePath, password);
                case CPDFConvertType.CPDFConvertTypeJsonTable: return new CPDFConverterJsonTable(inputFilePath, password);
                case CPDFConvertType.CPDFConvertTypeJsonText: return new CPDFConverterJsonText(inputFilePath, password);
                case CPDFConvertType.CPDFConvertTypeJsonPDF: return new CPDFConverterJsonPDF(inputFilePath, password);
                case CPDFConvertType.CPDFConvertTypePDFSearchable: return new CPDFConverterSearchablePDF(inputFilePath, password);
                default: return new CPDFConverterWord(inputFilePath, password);
            }
        }
    }

}
