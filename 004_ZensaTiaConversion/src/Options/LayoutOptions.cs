/*
 * Three layout choices, numbered 0 to 2 in declared order.
 */
namespace RenvoNor.Options
{
    public enum LayoutOptions
    {
        RetainFlowingText,
        RetainFlowingTextWithTable,
        RetainPageLayout
    }
}
