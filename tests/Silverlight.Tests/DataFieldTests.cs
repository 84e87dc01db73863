/*
 * Drives DataField through rows, tables and the set. It tracks the original, current, proposed and
 * default versions across edit, cancel, accept and reject. It shows how field errors rise to row,
 * table and set, and how AllowDBNull and NullValue decide them. It adds, removes and retypes
 * columns on a filled table, with copies and clones, and checks that numbers entered under German
 * formatting travel invariant yet read back in that culture.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace Silverlight.Tests
{
    public class DataFieldTests
    {
        [Fact]
        public void TracksAndUndoesChanges()
        {
            DataSet shop = Sample.Shop();
            DataTable orders = shop.Tables["Orders"];
            DataRow row = orders.Rows[0];

            row["Customer"] = "Anna";
            Assert.True(shop.HasChanges);
            // One write puts the row in edit: Original and Current still hold Ann and Proposed
            // holds Anna, while Default is expected to read Ann.
            Assert.Equal(new[] { "Ann", "Ann", "Anna", "Ann" }, new[] { DataRowVersion.Original, DataRowVersion.Current, DataRowVersion.Proposed, DataRowVersion.Default }.Select(v => row["Customer", v]));
            // EndEdit moves Anna into Current, so the later CancelEdit drops Zed and returns to
            // Anna.
            row.EndEdit();
            Assert.Equal("Anna", row["Customer", DataRowVersion.Current]);
            row.BeginEdit();
            row["Customer"] = "Zed";
            row.CancelEdit();
            Assert.Equal("Anna", row["Customer"]);
            // GetChanges holds only the changed order row and an empty Lines table.
            Assert.Equal(new[] { "Anna" }, shop.GetChanges().Tables["Orders"].Rows.Select(r => r["Customer"]));
            Assert.Empty(shop.GetChanges().Tables["Lines"].Rows);

            // Rejecting restores the original Ann at row, table and set level; AcceptChanges
            // instead makes Bo the original.
            row.RejectChanges();
            Assert.Equal("Ann", row["Customer"]);
            Assert.False(shop.HasChanges);
            orders.Rows[1]["Customer"] = "Bo";
            orders.RejectChanges();
            Assert.Equal("Bob", orders.Rows[1]["Customer"]);
            orders.Rows[1]["Customer"] = "Bo";
            orders.AcceptChanges();
            Assert.Equal("Bo", orders.Rows[1]["Customer", DataRowVersion.Original]);
            shop.Tables["Lines"].Rows[0]["Product"] = "Cap";
            shop.RejectChanges();
            Assert.Equal("Pen", shop.Tables["Lines"].Rows[0]["Product"]);
            Assert.False(shop.HasChanges);
        }

        [Fact]
        public void ReportsFieldErrorsUpToTheSet()
        {
            DataSet shop = Sample.Shop();
            DataRow row = shop.Tables["Lines"].Rows[0];

            // "cheap" does not parse as Decimal, so Price carries the one field error, and it
            // rises to row, table and set.
            row["Price"] = "cheap";
            DataField field = Assert.Single(row.RowErrors);
            Assert.Equal("Price", field.ColumnName);
            Assert.NotNull(field.FieldError);
            Assert.True(row.HasErrors && shop.Tables["Lines"].HasErrors && shop.HasErrors);
            // Writing the XML is expected to leave the same field object in the row's errors.
            shop.ToXml(true);
            Assert.Same(field, Assert.Single(row.RowErrors));
            row["Price"] = "2";
            Assert.Empty(row.RowErrors);
            Assert.True(row.HasNoErrors && shop.Tables["Lines"].HasNoErrors && shop.HasNoErrors);

            DataTable orders = shop.Tables["Orders"];
            // An empty Id is an error, since the column disallows null.
            orders.Rows[0]["Id"] = "";
            Assert.True(orders.Rows[0].ItemArray["Id"].HasError && orders.HasErrors);
            orders.Rows[0]["Id"] = "1";
            orders.Columns["Id"].NullValue = "?";
            // "?" now equals NullValue and counts as null, which stays an error while null is
            // disallowed.
            orders.Rows[0]["Id"] = "?";
            Assert.True(orders.Rows[0].ItemArray["Id"].HasError);
            // With null allowed, "?" errs only while it is not the NullValue: against "-" it fails
            // as Int32, and against "?" it counts as null.
            orders.Columns["Id"].AllowDBNull = true;
            orders.Columns["Id"].NullValue = "-";
            Assert.True(orders.Rows[0].ItemArray["Id"].HasError);
            orders.Columns["Id"].NullValue = "?";
            Assert.False(orders.Rows[0].ItemArray["Id"].HasError);
            Assert.False(shop.HasErrors);
        }

        [Fact]
        public void ChangesTheSchemaOfAFilledTable()
        {
            DataSet shop = Sample.Shop();
            DataTable lines = shop.Tables["Lines"];

            // The new column fills each existing row with its DefaultValue "1".
            lines.Columns.Add(new DataColumn("Quantity", typeof(int)) { DefaultValue = "1" });
            Assert.All(lines.Rows, r => Assert.Equal("1", r["Quantity"]));
            // Fields keep their own column rather than its index, so the removal leaves them
            // correct.
            lines.Columns.Remove(lines.Columns["Product"]);
            Assert.Equal(new[] { "OrderId", "Price", "Quantity" }, lines.Rows[2].ItemArray.Select(f => f.ColumnName));
            lines.Rows[2]["Quantity"] = "x";
            Assert.Equal("Quantity", Assert.Single(lines.Rows[2].RowErrors).ColumnName);
            lines.Columns.Add(new DataColumn("Note"));
            // Adding Note and writing it is expected to leave "x" as Quantity's current value.
            lines.Rows[2]["Note"] = "n";
            Assert.Equal("x", lines.Rows[2]["Quantity", DataRowVersion.Current]);
            // As Int32, Pen's 1.5 and Pad's 2.25 fail to parse and Ink's 10 passes.
            lines.Columns["Price"].DataType = typeof(int);
            Assert.Equal(new[] { true, false, true }, lines.Rows.Select(r => r.ItemArray["Price"].HasError));

            // The deep copy is named CopyOfLines and keeps Pad's values, invalid "x" included;
            // Clone(false) copies no rows.
            DataTable copy = (DataTable)lines.Copy(true);
            Assert.Equal("CopyOfLines", copy.TableName);
            Assert.Equal(new[] { "2.25", "x" }, new[] { copy.Rows[2]["Price"], copy.Rows[2]["Quantity"] });
            Assert.Empty(lines.Clone(false).Rows);
            Assert.Equal("", new DataTable().Clone(false).TableName);
            // Copying the set brings its rows; cloning brings only the schema.
            DataSet shopCopy = shop.Copy();
            Assert.Equal(2, shopCopy.Tables["Orders"].Rows.Count);
            Assert.Empty(shop.Clone().Tables["Orders"].Rows);
        }

        [Fact]
        public void KeepsNumbersInvariantUnderTheCurrentCulture()
        {
            DataSet shop = Sample.Shop();
            // de-DE uses a comma as the decimal separator.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            DataRow row = shop.Tables["Lines"].Rows[0];

            // "2,5" is parsed in the current culture and stored as "2.5", which the XML carries.
            row["Price"] = "2,5";
            Assert.Contains("<Price>2.5</Price>", shop.ToXml(true, false));
            // A System.Data.DataSet plays the server's part and reads the submission; FromXml
            // loads what Sample.Reply builds from it.
            var server = new System.Data.DataSet();
            server.ReadXml(new StringReader(shop.ToXml(false, false)));
            var reply = new DataSet();
            reply.FromXml(Sample.Reply(server));

            // Values read back in the current culture, so decimals show commas and 10 stays as it
            // is.
            Assert.Equal("2,5", row["Price"]);
            Assert.Equal(new[] { "1,5", "10", "2,25", "2,5" }, reply.Tables["Lines"].Rows.Select(r => r["Price"]));
        }
    }
}
