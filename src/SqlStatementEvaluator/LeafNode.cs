namespace Silverlight.SqlStatementEvaluator
{
    /// <summary>
    /// An operand that is complete as it stands, so ExpressionTree puts the next operator over it
    /// as the root.
    /// </summary>
    internal class LeafNode : ExpressionTreeNode
    {
        public override bool AllLeafsAreAppended
        {
            get
            {
                return true;
            }
        }
    }
}
