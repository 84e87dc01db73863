/*
 * Turns a flat list of StringParts into an ExpressionTree by walking the list from a start index
 * and appending one node per part. AND, OR and NOT become operator nodes, and comparisons and LIKE
 * become leaf nodes that read their part. A left bracket starts a nested builder, and its finished
 * tree is appended as one node. The nested builder shares the same list, stops at the matching
 * right bracket and hands its position back through the ref parameter.
 */
using System;
using System.Collections.ObjectModel;

namespace Silverlight.SqlStatementEvaluator
{
   internal class ExpressionTreeBuilder
   {
      #region Private fields
      /// <summary>
      /// True only for a builder started at a left bracket; it decides whether a right bracket ends
      /// the build or is an error.
      /// </summary>
      private bool _expectClosingBracket;

      private ExpressionTree _expressionTree;

      private Collection<StringPart> _stringParts;
      #endregion Private fields

      #region Public constructor
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="stringParts">StringPart collection.</param>
      /// <param name="expectClosingBracket">Indicates whether there is expected to be a closing bracket.</param>
      /// <exception cref="System.ArgumentNullException">stringParts is a null reference.</exception>
      public ExpressionTreeBuilder(Collection<StringPart> stringParts, bool expectClosingBracket)
      {
         if (stringParts == null) throw new ArgumentNullException("stringParts");
         _stringParts = stringParts;
         _expectClosingBracket = expectClosingBracket;
         _expressionTree = new ExpressionTree();
      }
      #endregion Public constructor

      #region Public methods
      /// <summary>
      /// startIndex is the first part to read. It is written back only when a right bracket stops
      /// the loop, and it then holds that bracket's position.
      /// </summary>
      public ExpressionTree BuildExpressionTree( ref int startIndex )
      {
         for (var index = startIndex; index < _stringParts.Count; index++)
         {
            StringPart stringPart = _stringParts[index];
            switch (stringPart.Type)
            {
               case StringPartType.And:
               {
                  // AND, OR and NOT nodes read no text from their part; their operands arrive
                  // through later Append calls on the tree.
                  AndNode andNode = new AndNode();
                  _expressionTree.Append(andNode);
                  break;
               }
               case StringPartType.Equal:
               {
                  EqualNode equalNode = new EqualNode();
                  equalNode.ProcessStringPart(stringPart);
                  _expressionTree.Append(equalNode);
                  break;
               }
               case StringPartType.Grater:
               {
                  ExpressionTreeNode graterNode = new GraterNode();
                  graterNode.ProcessStringPart( stringPart );
                  _expressionTree.Append( graterNode );
                  break;
               }
               case StringPartType.GraterOrEqual:
               {
                  ExpressionTreeNode graterOrEqualNode = new GraterOrEqualNode();
                  graterOrEqualNode.ProcessStringPart( stringPart );
                  _expressionTree.Append( graterOrEqualNode );
                  break;
               }
               case StringPartType.LeftBracket:
               {
                  // Skips the left bracket itself. After the nested call, index points at the
                  // right bracket, and the loop's index++ moves past it. For "a = 1 AND (b = 2 OR
                  // c = 3)", the outer loop resumes after the closing bracket.
                  index++;
                  ExpressionTreeBuilder expressionTreeBuilder = new ExpressionTreeBuilder(_stringParts, true);
                  ExpressionTree expressionTree = expressionTreeBuilder.BuildExpressionTree(ref index);
                  // Only the nested tree's root is appended, so the bracketed group acts as a
                  // single operand of the operator around it.
                  _expressionTree.Append(expressionTree.RootNode);
                  break;
               }
               case StringPartType.Less:
               {
                  ExpressionTreeNode lessNode = new LessNode();
                  lessNode.ProcessStringPart(stringPart);
                  _expressionTree.Append(lessNode);
                  break;
               }
               case StringPartType.LessOrEqual:
               {
                  ExpressionTreeNode lessOrEqualNode = new LessOrEqualNode();
                  lessOrEqualNode.ProcessStringPart(stringPart);
                  _expressionTree.Append(lessOrEqualNode);
                  break;
               }
               case StringPartType.Like:
               {
                  // The position of % picks the node: "%abc%" becomes Contains, "%abc" EndsWith
                  // and "abc%" StartsWith, while a pattern with no leading or trailing % becomes
                  // an Equal node.
                  if (stringPart.Parameter.ToString().StartsWith("%", StringComparison.Ordinal))
                  {
                     if (stringPart.Parameter.ToString().EndsWith("%", StringComparison.Ordinal))
                     {
                        ExpressionTreeNode containsNode = new ContainsNode();
                        containsNode.ProcessStringPart(stringPart);
                        _expressionTree.Append(containsNode);
                     }
                     else
                     {
                        ExpressionTreeNode endsWithNode = new EndsWithNode();
                        endsWithNode.ProcessStringPart(stringPart);
                        _expressionTree.Append(endsWithNode);
                     }
                  }
                  else
                  {
                     if (stringPart.Parameter.ToString().EndsWith("%", StringComparison.Ordinal))
                     {
                        ExpressionTreeNode startsWithNode = new StartsWithNode();
                        startsWithNode.ProcessStringPart(stringPart);
                        _expressionTree.Append(startsWithNode);
                     }
                     else
                     {
                        EqualNode equalNode = new EqualNode();
                        equalNode.ProcessStringPart(stringPart);
                        _expressionTree.Append(equalNode);
                     }
                  }
                  break;
               }
               case StringPartType.Not:
               {
                  ExpressionTreeNode notNode = new NotNode();
                  _expressionTree.Append(notNode);
                  break;
               }
               case StringPartType.Or:
               {
                  ExpressionTreeNode orTreeNode = new OrNode();
                  _expressionTree.Append(orTreeNode);
                  break;
               }
               case StringPartType.RightBracket:
               {
                  // A right bracket at the top level has no matching left bracket, so it is
                  // rejected.
                  if (!_expectClosingBracket)
                     throw new InvalidOperationException("Unexpected right bracket");
                  startIndex = index;
                  return _expressionTree;
               }
               default: throw new InvalidOperationException( "Unrecognized string part type: " + stringPart.Type.ToString() );
            }
         }
         // Running out of parts ends the build without an error, even inside a nested builder
         // whose bracket was never closed; startIndex is then left unchanged.
         return _expressionTree;
      }
      #endregion Public methods
   }
}
