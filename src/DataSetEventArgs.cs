/*
 * Carries the details of a data set change between the column, field and view collections: a
 * command name, the affected column, a proposed value as text, and an optional table name,
 * relation and row collection.
 */
using System;

namespace Silverlight
{
   internal class DataSetEventArgs : EventArgs
   {
      #region Internal constructors
      internal DataSetEventArgs() {}

      internal DataSetEventArgs(string proposedValue)
      {
         _proposedValue = proposedValue;
      } 
      #endregion Internal constructors

      #region Public properties
      public DataColumn Column
      {
         get { return _column; }
         set
         {
            // Column cannot be set to null, though it stays null if it is never assigned.
            if (value == null)
               throw new ArgumentNullException("value");
            _column = value;
         }
      }

      public string Command { get; set; }

      public string DataTableName { get; set; }

      public string ProposedValue
      {
         get { return _proposedValue; }
         set { _proposedValue = value; }
      }

      public DataRelation Relation { get; set; }
      
      public DataRowCollection DataRowCollection { get; set; }
      #endregion Public properties

      #region Private fields
      private DataColumn _column;

      private string _proposedValue;
      #endregion Private fields
   }
}
