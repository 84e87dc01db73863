/*
 * Decides whether a row's field is greater than or equal to the node's Parameter, comparing the
 * two as the column's data type. The parameter is written as text into a scratch row made by
 * NewRow, so both sides are read through the same row indexer. Both values are then parsed with
 * the current culture and compared.
 */
using System;
using System.Globalization;

namespace Silverlight.SqlStatementEvaluator
{
    internal class GraterOrEqualNode : ComparisonNode
    {
        public override bool Evaluate(DataRow dataRow)
        {
            // An unknown column throws; a null field value never matches.
            DataColumn dataColumn = dataRow.Table.Columns[FieldName];
            if (dataColumn == null)
            {
                throw new InvalidOperationException("Unrecognized DataColumn: " + FieldName);
            }
            if (dataRow[FieldName] == null)
            {
                return false;
            }
            // The scratch row is never added to Rows.
            DataRow dataRowClone = dataRow.Table.NewRow();
            if (Parameter == null)
            {
                throw new InvalidOperationException("Parameter cannot be null for LIKE operation");
            }
            dataRowClone[FieldName] = Parameter.ToString();
            // An Int32 column holding 7 against Parameter 5 parses 7 and 5 and returns true; a
            // column of any unlisted type, such as String, returns false.
            switch (dataColumn.DataType.FullName)
            {
                case "System.DateTime":
                    // Both texts must parse in the current culture, otherwise Parse throws.
                    DateTime dateTimeColumn = DateTime.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    DateTime dateTimeValue = DateTime.Parse(dataRowClone[FieldName], CultureInfo.CurrentCulture);
                    if (dateTimeColumn >= dateTimeValue)
                    {
                        return true;
                    }
                    break;
                case "System.Decimal":
                    decimal decimalColumn = decimal.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    decimal decimalValue = decimal.Parse(dataRowClone[FieldName], CultureInfo.CurrentCulture);
                    if (decimalColumn >= decimalValue)
                    {
                        return true;
                    }
                    break;
                case "System.Double":
                    double doubleColumn = double.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    double doubleValue = double.Parse(dataRowClone[FieldName], CultureInfo.CurrentCulture);
                    if (doubleColumn >= doubleValue)
                    {
                        return true;
                    }
                    break;
                case "System.Int32":
                    int intColumn = int.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    int intValue = int.Parse(dataRowClone[FieldName], CultureInfo.CurrentCulture);
                    if (intColumn >= intValue)
                    {
                        return true;
                    }
                    break;
                case "System.Int64":
                    long longColumn = long.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    long longValue = long.Parse(dataRowClone[FieldName], CultureInfo.CurrentCulture);
                    if (longColumn >= longValue)
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }
    }
}
