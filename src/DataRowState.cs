/*
 * Lists five row states; the row collection's Add sets Added.
 */
namespace Silverlight
{
    public enum DataRowState
    {
        Added,
        Deleted,
        Detached,
        Modified,
        Unchanged
    }
}
