using ComDocumentAIKit;

namespace RenvoNor.Options;

/// <summary>
/// Convert PDF to RTF format parameters
/// </summary>
public class CPDFConvertRTFOptions
{
    /// <summary>
    /// Whether to enable OCR
    /// </summary>
    public bool IsAllowOCR = false;

    /// <summary>
    /// Whether to enable layout analysis
    /// </summary>
    public bool IsAILayoutAnalysis = false;

    /// <summary>
    /// OCR language
    /// </summary>
    public ComDocumentAIOCR.Language OCRLanguage = ComDocumentAIOCR.Language.ChineseChineseAndEnglish;

    /// <summary>
    /// Whether to include background image in OCR results
    /// </summary>
    public bool IsContainOCRBgImage = true;

    /// <summary>
    /// Whether to contain annotations
    /// </summary>
    public bool IsContainAnnotations = true;

    /// <summary>
    /// Whether to contain images
    /// </summary>
    public bool IsContainImages = true;
}
