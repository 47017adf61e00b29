/*
 * Lists the two image encodings, JPEG as 0 and PNG as 1.
 */
namespace RenvoNor.Options
{
    public enum ImgType
    {
        JPEG,
        PNG
    }
}
