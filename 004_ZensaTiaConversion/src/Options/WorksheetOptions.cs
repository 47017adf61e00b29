/*
 * Chooses whether a worksheet is made per table, per page or per document.
 */
namespace RenvoNor.Options
{
    using RenvoNor.Options;

    public enum WorksheetOptions
    {
        ForEachTable,
        ForEachPage,
        ForTheDocument
    }
}
