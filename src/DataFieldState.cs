/*
 * Names two field states, Modified and Unchanged, for data values.
 */
namespace Silverlight
{
    public enum DataFieldState
    {
        Modified,
        Unchanged
    }
}
