using System;
using System.Globalization;

namespace Silverlight.SqlStatementEvaluator
{
    /// <summary>
    /// A leaf that compares the field named FieldName with Parameter. The LIKE nodes override
    /// ProcessStringPart to strip their % signs.
    /// </summary>
    internal class ComparisonNode : LeafNode
    {
        public string FieldName { get; set; }

        public object Parameter { get; set; }

        public override void ProcessStringPart(StringPart stringPart)
        {
            FieldName = stringPart.FieldName;
            Parameter = stringPart.Parameter;
        }

        /// <summary>
        /// Compares the row value with Parameter as the column's type, as GraterNode does it: an
        /// unknown column and a null Parameter throw, and the parameter is read back through a
        /// scratch row. Gives null, and no parameterValue, when the row value is null; gives null
        /// with the parameterValue when the column is not DateTime, Decimal, Double, Int32 or
        /// Int64.
        /// </summary>
        protected int? CompareAsColumnType(DataRow dataRow, out string parameterValue)
        {
            parameterValue = null;
            DataColumn dataColumn = dataRow.Table.Columns[FieldName];
            if (dataColumn == null)
            {
                throw new InvalidOperationException("Unrecognized DataColumn: " + FieldName);
            }
            string value = dataRow[FieldName];
            if (value == null)
            {
                return null;
            }
            DataRow clone = dataRow.Table.NewRow();
            if (Parameter == null)
            {
                throw new InvalidOperationException("Parameter cannot be null for LIKE operation");
            }
            clone[FieldName] = Parameter.ToString();
            parameterValue = clone[FieldName];
            switch (dataColumn.DataType.FullName)
            {
                case "System.DateTime":
                    return DateTime.Parse(value, CultureInfo.CurrentCulture).CompareTo(DateTime.Parse(parameterValue, CultureInfo.CurrentCulture));
                case "System.Decimal":
                    return decimal.Parse(value, CultureInfo.CurrentCulture).CompareTo(decimal.Parse(parameterValue, CultureInfo.CurrentCulture));
                case "System.Double":
                    return double.Parse(value, CultureInfo.CurrentCulture).CompareTo(double.Parse(parameterValue, CultureInfo.CurrentCulture));
                case "System.Int32":
                    return int.Parse(value, CultureInfo.CurrentCulture).CompareTo(int.Parse(parameterValue, CultureInfo.CurrentCulture));
                case "System.Int64":
                    return long.Parse(value, CultureInfo.CurrentCulture).CompareTo(long.Parse(parameterValue, CultureInfo.CurrentCulture));
            }
            return null;
        }
    }
}
