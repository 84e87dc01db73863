using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Silverlight
{
   /// <summary>
   /// Passes on MasterDataRowCollectionRequest and PropertyChanged from the views it holds.
   /// </summary>
   public class DataViewCollection : Collection<DataView>
   {
      #region Private fields
      private PropertyChangedEventHandler _internalPropertyChanged;
      #endregion Private fields

      #region Internal constructor
      /// <summary>
      /// Constructor
      /// </summary>
      internal DataViewCollection()
      {
      }
      #endregion Internal constructor

      #region Public indexer
      /// <summary>
      /// Gets the DataView with the specified name within the DataViewCollection.
      /// </summary>
      /// <param name="name">The name of the DataView to find.</param>
      /// <returns>The DataView with the specified name within the collection.</returns>
      /// <exception cref="System.ArgumentNullException">name is a null reference.</exception>
      public DataView this[string name]
      {
         get
         {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            // Matching ignores case under the invariant culture; the first match wins and no match
            // gives null.
            string nameInUpperCase = name.ToUpper( System.Globalization.CultureInfo.InvariantCulture );
            foreach (DataView dataView in this)
            {
               if (dataView.ViewName.ToUpper( System.Globalization.CultureInfo.InvariantCulture ).Equals(nameInUpperCase))
                  return dataView;
            }
            return null;
         }
      }
      #endregion Public indexer

      #region Public methods
      /// <summary>
      /// Adds the specified DataView to the DataViewCollection.
      /// </summary>
      /// <param name="dataView">The DataView to add</param>
      /// <returns>The DataView added to the collection.</returns>
      /// <exception cref="System.ArgumentNullException">dataView is a null reference.</exception>
      public DataView Add(DataView dataView)
      {
         if( dataView == null ) throw new ArgumentNullException("dataView");
         if (string.IsNullOrEmpty(dataView.ViewName))
         {
            // Named by position, or by the next number that no view holds.
            int viewNumber = Count + 1;
            while (this["View" + viewNumber] != null) viewNumber++;
            dataView.ViewName = "View" + viewNumber;
         }
         dataView.MasterDataRowCollectionRequest += new EventHandler<DataSetEventArgs>( DataView_MasterDataRowRequest );
         dataView.PropertyChanged += new PropertyChangedEventHandler( DataView_PropertyChanged );
         base.Add( dataView );
         // A view that already has errors is reported at once, after it is in the collection, so
         // listeners need not wait for a later change.
         if (dataView.HasErrors)
            DataView_PropertyChanged(dataView, new PropertyChangedEventArgs("HasErrors"));
         return dataView;
      }

      /// <summary>
      /// Removes a specified DataView object from the DataViewCollection.
      /// </summary>
      /// <param name="dataView">The DataView to remove.</param>
      /// <exception cref="System.ArgumentNullException">dataView is a null reference.</exception>
      public void Remove( DataView dataView )
      {
         if( dataView == null ) throw new ArgumentNullException("dataView");
         // A new delegate for the same method and target still removes the handler, since
         // delegates compare by target and method.
         dataView.MasterDataRowCollectionRequest -= new EventHandler<DataSetEventArgs>(DataView_MasterDataRowRequest);
         dataView.PropertyChanged -= new PropertyChangedEventHandler( DataView_PropertyChanged );
         base.Remove( dataView );
      }

      #endregion Public methods

      #region Private methods
      private void DataView_MasterDataRowRequest( object sender, DataSetEventArgs e )
      {
         // The view stays the sender, so handlers can tell which view made the request.
         if( MasterDataRowCollectionRequest != null )
            MasterDataRowCollectionRequest( sender, e );
      }
      
      private void DataView_PropertyChanged( object sender, PropertyChangedEventArgs e )
      {
         if( _internalPropertyChanged != null )
            _internalPropertyChanged( this, e );
      }

      internal event EventHandler<DataSetEventArgs> MasterDataRowCollectionRequest;

      /// <summary>
      /// Explicit accessors over a private field, so the forwarding method reads the same delegate
      /// the handlers are added to.
      /// </summary>
      internal event PropertyChangedEventHandler PropertyChanged
      {
         add { _internalPropertyChanged += value; }
         remove { _internalPropertyChanged -= value; }
      }
      #endregion Private methods
   }
}
