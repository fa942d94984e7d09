/*
 * Tree view display styles. Folder is 0, the default value.
 */
namespace Telvonex.OptimizerCommon.UI.Wpf.Controls
{
    public enum TelvonexTreeViewVariants
    {
        Folder,
        Tab
    }
}
