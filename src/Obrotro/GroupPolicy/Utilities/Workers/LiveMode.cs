/*
 * The modes a collection tracker reports; None is the default.
 */
namespace Obrotro.GroupPolicy.Utilities.Workers
{
    public enum LiveMode
    {
        None,
        CollectionContents
    }
}
