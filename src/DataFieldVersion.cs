/*
 * Lists three field value versions: Current, Original and Proposed.
 */
namespace Silverlight
{
    public enum DataFieldVersion
    {
        Current,
        Original,
        Proposed
    }
}
