/*
 * Tests whether a row's text field ends with a LIKE pattern's text, ignoring case.
 */
namespace Silverlight.SqlStatementEvaluator
{
    using System;
    using System.Globalization;

    internal class EndsWithNode : ComparisonNode
    {
        /// <summary>
        /// Makes the same checks as the contains test, in the same order, so a null field returns
        /// false before the pattern is checked. The pattern goes through a fresh row of the table,
        /// and both sides are upper-cased and also compared ignoring case.
        /// </summary>
        public override bool Evaluate(DataRow dataRow)
        {
            DataColumn dataColumn = dataRow.Table.Columns[this.FieldName];
            if (dataColumn == null) 
            {
                throw new InvalidOperationException("Unrecognized DataColumn: " + this.FieldName);
            }

            if (dataRow[this.FieldName] == null)
            {
                return false;
            }

            DataRow row = dataRow.Table.NewRow();

            if (this.Parameter == null)
            {
                throw new InvalidOperationException("Parameter cannot be null for LIKE operation");
            }

            row[this.FieldName] = this.Parameter.ToString();
            if (dataRow[this.FieldName].ToUpper(CultureInfo.InvariantCulture).EndsWith(row[this.FieldName].ToUpper(CultureInfo.InvariantCulture), StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public override void ProcessStringPart(StringPart stringPart)
        {
            this.FieldName = stringPart.FieldName;
            string pattern = stringPart.Parameter.ToString();
            // Drops the leading character, e.g. "%son" becomes "son".
            this.Parameter = pattern.Substring(1);
        }
    }
}
