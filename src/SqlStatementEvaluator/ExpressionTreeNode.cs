/*
 * Base node of the expression tree. Append and ProcessStringPart do nothing and Evaluate reports
 * true unless a subclass overrides them. AllLeafsAreAppended holds a flag that the tree-building
 * code sets once a node's operands are complete.
 */
namespace Silverlight.SqlStatementEvaluator
{
   internal class ExpressionTreeNode
   {
      #region Public properties
      public virtual bool AllLeafsAreAppended
      {
         get { return (_allLeafsAreAppended); }
         set {_allLeafsAreAppended = value;}
      }
      #endregion Public properties

      #region Public methods
      public virtual void Append(ExpressionTreeNode expressionTreeNode)
      {
      }
      
      public virtual bool Evaluate(DataRow dataRow)
      {
         return (true);
      }
      #endregion Public methods

      #region Private fields
      private bool _allLeafsAreAppended;
      #endregion Private fields

      #region Public methods
      public virtual void ProcessStringPart(StringPart stringPart)
      {
      }
      #endregion Public methods
   }
}
