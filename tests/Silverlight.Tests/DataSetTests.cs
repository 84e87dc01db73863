/*
 * Checks the client-side DataSet in four ways: building and reading typed rows, writing change
 * submissions that System.Data.DataSet.ReadXml accepts, loading server replies in plain and
 * compressed form, and filtering a bound child view by the selected parent. Most tests start from
 * Sample.Shop, which holds two orders and three lines with all changes accepted. The reply tests
 * build a System.Data.DataSet as the server and feed it in through Sample.Reply. Compressed XML
 * and the binary form share one naming scheme: "_" plus the table or column index.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Silverlight.Tests
{
    public class DataSetTests
    {
        [Fact]
        public void BuildsAndFillsTables()
        {
            DataSet shop = Sample.Shop();
            DataTable orders = shop.Tables["Orders"];
            // The column is added after rows exist; the new row below still picks up DefaultValue
            // "none", as the assertion on row["Note"] shows.
            orders.Columns.Add(new DataColumn("Note", typeof(string)) { DefaultValue = "none", Caption = "Remark" });

            DataRow row = orders.NewRow();
            // Id was declared with AllowDBNull = false in Sample.Shop, so the row cannot be added
            // until Id has a value.
            Assert.Throws<InvalidOperationException>(() => orders.Rows.Add(row));
            // The text "3" goes into an int column; typed reads through GetValue convert it back.
            row["Id"] = "3";
            orders.Rows.Add(row);
            row.SetValue("Customer", "Cy");
            // Rows 0–2 exist, so index 3 is past the end; the read of Id 4 at index 3 below
            // depends on this call supplying that row.
            orders.SetValue(3, "Id", 4);
            shop.SetValue("Orders", 3, "Customer", "Di");

            int? id;
            // The out parameter's type decides the conversion; an int? comes back as 4.
            shop.GetValue("Orders", 3, "Id", out id);
            string customer;
            orders.GetValue(2, "Customer", out customer);
            decimal? price;
            shop.Tables["Lines"].Rows[1].GetValue("Price", out price);
            Assert.Equal(4, id);
            Assert.Equal("Cy", customer);
            Assert.Equal(10m, price);
            Assert.Equal("none", row["Note"]);
            Assert.Equal("Remark", orders.Columns["Note"].Caption);
            // The DataSet indexer finds the table even though the case of the name differs.
            Assert.Same(orders, shop["ORDERS"]);
            // Two Orders views are created and only the first is removed, so Remove takes a view
            // instance rather than a table name.
            DataView removed = shop.GetDataView(null, null, "Orders", null);
            shop.GetDataView(null, null, "Orders", null);
            shop.Remove(removed);
            DataView view = shop.GetDataView(null, null, "Lines", null);
            // The DataSet indexer resolves a view by its ViewName as well as a table by its name.
            Assert.Same(view, shop[view.ViewName]);
            // A view with no relation and no filter holds every row of Lines, three here.
            Assert.Equal(3, view.Rows.Count);
            Assert.False(DataSet.CreateUseCaseDataTable().Columns["UseCaseName"].AllowDBNull);
        }

        [Fact]
        public void WritesTheSubmissionThatTheServerReads()
        {
            DataSet shop = Sample.Shop();
            DataTable orders = shop.Tables["Orders"];
            // One modified, one deleted and one added row, so all three row states appear in the
            // submission.
            orders.Rows[0]["Customer"] = "Anna";
            orders.Rows[1].Delete();
            DataRow added = orders.NewRow();
            added["Id"] = "3";
            orders.Rows.Add(added);

            var server = new System.Data.DataSet();
            // Passing false as the second argument gives the uncompressed XML, with real table and
            // column names.
            server.ReadXml(new StringReader(shop.ToXml(true, false)));

            // Orders carries the original values of changed and deleted rows, and CopyOfOrders
            // carries the current values of changed and added rows.
            Assert.Equal(new[] { "Orders", "CopyOfOrders" }, server.Tables.Cast<System.Data.DataTable>().Select(t => t.TableName));
            // Row 0 still shows "Ann" here because this table holds the value from before the
            // edit.
            Assert.Equal(new[] { "0 Ann Modified", "1 Bob Deleted" }, Rows(server.Tables["Orders"]));
            // The added row at index 2 has no Customer, so that field concatenates to an empty
            // string and leaves two spaces.
            Assert.Equal(new[] { "0 Anna Modified", "2  Added" }, Rows(server.Tables["CopyOfOrders"]));

            XElement compressed = XElement.Parse(shop.ToXml(true));
            Assert.Equal("_Shop", compressed.Name.LocalName);
            // The first child is skipped. Then "_0" is the Orders table (index 0) and "_1" is
            // CopyOfOrders (index 1), with one element per row.
            Assert.Equal(new[] { "_0", "_0", "_1", "_1" }, compressed.Elements().Skip(1).Select(e => e.Name.LocalName));
            // Inside the first CopyOfOrders row, "_1" is the Customer column, the second column.
            Assert.Equal("Anna", compressed.Elements("_1").First().Element("_1").Value);
            // ToArray writes the same text as ToXml(true) with BinaryWriter's length prefix, so
            // BinaryReader.ReadString restores it exactly.
            Assert.Equal(shop.ToXml(true), new BinaryReader(new MemoryStream(shop.ToArray(true))).ReadString());
        }

        private static string[] Rows(System.Data.DataTable table)
        {
            // Each row reads as "RowIndex Customer RowState", for example "1 Bob Deleted".
            return table.Rows.Cast<System.Data.DataRow>().Select(r => r["RowIndex"] + " " + r["Customer"] + " " + r["RowState"]).ToArray();
        }

        [Fact]
        public void LoadsTheServersReplyWithKeysAndMergedCopies()
        {
            var server = new System.Data.DataSet("Shop");
            System.Data.DataTable orders = server.Tables.Add("Orders");
            orders.Columns.Add("Id", typeof(int));
            // The non-null constraint is set in the server schema so the test can check that
            // loading carries it over.
            orders.Columns.Add("Customer", typeof(string)).AllowDBNull = false;
            System.Data.DataTable lines = server.Tables.Add("Lines");
            lines.Columns.Add("OrderId", typeof(int));
            lines.Columns.Add("Product", typeof(string));
            server.Relations.Add("OrderLines", orders.Columns["Id"], lines.Columns["OrderId"]);
            // The reply's CopyOfOrders rows are expected to merge into Orders, not to become a
            // third table.
            System.Data.DataTable copies = server.Tables.Add("CopyOfOrders");
            copies.Columns.Add("Id", typeof(int));
            copies.Columns.Add("Customer", typeof(string));
            orders.Rows.Add(1, "Ann");
            lines.Rows.Add(1, "Pen");
            copies.Rows.Add(2, "Bob");

            var shop = new DataSet();
            // The reply is the XSD schema with the data written inside it, as Sample.Reply builds
            // it.
            shop.FromXml(Sample.Reply(server));

            Assert.Equal(new[] { "Orders", "Lines" }, shop.Tables.Select(t => t.TableName));
            // Bob comes from CopyOfOrders and follows the Orders row.
            Assert.Equal(new[] { "1 Ann", "2 Bob" }, shop.Tables["Orders"].Rows.Select(r => r["Id"] + " " + r["Customer"]));
            Assert.Equal("Pen", shop.Tables["Lines"].Rows[0]["Product"]);
            // Loaded rows count as accepted, so nothing is pending.
            Assert.False(shop.HasChanges);
            Assert.False(shop.Tables["Orders"].Columns["Customer"].AllowDBNull);
            // A constraint that came from the schema can still be relaxed by the client.
            shop.Tables["Orders"].Columns["Customer"].AllowDBNull = true;
            Assert.True(shop.Tables["Orders"].Columns["Customer"].AllowDBNull);
            DataRelation relation = Assert.Single(shop.Relations);
            Assert.Equal("OrderLines Orders.Id Lines.OrderId", relation.RelationName + " " + relation.ParentTableName + "." + relation.PrimaryKey[0].ColumnName + " " + relation.ChildTableName + "." + relation.ForeignKey[0].ColumnName);
        }

        [Fact]
        public void LoadsCompressedRepliesWithRelationships()
        {
            var server = new System.Data.DataSet("Shop");
            System.Data.DataTable orders = server.Tables.Add("Orders");
            orders.Columns.Add("Id", typeof(int));
            System.Data.DataTable lines = server.Tables.Add("Lines");
            lines.Columns.Add("OrderId", typeof(int));
            lines.Columns.Add("Product", typeof(string));
            // The relation is created without constraints. The loaded DataRelation is still
            // expected to keep its name and table names.
            server.Relations.Add("OrderLines", orders.Columns["Id"], lines.Columns["OrderId"], false);
            orders.Rows.Add(7);
            lines.Rows.Add(7, "Pen");
            XElement reply = XElement.Parse(Sample.Reply(server));
            // Sample.Reply places the data just before the closing schema tag, so the data element
            // is the schema's last child.
            XElement data = reply.Elements().Last();
            data.Name = "_" + data.Name.LocalName;
            // Tables and columns are renamed to "_" plus their index in the server DataSet, the
            // same compressed form that ToXml(true) writes.
            foreach (XElement row in data.Elements())
            {
                System.Data.DataTable table = server.Tables[row.Name.LocalName];
                row.Name = "_" + server.Tables.IndexOf(table);
                foreach (XElement field in row.Elements())
                {
                    field.Name = "_" + table.Columns.IndexOf(field.Name.LocalName);
                }
            }
            var bytes = new MemoryStream();
            // BinaryWriter adds the length prefix that FromArray expects.
            new BinaryWriter(bytes).Write(reply.ToString());

            var shop = new DataSet();
            shop.FromArray(bytes.ToArray());

            // The row indexer returns the stored text, so the int 7 reads back as "7".
            Assert.Equal("7", shop.Tables["Orders"].Rows[0]["Id"]);
            Assert.Equal("7 Pen", shop.Tables["Lines"].Rows[0]["OrderId"] + " " + shop.Tables["Lines"].Rows[0]["Product"]);
            Assert.False(shop.HasChanges);
            DataRelation relation = Assert.Single(shop.Relations);
            Assert.Equal("OrderLines Orders Lines", relation.RelationName + " " + relation.ParentTableName + " " + relation.ChildTableName);
        }

        [Fact]
        public void ShowsTheChildrenOfTheSelectedParent()
        {
            DataSet shop = Sample.Shop();
            var connector = new Connector();
            // This view follows the OrderLines relation and sorts by Product. It shares the
            // connector with the Orders list, which is how it sees which parent is selected.
            IList lines = shop.GetDataView("OrderLines", "Product", "Lines", null).GetBindableData(connector);
            IList orders = shop.Tables["Orders"].GetBindableData(connector);
            // No order is selected yet, so the child list starts empty.
            Assert.Empty(lines);

            ((BindableObject)orders[1]).SetSelected(true);
            // Order 1 has Id 2, and its lines Ink and Pad appear sorted by Product.
            Assert.Equal(new[] { "Ink", "Pad" }, lines.Cast<BindableObject>().Select(o => o.GetValue("Product")));

            ((BindableObject)orders[1]).SetSelected(false);
            ((BindableObject)orders[0]).SetSelected(true);
            // The first order is deselected before the next is selected. Only Id 1's line, Pen, is
            // left.
            Assert.Equal(new[] { "Pen" }, lines.Cast<BindableObject>().Select(o => o.GetValue("Product")));
        }
    }
}
