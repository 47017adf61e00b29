using ComDocumentAIKit;

namespace RenvoNor.Options;

/// <summary>
/// 转换PDF可搜索的参数
/// </summary>
public class CPDFConvertPDFSearchableOptions
{
    /// <summary>
    /// OCR 语言
    /// </summary>
    public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ChineseChineseAndEnglish;
}
