/*
 * Tests whether a row's value in the named column is strictly greater than the node's parameter.
 * Both values are read as text and parsed into the column's type; for example an Int32 row value
 * "7" against parameter 5 gives 5 < 7, so true, while "5" gives false.
 */
using System;
using System.Globalization;

namespace Silverlight.SqlStatementEvaluator
{
    internal class GraterNode : ComparisonNode
    {
        public override bool Evaluate(DataRow dataRow)
        {
            DataColumn dataColumn = dataRow.Table.Columns[FieldName];

            if (dataColumn == null)
            {
                throw new InvalidOperationException("Unrecognized DataColumn: " + FieldName);
            }

            // A missing value counts as no match rather than an error, and this check comes before
            // the null parameter check.
            if (dataRow[FieldName] == null)
            {
                return false;
            }
            // The parameter is written into a fresh row of the same table so it passes through the
            // same column indexer as the row's own value before being parsed.
            DataRow clone = dataRow.Table.NewRow();
            if (Parameter == null)
            {
                throw new InvalidOperationException("Parameter cannot be null for LIKE operation");
            }
            clone[FieldName] = Parameter.ToString();
            // Both sides are parsed with the current culture. Text that does not parse throws
            // FormatException instead of returning false.
            switch (dataColumn.DataType.FullName)
            {
                // Column types other than the five listed fall out of the switch and yield false.
                case "System.DateTime":
                    DateTime original = DateTime.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    DateTime param = DateTime.Parse(clone[FieldName], CultureInfo.CurrentCulture);
                    // The parameter being below the row value means the row value is greater;
                    // equal values give false.
                    if (param < original)
                    {
                        return true;
                    }
                    break;
                case "System.Decimal":
                    decimal originalDecimal = decimal.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    decimal paramDecimal = decimal.Parse(clone[FieldName], CultureInfo.CurrentCulture);
                    if (paramDecimal < originalDecimal)
                    {
                        return true;
                    }
                    break;
                case "System.Double":
                    double originalDouble = double.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    double paramDouble = double.Parse(clone[FieldName], CultureInfo.CurrentCulture);
                    if (paramDouble < originalDouble)
                    {
                        return true;
                    }
                    break;
                case "System.Int32":
                    int originalInt = int.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    int paramInt = int.Parse(clone[FieldName], CultureInfo.CurrentCulture);
                    if (paramInt < originalInt)
                    {
                        return true;
                    }
                    break;
                case "System.Int64":
                    long originalLong = long.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    long paramLong = long.Parse(clone[FieldName], CultureInfo.CurrentCulture);
                    if (paramLong < originalLong)
                    {
                        return true;
                    }
                    break;
            }
            // Reached when the comparison fails or the column type is not one of those handled.
            return false;
     }
    }
}
