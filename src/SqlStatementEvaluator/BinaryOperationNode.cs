using System;

namespace Silverlight.SqlStatementEvaluator
{
   /// <summary>
   /// Takes two operands through Append, left first, then right.
   /// </summary>
   internal class BinaryOperationNode : ExpressionTreeNode
   {
      #region Public properties
      public override bool AllLeafsAreAppended
      {
	      get { return base.AllLeafsAreAppended;}
      }
      #endregion Public properties

      #region Public properties
      public ExpressionTreeNode LeftChild
      {
         get { return (_leftChild); }
      }
      #endregion Public properties

      #region Public properties
      public ExpressionTreeNode RightChild
      {
         get { return (_rightChild); }
      }
      #endregion Public properties

      #region Public methods
      public override void Append(ExpressionTreeNode expressionTreeNode)
      {
         if (_leftChild == null)
         {
            _leftChild = expressionTreeNode;
            return;
         }

         // A NOT left child still lacking its operand takes the next node, e.g. in "NOT a = 1 AND
         // b = 2".
         if (_leftChild is NotNode)
         {
            if (!_leftChild.AllLeafsAreAppended)
            {
               _leftChild.Append(expressionTreeNode);
               return;
            }
         }

         if (_rightChild == null)
         {
            _rightChild = expressionTreeNode;
            // A NOT right child leaves this node incomplete until the NOT gets its operand.
            if (!(_rightChild is NotNode))
            {
               AllLeafsAreAppended = true;
            }
            return;
         }

         // A NOT or AND right child still lacking its operand takes the next node, e.g. the
         // "c = 3" in "a = 1 OR b = 2 AND c = 3".
         if (_rightChild is NotNode || _rightChild is AndNode)
         {
            if (!_rightChild.AllLeafsAreAppended)
            {
               _rightChild.Append(expressionTreeNode);
               AllLeafsAreAppended = _rightChild.AllLeafsAreAppended;
               return;
            }
         }

         // Reached when both operand slots are already filled.
         throw new InvalidOperationException("Binary operation can have only two child nodes");
      }

      /// <summary>
      /// The given operator takes the right operand as its own left one and stands in its place;
      /// this node is incomplete until that operator is.
      /// </summary>
      public void AppendOverRightChild(ExpressionTreeNode expressionTreeNode)
      {
         expressionTreeNode.Append(_rightChild);
         _rightChild = expressionTreeNode;
         AllLeafsAreAppended = false;
      }
      #endregion Public methods

      #region Private fields
      private ExpressionTreeNode _leftChild;

      private ExpressionTreeNode _rightChild;
      #endregion Private fields
   }
}
