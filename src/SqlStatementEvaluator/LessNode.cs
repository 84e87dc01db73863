namespace Silverlight.SqlStatementEvaluator
{
    internal class LessNode : ComparisonNode
    {
        /// <summary>
        /// True only when the row value is strictly less than Parameter, compared as the column's
        /// type. A null value and column types other than the five typed ones give false, as in
        /// GraterNode.
        /// </summary>
        public override bool Evaluate(DataRow dataRow)
        {
            string parameterValue;
            return CompareAsColumnType(dataRow, out parameterValue) < 0;
        }
    }
}
