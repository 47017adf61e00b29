/*
 * Four page layouts: single or multiple, optionally tied to bookmarks.
 */
namespace RenvoNor.Options
{
    public enum PageAndNavigationPaneOptions
    {
        SinglePage,
        SinglePageNavigationByBookmarks,
        MultiplePages,
        MultiplePagesSplitByBookmarks
    }
}
