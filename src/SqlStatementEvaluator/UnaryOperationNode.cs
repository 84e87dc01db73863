/*
 * Expression tree node holding exactly one child. The first Append stores it and marks all leaves
 * appended, and any later Append throws.
 */
using System;

namespace Silverlight.SqlStatementEvaluator
{
    internal class UnaryOperationNode : ExpressionTreeNode
    {
        private ExpressionTreeNode _child;

        /// <summary>
        /// Adds no behavior; Append sets the flag through the base property.
        /// </summary>
        public override bool AllLeafsAreAppended
        {
            get
            {
                return base.AllLeafsAreAppended;
            }
        }

        public ExpressionTreeNode Child
        {
            get
            {
                return _child;
            }
        }

        public override void Append(ExpressionTreeNode expressionTreeNode)
        {
            if (_child == null)
            {
                _child = expressionTreeNode;
                base.AllLeafsAreAppended = true;
            }
            else
            {
                throw new InvalidOperationException("Unary operation can have only one child node");
            }
        }
    }
}
