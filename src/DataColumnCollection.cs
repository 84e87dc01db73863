using System;
using System.Collections.ObjectModel;

namespace Silverlight
{
   /// <summary>
   /// Raises SchemaChanged for Add and Remove and passes on the SchemaChanged events raised by each
   /// column it holds.
   /// </summary>
   public class DataColumnCollection : Collection<DataColumn>
   {
      #region Public indexer
      /// <summary>
      /// Gets the DataColumn with the specified name within the DataColumnCollection.
      /// </summary>
      /// <param name="name">The name of the DataColumn to find.</param>
      /// <returns>The DataColumn with the specified name within the collection.</returns>
      /// <exception cref="System.ArgumentNullException">name is a null reference.</exception>
      public DataColumn this[string name]
      {
         get
         {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException( "name" );
            // Matching ignores case under the invariant culture, so "name" finds "NAME"; the first
            // match wins and no match gives null.
            string nameInUpperCase = name.ToUpper( System.Globalization.CultureInfo.InvariantCulture );
            foreach( DataColumn dataColumn in this )
            {
               if( dataColumn.ColumnName.ToUpper( System.Globalization.CultureInfo.InvariantCulture ).Equals( nameInUpperCase ) )
                  return dataColumn;
            }
            return null;
         }
      }
      #endregion Public indexer

      #region Public methods
      /// <summary>
      /// Adds the specified DataColumn to the DataColumnCollection.
      /// </summary>
      /// <param name="dataColumn">The DataColumn to add to the collection.</param>
      /// <returns>The DataColumn added to the collection.</returns>
      /// <exception cref="System.ArgumentNullException">dataColumn is a null reference.</exception>
      /// <remarks>
      ///	<para>If a ColumnName is not provided, either by passing a DataColumn name to the constructor or by setting the ColumnName property, a unique ColumnName is assigned.</para>
      /// </remarks>
      public DataColumn Add( DataColumn dataColumn )
      {
         if( dataColumn == null) throw new ArgumentNullException("dataColumn");
         // An unnamed column is named by its position, e.g. the third column added becomes
         // "Column3", or by the next number that no column holds.
         if (string.IsNullOrEmpty(dataColumn.ColumnName))
         {
            int columnNumber = this.Count + 1;
            while( this["Column" + columnNumber] != null ) columnNumber++;
            dataColumn.ColumnName = "Column" + columnNumber;
         }
         // Index equals Count before the add, so it is the column's position; Remove moves the
         // columns after a removed one up.
         dataColumn.Index = Count;
         // Subscribed before the add event is raised, so later changes on this column are
         // forwarded too.
         dataColumn.SchemaChanged += new EventHandler<DataSetEventArgs>( DataColumn_SchemaChanged );
         base.Add( dataColumn );
         DataSetEventArgs dataSetEventArgs = new DataSetEventArgs();
         dataSetEventArgs.Command = "Add";
         dataSetEventArgs.Column = dataColumn;
         OnSchemaChanged( dataSetEventArgs );
         return dataColumn;
      }

      /// <summary>
      /// Removes a specified DataColumn object from the DataColumnCollection.
      /// </summary>
      /// <param name="dataColumn">The DataColumn to remove.</param>
      public void Remove(DataColumn dataColumn)
      {
         DataSetEventArgs dataSetEventArgs = new DataSetEventArgs();
         dataSetEventArgs.Command = "Remove";
         dataSetEventArgs.Column = dataColumn;
         // The event is raised before the column is removed, so handlers still find it in the
         // collection.
         OnSchemaChanged(dataSetEventArgs);
         dataColumn.SchemaChanged -= new EventHandler<DataSetEventArgs>( DataColumn_SchemaChanged );
         base.Remove(dataColumn);
         for( int i = 0; i < Count; i++ ) this[i].Index = i;
      }
      #endregion Public methods

      #region Private methods
      private void DataColumn_SchemaChanged( object sender, DataSetEventArgs e )
      {
         OnSchemaChanged( e );
      }

      /// <summary>
      /// Occurs when DataColumn schema has changed.
      /// </summary>
      internal event EventHandler<DataSetEventArgs> SchemaChanged;

      private void OnSchemaChanged(DataSetEventArgs dataSetEventArgs)
      {
         if( SchemaChanged != null )
            SchemaChanged( this, dataSetEventArgs );
      }
      #endregion Private methods
   }
}
