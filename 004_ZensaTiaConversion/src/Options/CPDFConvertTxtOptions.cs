using ComDocumentAIKit;

namespace RenvoNor.Options;

/// <summary>
/// 转换PDF为txt
/// </summary>
public class CPDFConvertTxtOptions
{
    /// <summary>
    /// 是否开启布局分析
    /// </summary>
    public bool IsAILayoutAnalysis = false;

    /// <summary>
    /// 是否开启OCR
    /// </summary>
    public bool IsAllowOCR = false;

    /// <summary>
    /// OCR 语言
    /// </summary>
    public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ChineseChineseAndEnglish;

}
