/*
 * Wraps one DataRow as a bindable object. Typed accessors read and write the row's values, its
 * error state and the schema settings of its table's columns, each by column name. The constructor
 * subscribes to the row's PropertyChanged, and each change the row reports is raised again through
 * this object's own PropertyChanged, so bindings on the wrapper follow the row. SetDeleted deletes
 * the row and raises RemoveFromCollection when the row's state is Added afterwards.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Silverlight
{
   public class BindableObject : INotifyPropertyChanged
   {
      #region Private fields
      private DataRow _dataRow;
      #endregion Private fields

      #region Internal events
      internal event EventHandler<EventArgs> DeleteFromCollection;

      /// <summary>
      /// Occurs when the value of a bindable property has changed.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Occurs when DataRow state is DataRowState.Added and then the user is trying to delete the DataRow.
      /// </summary>
      internal event EventHandler<EventArgs> RemoveFromCollection;
      #endregion Internal events

      #region Public constructor
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="dataRow">DataRow</param>
      /// <exception cref="System.ArgumentNullException">dataRow is a null reference.</exception>
      public BindableObject( DataRow dataRow )
      {
         if( dataRow == null ) throw new ArgumentNullException( "dataRow" );
         _dataRow = dataRow;
         // The subscription is made once per wrapper and is never removed in this class, so the
         // row keeps a reference to this wrapper for as long as the row lives.
         _dataRow.PropertyChanged += new PropertyChangedEventHandler( DataRow_PropertyChanged );
      }
      #endregion Public constructor

      #region Public methods
      public string GetDataColumnCaption( string columnName )
      {
         return _dataRow.Table.Columns[columnName].Caption;
      }

      public DataGridTextColumn GetDataGridTextColumn( string columnName )
      {
         return _dataRow.Table.Columns[columnName].DataGridTextColumn;
      }

      internal bool GetSelected()
      {
         return _dataRow.Selected;
      }

      protected string GetError( string columnName )
      {
         return _dataRow.ItemArray[columnName].FieldError;
      }
      
      protected bool GetHasError( string columnName )
      {
         return _dataRow.ItemArray[columnName].HasError;
      }

      protected bool GetHasNoErrors( string columnName )
      {
         return _dataRow.HasNoErrors;
      }

      protected string GetDataSourceNullValue( string columnName )
      {
         return _dataRow.Table.Columns[columnName].NullValue;
      }

      protected bool GetRequired( string columnName )
      {
         // True when the column's schema has no minOccurs attribute, or has one other than "0",
         // because AllowDBNull reads only minOccurs == "0" as nullable.
         return !_dataRow.Table.Columns[columnName].AllowDBNull;
      }

      public string GetValue( string columnName )
      {
         return _dataRow[columnName];
      }

      /// <summary>
      /// Raises the PropertyChanged event.
      /// </summary>
      /// <param name="e">A PropertyChangedEventArgs that contains the event data.</param>
      private void OnPropertyChanged( object sender, PropertyChangedEventArgs e )
      {
         if (PropertyChanged != null)
            PropertyChanged(sender, e);
      }

      public void RejectChanges()
      {
         _dataRow.RejectChanges();
      }

      /// <summary>
      /// Delete runs before the state check, so the check sees the state the row has after
      /// deletion. Only a row still reporting Added raises RemoveFromCollection, with this wrapper
      /// as the sender.
      /// </summary>
      public void SetDeleted()
      {
         _dataRow.Delete();
         if (_dataRow.State == DataRowState.Added)
         {
            if (RemoveFromCollection != null)
               RemoveFromCollection(this, new EventArgs());
         }
      }

      public void SetModified()
      {
         _dataRow.SetModified();
      }

      protected void SetDataSourceNullValue( string columnName, string value )
      {
         _dataRow.Table.Columns[columnName].NullValue = value;
      }

      public void SetSelected( bool selected )
      {
         _dataRow.Selected = selected;
      }

      public void SetValue( string columnName, string value )
      {
         _dataRow[columnName] = value;
      }
      #endregion Public methods

      #region Private methods
      /// <summary>
      /// The row's sender is passed on unchanged, so handlers see the DataRow, not this wrapper, as
      /// the sender.
      /// </summary>
      private void DataRow_PropertyChanged( object sender, PropertyChangedEventArgs e )
      {
         OnPropertyChanged( sender, e );
      }
      #endregion Private methods
   }
}
