/*
 * Checks the objects that Connector emits for rows, read and written by reflection as a grid does.
 * The tests cover their column, error and flag properties, and that rows of one table share one
 * emitted type whether reached through the table, a row, a view or the set. They also check that
 * writes reach the row and raise property changes in order. Rows are added, rejected and deleted
 * through a view's bound list, and a view reports its rows' errors.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xunit;

namespace Silverlight.Tests
{
    public class BindingTests
    {
        private static object Get(object bindable, string property)
        {
            return bindable.GetType().GetProperty(property).GetValue(bindable);
        }

        [Fact]
        public void BindsRowsToObjectsThatAGridReads()
        {
            DataSet shop = Sample.Shop();
            var connector = new Connector();
            object order = shop.Tables["Orders"].GetBindableData(connector)[0];
            object line = shop.GetDataView(null, "Price DESC", "Lines", null).GetBindableData(connector)[0];
            var changes = new List<string>();
            ((INotifyPropertyChanged)order).PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            Assert.Equal("Ann", Get(order, "Customer"));
            Assert.Equal("Ink", Get(line, "Product"));
            // Id holds a valid value in a column that disallows null, so no error, HasError false,
            // HasNoErrors and Required true, and no NullValue set.
            Assert.Equal(new object[] { null, false, true, true, null }, new[] { "IdError", "IdHasError", "IdHasNoErrors", "IdRequired", "IdNullValue" }.Select(p => Get(order, p)));
            // Same type objects show that Connector made one type for the row shape, whatever path
            // led to the row.
            Assert.Same(order.GetType(), shop.Tables["Orders"].Rows[1].GetBindableData(connector).GetType());
            Assert.Same(line.GetType(), shop.GetBindableData(connector)["Lines"][0].GetType());

            order.GetType().GetProperty("Customer").SetValue(order, "Anna");
            order.GetType().GetProperty("Id").SetValue(order, "one");
            order.GetType().GetProperty("CustomerNullValue").SetValue(order, "-");
            Assert.Equal("Anna", shop.Tables["Orders"].Rows[0]["Customer"]);
            Assert.True((bool)Get(order, "IdHasError"));
            Assert.NotNull(Get(order, "IdError"));
            Assert.Equal("-", shop.Tables["Orders"].Columns["Customer"].NullValue);

            shop.Tables["Orders"].Rows[0]["Customer"] = "Ann";
            // Expected order: the Customer write, then Id's HasError and Error notices as "one"
            // fails as Int32, then the Id write, then the direct row write. The row-level
            // HasErrors and HasNoErrors notices are filtered out.
            Assert.Equal(new[] { "Customer", "IdHasError", "IdError", "Id", "Customer" }, changes.Where(n => n != "HasErrors" && n != "HasNoErrors"));
        }

        [Fact]
        public void AddsDeletesAndRejectsThroughTheBoundList()
        {
            DataSet shop = Sample.Shop();
            DataTable lines = shop.Tables["Lines"];
            var list = (BindableObjectCollection)shop.GetDataView(null, null, "Lines", null).GetBindableData(new Connector());

            // Each added row joins both the table and the list, taking each from three to five.
            list.Add();
            list.Add();
            Assert.Equal(5, lines.Rows.Count);
            Assert.Equal(5, list.Count);
            ((BindableObject)list[0]).SetValue("Product", "Cap");
            // Rejecting restores Pen; five rows remain for the selection below.
            list.RejectChanges();
            Assert.Equal("Pen", lines.Rows[0]["Product"]);

            ((BindableObject)list[1]).SetSelected(true);
            ((BindableObject)list[3]).SetSelected(true);
            ((BindableObject)list[4]).SetSelected(true);
            list.Delete();
            Assert.Equal(new[] { "Pen", "Pad" }, list.Cast<BindableObject>().Select(o => o.GetValue("Product")));
            // The list drops all three selected rows, Ink and the two added ones. The table is
            // expected to count three and to refuse a Default read of Ink.
            Assert.Equal(3, lines.Rows.Count);
            Assert.Throws<System.InvalidOperationException>(() => lines.Rows[1]["Product", DataRowVersion.Default]);
        }

        [Fact]
        public void ViewReportsTheErrorsOfItsRows()
        {
            DataSet shop = Sample.Shop();
            DataView view = shop.GetDataView(null, "Price", "Lines", null);
            IList list = view.GetBindableData(new Connector());

            ((BindableObject)list[2]).SetValue("Price", "much");
            Assert.True(view.HasErrors);
            ((BindableObject)list[2]).SetValue("Price", "12");
            Assert.True(view.HasNoErrors);
        }
    }
}
