/*
 * Tests whether a row's text field contains a LIKE pattern's inner text, ignoring case.
 */
namespace Silverlight.SqlStatementEvaluator
{
    using System;
    using System.Globalization;

    internal class ContainsNode : ComparisonNode
    {
        /// <summary>
        /// Throws for an unknown column or a null pattern. A null field value returns false before
        /// the pattern is checked. The pattern is written into a fresh row of the same table and
        /// read back, so both sides pass through the same row indexer. Both are then upper-cased,
        /// e.g. "Blue Sky" contains "SKY".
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
            if (dataRow[this.FieldName].ToUpper(CultureInfo.InvariantCulture).Contains(row[this.FieldName].ToUpper(CultureInfo.InvariantCulture)))
            {
                return true;
            }

            return false;
        }

        public override void ProcessStringPart(StringPart stringPart)
        {
            this.FieldName = stringPart.FieldName;
            string pattern = stringPart.Parameter.ToString();
            // Drops the first and last characters, e.g. "%abc%" becomes "abc". A lone "%" leaves
            // an empty text, which every non-null value contains.
            this.Parameter = pattern.Substring(1, Math.Max(0, pattern.Length - 2));
        }
    }
}
