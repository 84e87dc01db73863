// Stand-in for the Silverlight runtime (the browser plug-in host), which these machines can't run:
// only the grid column and binding members that the library sets and hands out.
namespace System.Windows.Data
{
    public class Binding
    {
        public Binding()
        {
        }
    }
}

namespace System.Windows.Controls
{
    public class DataGridTextColumn
    {
        public System.Windows.Data.Binding Binding { get; set; }

        public double FontSize { get; set; }
    }
}
