using ComDocumentAIKit;

namespace RenvoNor.Options;

/// <summary>
/// 转换PDF为HTML的参数
/// </summary>
public class CPDFConvertHTMLOptions
{
    /// <summary>
    /// 是否开启OCR
    /// </summary>
    public bool IsAllowOCR = false;

    /// <summary>
    /// 是否开启布局分析
    /// </summary>
    public bool IsAILayoutAnalysis = false;

    /// <summary>
    /// OCR 语言
    /// </summary>
    public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ChineseChineseAndEnglish;

    /// <summary>
    /// OCR 结果是否包含背景图片
    /// </summary>
    public bool IsContainOCRBgImage = true;

    /// <summary>
    /// 是否包含注释
    /// </summary>
    public bool IsContainAnnotations = true;

    /// <summary>
    /// 是否包含图片
    /// </summary>
    public bool IsContainImages = true;

    /// <summary>
    /// 页面信息设置
    /// </summary>
    public PageAndNavigationPaneOptions PageAndNavigationPaneOpts;
}
