using ComDocumentAIKit;

namespace RenvoNor.Options;

/// <summary>
/// 转换PDF为csv的参数 
/// </summary>
public class CPDFConvertCsvOptions
{
    /// <summary>
    /// 是否开启OCR
    /// </summary>
    public bool IsAllowOCR = false;

    /// <summary>
    /// 是否合并CSV
    /// </summary>
    public bool IsMergeCSV = false;

    /// <summary>
    /// 是否开启布局分析
    /// </summary>
    public bool IsAILayoutAnalysis = false;

    /// <summary>
    /// OCR 语言
    /// </summary>
    public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ChineseChineseAndEnglish;
}
