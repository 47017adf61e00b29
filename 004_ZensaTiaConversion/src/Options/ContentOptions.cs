/*
 * Picks which content a conversion keeps: text, tables or both.
 */
namespace RenvoNor.Options
{
    public enum ContentOptions
    {
        OnlyText,
        OnlyTable,
        AllContent
    }
}
