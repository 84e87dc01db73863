/*
 * Evaluates a logical AND; the non-short-circuit & evaluates both children for every row, even
 * when the left child is false.
 */
namespace Silverlight.SqlStatementEvaluator
{
   internal class AndNode : BinaryOperationNode
   {
      #region Public methods
      public override bool Evaluate(DataRow dataRow)
      {
         bool leftNode = this.LeftChild.Evaluate( dataRow );
         bool rightNode = this.RightChild.Evaluate( dataRow );
         return ( leftNode  &  rightNode );
      }
      #endregion Public methods
   }
}
