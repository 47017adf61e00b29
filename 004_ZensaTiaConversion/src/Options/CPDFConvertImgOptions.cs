namespace RenvoNor.Options;

/// <summary>
/// Convert PDF to image format options
/// </summary>
public class CPDFConvertImgOptions
{
    /// <summary>
    /// Whether to contain annotations
    /// </summary>
    public bool IsContainAnnotations = true;

    /// <summary>
    /// Image format type
    /// </summary>
    public ImgType ImageType = ImgType.PNG;

    /// <summary>
    /// Image DPI, default is 200
    /// </summary> 
    public uint ImageDpi = 200;
}
