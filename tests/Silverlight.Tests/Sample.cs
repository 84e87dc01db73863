using System;
using System.Globalization;

namespace Silverlight.Tests
{
    /// <summary>
    /// A shop as a client page builds it, under the invariant culture: orders and their lines,
    /// related by order id, with all changes accepted.
    /// </summary>
    internal static class Sample
    {
        internal static DataSet Shop()
        {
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
            var primaryKey = new DataColumnCollection();
            primaryKey.Add(orders.Columns["Id"]);
            var foreignKey = new DataColumnCollection();
            foreignKey.Add(lines.Columns["OrderId"]);
            shop.Relations.Add(new DataRelation("OrderLines", primaryKey, foreignKey) { ParentTableName = "Orders", ChildTableName = "Lines" });
            shop.AcceptChanges();
            return shop;
        }

        /// <summary>
        /// The server's reply: its schema with its data appended inside the xs:schema element.
        /// </summary>
        internal static string Reply(System.Data.DataSet server)
        {
            string schema = server.GetXmlSchema();
            int end = schema.LastIndexOf("</xs:schema>", StringComparison.Ordinal);
            return schema.Substring(0, end) + server.GetXml() + schema.Substring(end);
        }
    }
}
