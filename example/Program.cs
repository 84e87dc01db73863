/*
 * Builds a two-table set of orders and their lines, related by order id, and accepts it as the
 * starting state. It then binds a filtered, sorted view of the lines through one Connector and
 * edits a price by reflection, the way a grid would. Last, it selects the second order, prints the
 * view built on the OrderLines relation, and writes the set's XML for the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Silverlight.Example
{
    /// <summary>
    /// What a client page does with its data set: fill it, query it, bind it to a grid, edit
    /// through the grid, follow a master-detail selection and write the submission for the server.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // DataField reads and writes numbers and dates in the current culture, so fixing the
            // culture makes prices parse and print with a point on any machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var shop = new DataSet("Shop");
            var orders = new DataTable("Orders");
            orders.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });
            orders.Columns.Add(new DataColumn("Customer", typeof(string)));
            shop.Add(orders);
            var lines = new DataTable("Lines");
            lines.Columns.Add(new DataColumn("OrderId", typeof(int)));
            lines.Columns.Add(new DataColumn("Product", typeof(string)));
            lines.Columns.Add(new DataColumn("Price", typeof(decimal)));
            shop.Add(lines);
            shop.SetValues("Orders", 0, new object[] { 1, "Ann" });
            shop.SetValues("Orders", 1, new object[] { 2, "Bob" });
            shop.SetValues("Lines", 0, new object[] { 1, "Pen", 1.5m });
            shop.SetValues("Lines", 1, new object[] { 2, "Ink", 10m });
            shop.SetValues("Lines", 2, new object[] { 2, "Pad", 2.25m });
            var orderId = new DataColumnCollection();
            orderId.Add(orders.Columns["Id"]);
            var lineOrderId = new DataColumnCollection();
            lineOrderId.Add(lines.Columns["OrderId"]);
            shop.Relations.Add(new DataRelation("OrderLines", orderId, lineOrderId) { ParentTableName = "Orders", ChildTableName = "Lines" });
            // Accepting makes the filled values the original ones, so later edits stand apart from
            // them.
            shop.AcceptChanges();

            var connector = new Connector();
            // LessNode compares Price as a Decimal with the parameter 5, so Pen (1.5) and Pad
            // (2.25) pass and Ink (10) is dropped; sorted dearest first, Pad comes first.
            IList cheapLines = shop.GetDataView(null, "Price DESC", "Lines", "Price < @0", 5m).GetBindableData(connector);
            Console.WriteLine("Lines under 5, dearest first:");
            Print(cheapLines, lines);

            // Index 0 is the Pad, the dearest line under 5.
            object pad = cheapLines[0];
            PropertyInfo price = pad.GetType().GetProperty("Price");
            // Text that does not parse as Decimal is kept as the proposed value; it sets the
            // field's error rather than throwing, and PriceError reads that error.
            price.SetValue(pad, "cheap");
            Console.WriteLine("Price of the Pad set to \"cheap\": " + pad.GetType().GetProperty("PriceError").GetValue(pad));
            // A value that parses clears the error, so PriceHasError reads false.
            price.SetValue(pad, "2.5");
            Console.WriteLine("Price of the Pad set to 2.5: has error " + pad.GetType().GetProperty("PriceHasError").GetValue(pad));

            IList orderLines = shop.GetDataView("OrderLines", "Product", "Lines", null).GetBindableData(connector);
            IList orderList = orders.GetBindableData(connector);
            ((BindableObject)orderList[1]).SetSelected(true);
            Console.WriteLine("Lines of the selected order 2:");
            Print(orderLines, lines);

            Console.WriteLine("Changes for the server:");
            Console.WriteLine(shop.ToXml(true));
        }

        /// <summary>
        /// Reads each column's property by reflection, as a grid does.
        /// </summary>
        private static void Print(IList bindableObjects, DataTable table)
        {
            foreach (object bindableObject in bindableObjects)
            {
                var cells = new List<string>();
                foreach (DataColumn column in table.Columns)
                {
                    // Each column is read through the string property that Connector emits under
                    // the column's own name.
                    cells.Add(column.ColumnName + "=" + bindableObject.GetType().GetProperty(column.ColumnName).GetValue(bindableObject));
                }
                Console.WriteLine("  " + string.Join(", ", cells));
            }
        }
    }
}
