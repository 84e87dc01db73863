/*
 * Evaluates a field-less-than-or-equal-to-parameter condition against one DataRow as a node of the
 * filter expression tree. The column is looked up in the row's table, a null value counts as no
 * match, and the parameter is written as text into a scratch row of the same table. Both strings
 * are then parsed to the column's type and compared, with the row value on the left.
 */
using System;
using System.Globalization;

namespace Silverlight.SqlStatementEvaluator
{
    internal class LessOrEqualNode : ComparisonNode
    {
        public override bool Evaluate(DataRow dataRow)
        {
            DataColumn dataColumn = dataRow.Table.Columns[FieldName];

            if (dataColumn == null)
            {
                throw new InvalidOperationException("Unrecognized DataColumn: " + FieldName);
            }

            // Only null counts as no match; an empty string reaches Parse and throws a
            // FormatException for the types handled below.
            if (dataRow[FieldName] == null)
            {
                return false;
            }

            DataRow newDataRow = dataRow.Table.NewRow();

            if (Parameter == null)
            {
                throw new InvalidOperationException("Parameter cannot be null for LIKE operation");
            }

            // The parameter is stored and read back through the same column as the row's own
            // value. For example, row value "7" in an Int32 column against Parameter 10 compares 7
            // <= 10 and returns true.
            newDataRow[FieldName] = Parameter.ToString();

            // Values are parsed with the current culture. Column types not listed here always
            // compare as false.
            switch (dataColumn.DataType.FullName)
            {
                case "System.DateTime":
                    DateTime dateTime1 = DateTime.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    DateTime dateTime2 = DateTime.Parse(newDataRow[FieldName], CultureInfo.CurrentCulture);

                    if (dateTime1 <= dateTime2)
                    {
                        return true;
                    }

                    break;

                case "System.Decimal":
                    decimal decimal1 = Decimal.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    decimal decimal2 = Decimal.Parse(newDataRow[FieldName], CultureInfo.CurrentCulture);

                    if (decimal1 <= decimal2)
                    {
                        return true;
                    }

                    break;

                case "System.Double":
                    double double1 = Double.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    double double2 = Double.Parse(newDataRow[FieldName], CultureInfo.CurrentCulture);

                    if (double1 <= double2)
                    {
                        return true;
                    }

                    break;

                case "System.Int32":
                    int int32_1 = Int32.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    int int32_2 = Int32.Parse(newDataRow[FieldName], CultureInfo.CurrentCulture);

                    if (int32_1 <= int32_2)
                    {
                        return true;
                    }

                    break;

                case "System.Int64":
                    long int64_1 = Int64.Parse(dataRow[FieldName], CultureInfo.CurrentCulture);
                    long int64_2 = Int64.Parse(newDataRow[FieldName], CultureInfo.CurrentCulture);

                    if (int64_1 <= int64_2)
                    {
                        return true;
                    }

                    break;
            }

            return false;
        }
    }
}
