/*
 * Holds rows either for a table or as a list of selected rows; the constructor flag tells the two
 * apart. Add checks required columns, hooks the row's delete, select and property events, and
 * stores the row; Remove and Clear unhook those handlers first. A deleted row removes itself
 * through its event. A selection change updates a lazily created selected-rows list and raises
 * AnotherRowWasSelected. Only error-related property changes are passed on.
 */
namespace Silverlight
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    
    public class DataRowCollection : Collection<DataRow>
    {
        private EventHandler<DataSetEventArgs> _anotherRowWasSelected;
        private bool _ownerIsDataTable;

        private PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// Created on the first selection event and null until then.
        /// </summary>
        private DataRowCollection _selectedRows;
        internal DataRowCollection(bool ownerIsDataTable)
        {
            this._ownerIsDataTable = ownerIsDataTable;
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

        internal DataRowCollection SelectedRows
        {
            get
            {
                return this._selectedRows;
            }
        }

        public DataRow Add(DataRow dataRow)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            // Column i is matched to ItemArray[i], so a row holding null in a column that does not
            // allow DBNull is refused before any state or event change.
            for (int i = 0; i < dataRow.Table.Columns.Count; i++)
            {
                if (!dataRow.Table.Columns[i].AllowDBNull && dataRow.ItemArray[i].Value == null)
                {
                    throw new InvalidOperationException("Value cannot be null inside required \"" + dataRow.Table.Columns[i].ColumnName + "\" field");
                }
            }

            // Only a table-owned collection gives the row its position, e.g. 0 for the first row,
            // commits pending edits and marks the row Added/Current; the selected-rows list leaves
            // the row's index and state alone.
            if (this._ownerIsDataTable)
            {
                dataRow.Index = this.Count;
                dataRow.EndEdit();
                dataRow.State = DataRowState.Added;
                dataRow.RowVersion = DataRowVersion.Current;
            }

            // These handlers let the collection react to the row; PrepareForRemoving detaches the
            // same three.
            dataRow.PropertyChanged += this.DataRow_PropertyChanged;
            dataRow.RowDeleted += this.DataRow_RowDeleted;
            dataRow.RowSelected += new EventHandler<EventArgs>(this.DataRow_RowSelected);
            base.Add(dataRow);
            // A row that already has errors is announced to listeners right away, as if its
            // HasErrors had just changed.
            if (dataRow.HasErrors)
            {
                this.DataRow_PropertyChanged(dataRow, new PropertyChangedEventArgs("HasErrors"));
            }

            return dataRow;
        }

        /// <summary>
        /// Hides the base method, so only calls typed as DataRowCollection unhook rows before the
        /// list is emptied.
        /// </summary>
        public new void Clear()
        {
            for (int i = 0; i < this.Count; i++)
            {
                DataRow dataRow = this[i];
                this.PrepareForRemoving(dataRow);
            }

            base.Clear();
        }

        private void PrepareForRemoving(DataRow dataRow)
        {
            dataRow.RowDeleted -= this.DataRow_RowDeleted;
            dataRow.RowSelected -= this.DataRow_RowSelected;
            dataRow.PropertyChanged -= this.DataRow_PropertyChanged;
        }

        /// <summary>
        /// Unhooking first means a removed row no longer drives this collection; removing a handler
        /// that was never attached, or a row not in the list, does nothing.
        /// </summary>
        public new void Remove(DataRow dataRow)
        {
            this.PrepareForRemoving(dataRow);
            base.Remove(dataRow);
        }

        private void DataRow_RowDeleted(object sender, EventArgs e)
        {
            this.Remove((DataRow)sender);
        }

        private void DataRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this._propertyChanged != null)
            {
                // Only names containing "HasError", such as "HasErrors", are forwarded, with this
                // collection as sender.
                if (e.PropertyName.Contains("HasError"))
                {
                    this._propertyChanged(this, e);
                }
            }
        }

        /// <summary>
        /// Adds the row to the selected list when its Selected flag is set and removes it
        /// otherwise. The event fires only while at least one row stays selected, so deselecting
        /// the last row raises nothing. The sender is the selected list, and the table name comes
        /// from its first row.
        /// </summary>
        private void DataRow_RowSelected(object sender, EventArgs e)
        {
            if (this._selectedRows == null)
            {
                this._selectedRows = new DataRowCollection(false);
            }

            DataRow dataRow = (DataRow)sender;
            if (dataRow.Selected)
            {
                this._selectedRows.Add(dataRow);
            }
            else
            {
                this._selectedRows.Remove(dataRow);
            }

            if (this._selectedRows.Count > 0)
            {
                if (this._anotherRowWasSelected != null)
                {
                    DataSetEventArgs dataSetEventArgs = new DataSetEventArgs();
                    dataSetEventArgs.DataTableName = this._selectedRows[0].Table.TableName;
                    this._anotherRowWasSelected(this._selectedRows, dataSetEventArgs);
                }
            }
        }
    }
}
