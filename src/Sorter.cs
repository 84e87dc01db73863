/*
 * Sorts a DataRowCollection in place by an ORDER BY clause, which StringAnalizer splits into field
 * names marked Asc or Desc. OrderBy drains the rows from last to first, inserting each into a
 * temporary collection at its sorted position, then moves the sorted rows back into the original
 * collection. Compare turns two string field values into the field's type and returns a sign
 * already reversed for Desc keys. Null or empty values rank first ascending and last descending.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Silverlight.SqlStatementEvaluator;
using System.Collections.ObjectModel;

namespace Silverlight
{
    public static class Sorter
    {
        public static void OrderBy(DataRowCollection rows, string orderByClosure)
        {
            // Zero or one row needs no sorting.
            if (rows.Count < 2)
            {
                return;
            }

            StringAnalizer orderByStringAnalizer = new StringAnalizer(orderByClosure, SqlStatementPartEnum.OrderBy);

            Collection<StringPart> orderByItems = orderByStringAnalizer.Analize();

            // A clause yielding no items leaves the order as it is.
            if (orderByItems.Count == 0)
            {
                return;
            }

            // Receives rows in sorted order while the loop below empties rows.
            DataRowCollection orderedRows = new DataRowCollection(false);

            // Walks backward so removing the current row does not shift the rows still to visit.
            // Each row goes in before the first ordered row it sorts ahead of, or at the end if
            // none. An exception partway through leaves rows already removed held only in
            // orderedRows.
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                DataRow currentRow = rows[i];
                rows.Remove(currentRow);
                
                bool inserted = false;

                for (int j = 0; j < orderedRows.Count; j++)
                {
                    DataRow orderedRow = orderedRows[j];

                    // Keys are compared in clause order: a negative result inserts here, zero
                    // defers to the next key, and a positive result moves on to the next ordered
                    // row.
                    for (int k = 0; k < orderByItems.Count; k++)
                    {
                        StringPart orderByItem = orderByItems[k];
                        int compareResult = Compare(currentRow[orderByItem.FieldName], orderedRow[orderByItem.FieldName], currentRow.ItemArray[orderByItem.FieldName].TypeName, orderByItem.Type);

                        // Compare has already flipped the sign for Desc keys, so a negative result
                        // means the current row goes first in either direction, and both branches
                        // insert.
                        if (compareResult < 0)
                        {
                            if (orderByItem.Type == StringPartType.Asc)
                            {
                                orderedRows.Insert(j, currentRow);
                                inserted = true;
                                break;
                            }
                            else
                            {
                                orderedRows.Insert(j, currentRow);
                                inserted = true;
                                break;
                            }
                        }
                        else if (compareResult == 0)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    
                    if (inserted)
                    {
                        break;
                    }
                }

                // A row tied with or sorting after every ordered row is appended, so ties end up
                // in reverse of their original order. For example, equal rows A then B are visited
                // B first, and A is appended after it, giving B, A.
                if (!inserted)
                {
                    orderedRows.Add(currentRow);
                }
            }

            // Moves rows from last to first, inserting each at the front, so rows ends in exactly
            // the orderedRows order.
            for (int i = orderedRows.Count - 1; i >= 0; i--)
            {
                DataRow orderedRow = orderedRows[i];
                orderedRows.Remove(orderedRow);
                rows.Insert(0, orderedRow);
            }
        }

        /// <summary>
        /// Returns negative when value1 should come first for the given direction, positive when it
        /// should come after, and zero for a tie. For example, Int32 "2" and "10" give -1 ascending
        /// and 1 descending, where a plain string comparison would put "10" first.
        /// </summary>
        private static int Compare(string value1, string value2, string dataTypeName, StringPartType stringPartType)
        {
            bool value1IsNullOrEmpty = false;
            bool value2IsNullOrEmpty = false;

            if (String.IsNullOrEmpty(value1))
            {
                value1IsNullOrEmpty = true;
            }

            if (String.IsNullOrEmpty(value2))
            {
                value2IsNullOrEmpty = true;
            }

            // Two empty values tie.
            if (value1IsNullOrEmpty && value2IsNullOrEmpty)
            {
                return 0;
            }

            // An empty value ranks below any other: first in ascending order, last in descending.
            if (value1IsNullOrEmpty)
            {
                if (stringPartType == StringPartType.Asc)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }

            if (value2IsNullOrEmpty)
            {
                if (stringPartType == StringPartType.Asc)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

            // Non-empty values are parsed with the current culture, and a value its type cannot
            // parse throws from Parse. For example, "abc" in an Int32 column throws.
            switch (dataTypeName)
            {
                // False ranks before true ascending; Boolean.Parse accepts only true or false in
                // any letter case, so "1" throws.
                case "Boolean":
                    bool boolean1 = Boolean.Parse(value1);
                    bool boolean2 = Boolean.Parse(value2);

                    if (boolean1 == boolean2)
                    {
                        return 0;
                    }
                    else
                    {
                        if (stringPartType == StringPartType.Asc)
                        {
                            if (boolean1 == false)
                            {
                                return -1;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            if (boolean1 == false)
                            {
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                    }

                case "Byte":
                    byte byte1 = Byte.Parse(value1, CultureInfo.CurrentCulture);
                    byte byte2 = Byte.Parse(value2, CultureInfo.CurrentCulture);

                    if (byte1 == byte2)
                    {
                        return 0;
                    }
                    else
                    {
                        if (stringPartType == StringPartType.Asc)
                        {
                            if (byte1 < byte2)
                            {
                                return -1;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            if (byte1 < byte2)
                            {
                                return 1;
                            }
                            else
                            {
                                return -1;                                
                            }
                        }
                    }

                case "DateTime":
                    DateTime dateTime1 = DateTime.Parse(value1, CultureInfo.CurrentCulture);
                    DateTime dateTime2 = DateTime.Parse(value2, CultureInfo.CurrentCulture);

                    if (dateTime1 == dateTime2)
                    {
                        return 0;
                    }
                    else
                    {
                        if (stringPartType == StringPartType.Asc)
                        {
                            if (dateTime1 < dateTime2)
                            {
                                return -1;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            if (dateTime1 < dateTime2)
                            {
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                    }

                case "Decimal":
                    decimal decimal1 = Decimal.Parse(value1, CultureInfo.CurrentCulture);
                    decimal decimal2 = Decimal.Parse(value2, CultureInfo.CurrentCulture);

                    if (decimal1 == decimal2)
                    {
                        return 0;
                    }
                    else
                    {
                        if (stringPartType == StringPartType.Asc)
                        {
                            if (decimal1 < decimal2)
                            {
                                return -1;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            if (decimal1 < decimal2)
                            {
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                    }

                case "Double":
                    double double1 = Double.Parse(value1, CultureInfo.CurrentCulture);
                    double double2 = Double.Parse(value2, CultureInfo.CurrentCulture);

                    if (double1 == double2)
                    {
                        return 0;
                    }
                    else
                    {
                        if (stringPartType == StringPartType.Asc)
                        {
                            if (double1 < double2)
                            {
                                return -1;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            if (double1 < double2)
                            {
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                    }
                case "Int16":
                    short int16_1 = Int16.Parse(value1, CultureInfo.CurrentCulture);
                    short int16_2 = Int16.Parse(value2, CultureInfo.CurrentCulture);

                    if (int16_1 == int16_2)
                    {
                        return 0;
                    }
                    else
                    {
                        if (stringPartType == StringPartType.Asc)
                        {
                            if (int16_1 < int16_2)
                            {
                                return -1;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            if (int16_1 < int16_2)
                            {
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                    }

                case "Int32":
                    int int32_1 = Int32.Parse(value1, CultureInfo.CurrentCulture);
                    int int32_2 = Int32.Parse(value2, CultureInfo.CurrentCulture);

                    if (int32_1 == int32_2)
                    {
                        return 0;
                    }
                    else
                    {
                        if (stringPartType == StringPartType.Asc)
                        {
                            if (int32_1 < int32_2)
                            {
                                return -1;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            if (int32_1 < int32_2)
                            {
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                    }

                case "Int64":
                    long int64_1 = Int64.Parse(value1, CultureInfo.CurrentCulture);
                    long int64_2 = Int64.Parse(value2, CultureInfo.CurrentCulture);

                    if (int64_1 == int64_2)
                    {
                        return 0;
                    }
                    else
                    {
                        if (stringPartType == StringPartType.Asc)
                        {
                            if (int64_1 < int64_2)
                            {
                                return -1;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            if (int64_1 < int64_2)
                            {
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                    }

                // Ordinal comparison by character code puts "B" before "a"; the result can be any
                // negative or positive number, and OrderBy uses only its sign.
                case "String":
                    if (stringPartType == StringPartType.Asc)
                    {
                        return String.Compare(value1, value2, StringComparison.Ordinal);
                    }
                    else
                    {
                        return -1 * String.Compare(value1, value2, StringComparison.Ordinal);
                    }

                // Only the short type names listed above are handled; any other, such as "Single",
                // throws.
                default:
                    throw new InvalidOperationException("Unrecognized data type: " + dataTypeName);
            }
        }
    }
}
