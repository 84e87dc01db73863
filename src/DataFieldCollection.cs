/*
 * Holds a row's DataFields, found by column name regardless of letter case, and relays their
 * events. Add subscribes the collection to each field's PropertyChanged and FieldValueChanging,
 * and the collection raises both again through its own internal events, with the field as the
 * sender. Removing a field by name first detaches those handlers and then drops the field.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Silverlight
{
   public class DataFieldCollection : Collection<DataField>
   {
      #region Internal constructor
      /// <summary>
      /// Constructor
      /// </summary>
      internal DataFieldCollection()
      {
      }
      #endregion Internal constructor

      #region Public indexer
      /// <summary>
      /// Gets the DataField with the specified name within the DataFieldCollection.
      /// </summary>
      /// <param name="name">The name of the DataField to find.</param>
      /// <returns>The DataField with the specified name within the collection.</returns>
      /// <exception cref="System.ArgumentNullException">name is a null reference.</exception>
      public DataField this[string name]
      {
         get
         {
            if( string.IsNullOrEmpty( name ) ) throw new ArgumentNullException( "name" );
            // Names are compared in invariant upper case, so "price" finds a field named "Price".
            // If two names differ only in case, the first match wins; null comes back when none
            // matches.
            string nameInUpperCase = name.ToUpper( System.Globalization.CultureInfo.InvariantCulture );
            foreach( DataField dataField in this )
            {
               if( dataField.ColumnName.ToUpper( System.Globalization.CultureInfo.InvariantCulture ).Equals( nameInUpperCase ) )
                  return dataField;
            }
            return null;
         }
      }
      #endregion Public indexer

      #region Internal methods
      /// <summary>
      /// Nothing checks for duplicates, so adding the same field twice subscribes its handlers
      /// twice and each of its events is relayed twice.
      /// </summary>
      internal DataField Add( DataField dataField ) 
      {
         if( dataField == null ) throw new ArgumentNullException("dataField");
         dataField.PropertyChanged += new PropertyChangedEventHandler( DataField_PropertyChanged );
         dataField.FieldValueChanging += new EventHandler<DataSetEventArgs>( DataField_FieldValueChanging );
         base.Add( dataField );
         return dataField;
      }

      internal void Clear()
      {
      }
      #endregion Internal methods

      #region Private methods
      private void PrepareForRemoving( DataField dataField )
      {
         // A new delegate for the same method and target equals the one added, so -= removes the
         // subscription that Add made.
         dataField.PropertyChanged -= new PropertyChangedEventHandler( DataField_PropertyChanged );
         dataField.FieldValueChanging -= new EventHandler<DataSetEventArgs>(DataField_FieldValueChanging);
      }

      private void Remove( DataField dataField )
      {
      }

      internal void Remove( string fieldName )
      {
         // If no field matches, this yields null, and unsubscribing from it in PrepareForRemoving
         // throws a NullReferenceException.
         DataField dataField = this[fieldName];
         PrepareForRemoving( dataField );
         base.Remove( dataField );
      }
            
      private void DataField_FieldValueChanging( object sender, DataSetEventArgs e )
      {
         if( FieldValueChanging != null )
            FieldValueChanging( sender, e );
      }

      private void DataField_PropertyChanged( object sender, PropertyChangedEventArgs e )
      {
         if( PropertyChanged != null )
            PropertyChanged( sender, e );
      }

      internal event EventHandler<DataSetEventArgs> FieldValueChanging;

      internal event PropertyChangedEventHandler PropertyChanged;
      #endregion Private methods
   }
}
