using ComDocumentAIKit;

namespace RenvoNor.Options;

/// <summary>
/// 转换PDF为Excel的参数
/// </summary>
public class CPDFConvertExcelOptions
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
    /// excel 表格的排列顺序，每一页为一个sheet/单页模式
    /// </summary>
    public WorksheetOptions WorksheetOpts = WorksheetOptions.ForEachPage;

    /// <summary>
    /// excel 中显示的内容
    /// </summary>
    public ContentOptions ContentOpts = ContentOptions.AllContent;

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
}
