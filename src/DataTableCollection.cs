/*
 * Holds a set of tables, finds them by name ignoring case, and gives unnamed tables a default
 * name. Each added table is hooked so that its row selections and property changes are re-raised
 * by the collection. SchemaChanged reports every add and remove to listeners.
 */
namespace Silverlight
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;

    
    public class DataTableCollection : Collection<DataTable>
    {
        private EventHandler<DataSetEventArgs> _anotherRowWasSelected;
        private EventHandler<DataSetEventArgs> _schemaChanged;

        private PropertyChangedEventHandler _propertyChanged;

        internal DataTableCollection()
        {
        }

        /// <summary>
        /// Both sides are upper-cased with the invariant culture, so "orders" finds "Orders". With
        /// duplicate names the first match wins, and no match returns null.
        /// </summary>
        public DataTable this[string name]
        {
            get
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentNullException("name");
                }

                string tableName = name.ToUpper(CultureInfo.InvariantCulture);
                foreach (DataTable dataTable in this)
                {
                    if (dataTable.TableName.ToUpper(CultureInfo.InvariantCulture).Equals(tableName))
                    {
                        return dataTable;
                    }
                }

                return null;
            }
        }

        internal event EventHandler<DataSetEventArgs> AnotherRowWasSelected
        {
            add
            {
                this._anotherRowWasSelected += value;
            }
            remove
            {
                this._anotherRowWasSelected -= value;
            }
        }

        internal event EventHandler<DataSetEventArgs> SchemaChanged
        {
            add
            {
                this._schemaChanged += value;
            }

            remove
            {
                this._schemaChanged -= value;
            }
        }

        internal event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                this._propertyChanged += value;
            }
            remove
            {
                this._propertyChanged -= value;
            }
        }
        
        public DataTable Add(DataTable dataTable)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException("dataTable");
            }

            // The name counts from one past the current size, e.g. a table added to a collection
            // of two becomes "Table3". It is not checked against names already in use.
            if (string.IsNullOrEmpty(dataTable.TableName))
            {
                dataTable.TableName = "Table" + (this.Count + 1);
            }
            
            dataTable.AnotherRowWasSelected += this.DataTable_AnotherRowWasSelected;
            dataTable.PropertyChanged += this.DataTable_PropertyChanged;
            // SchemaChanged is raised before base.Add, so handlers see the collection without the
            // new table; the table itself is the sender.
            DataSetEventArgs dataSetEventArgs = new DataSetEventArgs();
            dataSetEventArgs.Command = "Add";
            this.OnSchemaChanged(dataTable, dataSetEventArgs);
            base.Add(dataTable);
            if (dataTable.HasErrors)
            {
                this.DataTable_PropertyChanged(dataTable, new PropertyChangedEventArgs("HasErrors"));
            }

            return dataTable;
        }

        public new void Remove(DataTable dataTable)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException("dataTable");
            }

            // Raised before unhooking and removing, so handlers still find the table in the
            // collection. It fires even when the table is not there, since base.Remove then just
            // returns false.
            DataSetEventArgs dataSetEventArgs = new DataSetEventArgs();
            dataSetEventArgs.Command = "Remove";
            this.OnSchemaChanged(dataTable, dataSetEventArgs);
            dataTable.AnotherRowWasSelected -= this.DataTable_AnotherRowWasSelected;
            dataTable.PropertyChanged -= this.DataTable_PropertyChanged;
            base.Remove(dataTable);
        }

        private void OnSchemaChanged(DataTable dataTable, DataSetEventArgs dataSetEventArgs)
        {
            if (this._schemaChanged != null)
            {
                this._schemaChanged(dataTable, dataSetEventArgs);
            }
        }

        /// <summary>
        /// Passes the table's sender and arguments through unchanged.
        /// </summary>
        private void DataTable_AnotherRowWasSelected(object sender, DataSetEventArgs e)
        {
            if (this._anotherRowWasSelected != null)
            {
                this._anotherRowWasSelected(sender, e);
            }
        }
        
        /// <summary>
        /// Unlike the row collection, this handler filters no property names; every change is
        /// re-raised with this collection as sender.
        /// </summary>
        private void DataTable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this._propertyChanged != null)
            {
                this._propertyChanged(this, e);
            }
        }
    }
}
