using System.Globalization;

namespace Silverlight.SqlStatementEvaluator
{
    internal class EqualNode : ComparisonNode
    {
        /// <summary>
        /// True when the row value equals Parameter. The five typed columns compare as their type,
        /// so "1.50" equals 1.5 in a Decimal column. Any other type compares the text ignoring
        /// case, as the LIKE nodes do, since this node also serves LIKE with no % sign.
        /// </summary>
        public override bool Evaluate(DataRow dataRow)
        {
            string parameterValue;
            int? compareResult = CompareAsColumnType(dataRow, out parameterValue);
            if (compareResult.HasValue)
            {
                return compareResult.Value == 0;
            }
            if (parameterValue == null)
            {
                return false;
            }
            return dataRow[FieldName].ToUpper(CultureInfo.InvariantCulture) == parameterValue.ToUpper(CultureInfo.InvariantCulture);
        }
    }
}
