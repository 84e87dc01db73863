/*
 * Negates the result of its single child, which must be appended before Evaluate runs.
 */
namespace Silverlight.SqlStatementEvaluator
{
    internal class NotNode : UnaryOperationNode
    {
        public override bool Evaluate(DataRow dataRow)
        {
            bool childResult = Child.Evaluate(dataRow);

            return !childResult;
        }
    }
}
