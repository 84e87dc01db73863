/*
 * Returns true when either child condition holds; both children are evaluated for every row, even
 * when the left one is already true.
 */
namespace Silverlight.SqlStatementEvaluator
{
    internal class OrNode : BinaryOperationNode
    {
        public override bool Evaluate(DataRow dataRow)
        {
            var leftChildResult = LeftChild.Evaluate(dataRow);
            var rightChildResult = RightChild.Evaluate(dataRow);
            return leftChildResult | rightChildResult;
        }
    }
}
