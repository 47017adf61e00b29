using ComDocumentAIKit;

namespace RenvoNor.Options
{
    /// <summary>
    /// Convert PDF to JSON format parameters
    /// </summary>
    public class CPDFConvertJsonOptions
    {
        /// <summary>
        /// Whether to enable OCR
        /// </summary>
        public bool IsAllowOCR = false;

        /// <summary>
        /// OCR language
        /// </summary>
        public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ChineseChineseAndEnglish;

        /// <summary>
        /// Whether to enable layout analysis
        /// </summary>
        public bool IsAILayoutAnalysis = false; 
    }
}
