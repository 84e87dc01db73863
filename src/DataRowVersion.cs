/*
 * Lists four row versions; rows added to a table get Current.
 */
namespace Silverlight
{
    public enum DataRowVersion
    {
        Current,
        Default,
        Original,
        Proposed
    }
}
