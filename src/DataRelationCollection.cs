/*
 * A list of relations that only code in this assembly can create.
 */
namespace Silverlight
{
    using System.Collections.ObjectModel;

    
    public class DataRelationCollection : Collection<DataRelation>
    {
        internal DataRelationCollection()
        {
        }
    }
}
