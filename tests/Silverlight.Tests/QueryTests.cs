/*
 * Checks DataView filtering with @n-parameter where clauses and typed ordering over a four-person
 * table. It also checks that numbers and dates are compared correctly after a culture change, and
 * that bad clauses throw. People() rebuilds the same rows for each test under the invariant
 * culture.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace Silverlight.Tests
{
    public class QueryTests
    {
        private static DataSet People()
        {
            // Another test switches the culture to de-DE, so each People() call resets it before
            // any values are stored.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var dataSet = new DataSet("Club");
            var people = new DataTable("People");
            people.Columns.Add(new DataColumn("Id", typeof(int)));
            people.Columns.Add(new DataColumn("Name", typeof(string)));
            people.Columns.Add(new DataColumn("Born", typeof(DateTime)));
            people.Columns.Add(new DataColumn("Score", typeof(decimal)));
            dataSet.Add(people);
            dataSet.SetValues("People", 0, new object[] { 1, "Ann", new DateTime(1980, 1, 1), 1.5m });
            dataSet.SetValues("People", 1, new object[] { 2, "Bob", new DateTime(1990, 6, 15), 10m });
            dataSet.SetValues("People", 2, new object[] { 3, "Carla", new DateTime(2000, 12, 31), 2.25m });
            dataSet.SetValues("People", 3, new object[] { 4, "bobby", new DateTime(1985, 3, 3), 10m });
            return dataSet;
        }

        /// <summary>
        /// Column names and LIKE ignore case, "%" is the wildcard, and "BOB" with no "%" matches
        /// Bob but not bobby. AND binds tighter than OR: the last case is Id=1 OR (Id=2 AND
        /// Score&gt;5), which gives "1 2". The date text "1985-03-03" compares as a date, so bobby,
        /// born on that day, is left out of "&gt;".
        /// </summary>
        [Theory]
        [InlineData("score = @0", "2 4", 10)]
        [InlineData("Score < @0", "1", 2.25)]
        [InlineData("Score<=@0", "1 3", 2.25)]
        [InlineData("Id > @0", "3 4", 2)]
        [InlineData("Id >= @0", "2 3 4", 2)]
        [InlineData("Born > @0", "2 3", "1985-03-03")]
        [InlineData("Name LIKE @0", "2 4", "b%")]
        [InlineData("Name like @0", "3", "%LA")]
        [InlineData("Name LIKE @0", "2 4", "%ob%")]
        [InlineData("Name LIKE @0", "2", "BOB")]
        [InlineData("Name LIKE @0", "1 2 3 4", "%")]
        [InlineData("Score = @0 AND NOT Name = @1", "4", 10, "bob")]
        [InlineData("(Id = @0 OR Id = @1) AND Score > @2", "2", 1, 2, 5)]
        [InlineData("Name = @0 OR (Id > @1 AND Id < @2)", "1 3", "ann", 2, 4)]
        [InlineData("Id = @0 OR Id = @1 AND Score > @2", "1 2", 1, 2, 5)]
        public void FiltersByTheWhereClause(string where, string expectedIds, params object[] parameters)
        {
            // Parameters bind by position to @0, @1 and so on, and the matching rows keep table
            // order.
            DataView view = People().GetDataView(null, null, "People", where, parameters);

            Assert.Equal(expectedIds, string.Join(" ", view.Rows.Select(r => r["Id"])));
        }

        [Fact]
        public void OrdersByTypedKeys()
        {
            // The keys compare as decimals, not text, so 10 sorts above 2.25. The tie at 10 falls
            // back to Name, Bob before bobby.
            DataView view = People().GetDataView(null, "Score DESC, Name", "People", null);
            Assert.Equal(new[] { "2", "4", "3", "1" }, view.Rows.Select(r => r["Id"]));

            // OrderBy replaces the earlier ordering instead of adding to it.
            view.OrderBy("Born desc");
            Assert.Equal(new[] { "3", "2", "4", "1" }, view.Rows.Select(r => r["Id"]));
        }

        [Fact]
        public void ComparesNumbersAndDatesInTheCurrentCulture()
        {
            DataSet people = People();
            // The values were stored under the invariant culture; under de-DE the sort and the
            // filter must still see 1.5 < 2.25 < 10 and the dates in calendar order.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");

            Assert.Equal(new[] { "1", "3", "2", "4" }, people.GetDataView(null, "Score, Id", "People", null).Rows.Select(r => r["Id"]));
            Assert.Equal(new[] { "1", "4", "2", "3" }, people.GetDataView(null, "Born", "People", null).Rows.Select(r => r["Id"]));
            Assert.Equal(new[] { "1", "3" }, people.GetDataView(null, null, "People", "Score < @0", 5m).Rows.Select(r => r["Id"]));
        }

        [Fact]
        public void RefusesUnknownColumnsAndMalformedClauses()
        {
            DataSet people = People();

            Assert.Throws<InvalidOperationException>(() => people.GetDataView(null, null, "People", "Age = @0", 1));
            // Only @0 is supplied, so @1 is out of range.
            Assert.Throws<IndexOutOfRangeException>(() => people.GetDataView(null, null, "People", "Id = @1", 1));
            Assert.Throws<InvalidOperationException>(() => people.GetDataView(null, null, "People", "Id = @0 )", 1));
            Assert.Throws<InvalidOperationException>(() => people.GetDataView(null, null, "People", "Id ! @0", 1));
            Assert.Throws<InvalidOperationException>(() => people.GetDataView(null, "Nickname", "People", null));
        }
    }
}
