using System;
using System.Linq;

namespace Silverlight.SqlStatementEvaluator
{
    /// <summary>
    /// Builds the filter tree from nodes appended in text order and evaluates it for one row.
    /// </summary>
    internal class ExpressionTree
    {
        private ExpressionTreeNode _rootNode;

        /// <summary>
        /// The OR that this tree put over its root, as against an OR that came whole from
        /// brackets.
        /// </summary>
        private ExpressionTreeNode _orNode;

        internal ExpressionTreeNode RootNode
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _rootNode;
            }
        }

        internal void Append(ExpressionTreeNode treeNode)
        {
            if (treeNode == null)
            {
                throw new ArgumentNullException("treeNode");
            }
            if (treeNode is LeafNode)
            {
                if (_rootNode == null)
                {
                    _rootNode = treeNode;
                }
                else
                {
                    _rootNode.Append(treeNode);
                }
            }
            else
            {
                if (_rootNode == null)
                {
                    _rootNode = treeNode;
                }
                else
                {
                    // When the root reports all its children present, the new operator becomes
                    // root with the old root as its first child, so each later operator wraps
                    // everything built so far. AND binds tighter than OR, so an AND after this
                    // tree's own OR takes only that OR's right operand.
                    if (_rootNode.AllLeafsAreAppended)
                    {
                        if (treeNode is AndNode && _rootNode == _orNode)
                        {
                            ((BinaryOperationNode)_rootNode).AppendOverRightChild(treeNode);
                            return;
                        }
                        var oldRootNode = _rootNode;
                        _rootNode = treeNode;
                        _rootNode.Append(oldRootNode);
                        _orNode = treeNode as OrNode;
                    }
                    else
                    {
                        _rootNode.Append(treeNode);
                    }
                }
            }
        }

        /// <summary>
        /// Needs at least one appended node; the root is null until then.
        /// </summary>
        internal bool Evaluate(DataRow dataRow)
        {
            return _rootNode.Evaluate(dataRow);
        }
    }
}
