/*
 * Contract for a named row source that copies itself and yields bindable lists.
 */
using System.Collections;

namespace Silverlight
{
    public interface IDataSource
    {
        string Name {get;}
        DataRowCollection Rows { get;}
        IDataSource Copy(bool addPrefix);
        IList GetBindableData(Connector connector);
    }
}
