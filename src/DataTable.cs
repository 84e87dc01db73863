/*
 * Holds a table of rows and columns whose layout is mirrored in an XML Schema element, and keeps
 * that schema in step as columns are added, retyped or removed. The constructor wires the table to
 * its column and row collections. Column changes arrive through SchemaChanged and are applied both
 * to the schema and to each existing row. Row events update the cached error flag or are passed on
 * to the table's own listeners. Values are read and written by row index and column, and a write
 * can append a row at the end or create a missing column. Clone copies the name and columns, and
 * Copy adds the rows on top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Linq;

namespace Silverlight
{
    /// <summary>
    /// Change tracking and accept/reject are computed from or passed down to the rows; the table
    /// itself keeps only the schema and a cached error flag.
    /// </summary>
    public class DataTable : IDataSource, INotifyPropertyChanged
    {
        private DataColumnCollection _columns;
        /// <summary>
        /// Cached result of the last RecalculateErrors pass, so HasErrors does not scan rows; it
        /// changes only when a row reports an error-related property.
        /// </summary>
        private bool _hasErrors;
        private DataRowCollection _rows;
        /// <summary>
        /// An xs:element whose name attribute is the table name and whose complexType/sequence
        /// child holds one schema element per column.
        /// </summary>
        private XElement _schema;
        /// <summary>
        /// XML Schema namespace shared by all tables, used both to build the skeleton and to find
        /// the sequence element.
        /// </summary>
        private static XNamespace xs = "http://www.w3.org/2001/XMLSchema";

        /// <summary>
        /// Raised after the row collection reports a selection change and every row still being
        /// edited has been ended.
        /// </summary>
        internal event EventHandler<DataSetEventArgs> AnotherRowWasSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public DataTable()
        {
            _columns = new DataColumnCollection();
            // Handlers are attached before any column or row exists, so every later change reaches
            // the schema and the rows, including the columns added by the schema constructor.
            _columns.SchemaChanged += DataColumnCollection_SchemaChanged;
            _rows = new DataRowCollection(true);
            _rows.AnotherRowWasSelected += DataRowCollection_AnotherRowWasSelected;
            _rows.PropertyChanged += DataRowCollection_PropertyChanged;
            // Every constructor runs this first, so the name attribute and the sequence exist
            // before RenameSchema or the column Add handler touches them.
            CreateSchema();
        }

        public DataTable(string tableName)
            : this()
        {
            // A null or empty name is rejected; an unnamed table comes only from the parameterless
            // constructor or from Clone.
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }
            RenameSchema(tableName);
        }

        internal DataTable(XElement schema)
            : this()
        {
            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }
            // Replaces the skeleton with a deep copy made by serializing and reparsing, so later
            // edits to this table's schema leave the caller's element unchanged.
            _schema = XElement.Parse(schema.ToString());
            var columnIndex = 0;
            foreach (var columnSchema in DataSet.GetColumnSchemas(_schema))
            {
                var column = new DataColumn(columnSchema);
                // Columns are numbered in the order their schemas appear; each Add raises
                // SchemaChanged, whose handler appends a column schema only when
                // DataSet.GetColumnSchema finds none by that name in _schema.
                column.Index = columnIndex;
                _columns.Add(column);
                columnIndex++;
            }
        }

        public DataColumnCollection Columns
        {
            [DebuggerStepThrough]
            get
            {
                return _columns;
            }
        }

        public bool HasChanges
        {
            [DebuggerStepThrough]
            get
            {
                // True as soon as any row reports changes; an empty table reports none.
                for (var i = 0; i < _rows.Count; i++)
                {
                    if (_rows[i].HasChanges)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool HasErrors
        {
            [DebuggerStepThrough]
            get
            {
                return _hasErrors;
            }
        }

        public bool HasNoErrors
        {
            [DebuggerStepThrough]
            get
            {
                return !_hasErrors;
            }
        }

        /// <summary>
        /// Reads the same name attribute as TableName, without a setter.
        /// </summary>
        public string Name
        {
            [DebuggerStepThrough]
            get
            {
                return _schema.Attribute("name").Value;
            }
        }

        public DataRowCollection Rows
        {
            [DebuggerStepThrough]
            get
            {
                return _rows;
            }
        }

        /// <summary>
        /// Hands out the live element rather than a copy, so changes made through it affect this
        /// table.
        /// </summary>
        internal XElement Schema
        {
            [DebuggerStepThrough]
            get
            {
                return _schema;
            }
        }

        public string TableName
        {
            [DebuggerStepThrough]
            get
            {
                return _schema.Attribute("name").Value;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value");
                }
                RenameSchema(value);
            }
        }

        /// <summary>
        /// Each row settles its own changes; the table keeps no change state of its own.
        /// </summary>
        public void AcceptChanges()
        {
            for (var rowIndex = 0; rowIndex < _rows.Count; ++rowIndex)
            {
                _rows[rowIndex].AcceptChanges();
            }
        }

        /// <summary>
        /// Marks this table's rows as child rows of a relation. A row is marked when, for at least
        /// one master row, every primary-key column equals the foreign-key column at the same
        /// position in this row. Marks are only ever set here, so earlier marks remain;
        /// SetChildRows resets them.
        /// </summary>
        internal void ApplyDatarelationToDataTable(DataRowCollection masterDataRows, DataRelation dataRelation)
        {
            if (masterDataRows == null)
            {
                // With no master rows nothing is marked.
                return;
            }
            foreach (var childDataRow in _rows)
            {
                foreach (var masterDataRow in masterDataRows)
                {
                    // Counts matching key pairs. With two key columns, a master row that matches
                    // on only one leaves counter at 1 and the child unmarked. With an empty
                    // PrimaryKey the counter equals the count of zero, so every child row is
                    // marked.
                    var counter = 0;
                    for (var columnNumber = 0; columnNumber < dataRelation.PrimaryKey.Count; ++columnNumber)
                    {
                        if (masterDataRow.ItemArray[dataRelation.PrimaryKey[columnNumber].ColumnName].Value == childDataRow.ItemArray[dataRelation.ForeignKey[columnNumber].ColumnName].Value)
                        {
                            counter++;
                        }
                    }
                    if (counter == dataRelation.PrimaryKey.Count)
                    {
                        childDataRow.IsChildRow = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new table with the same name, or with the CopyOf prefix (Orders becomes
        /// CopyOfOrders), the same error flag and cloned columns, but no rows.
        /// </summary>
        public DataTable Clone(bool addPrefix)
        {
            var newDataTable = new DataTable();
            newDataTable._hasErrors = _hasErrors;
            if (addPrefix)
            {
                newDataTable.TableName = "CopyOf" + TableName;
            }
            else
            {
                // Set past the TableName check, so an unnamed table clones unnamed.
                newDataTable.RenameSchema(TableName);
            }
            for (var i = 0; i < _columns.Count; i++)
            {
                // Adding each cloned column raises SchemaChanged on the new table, which builds
                // that table's schema sequence.
                newDataTable._columns.Add(_columns[i].Clone());
            }
            return newDataTable;
        }

        /// <summary>
        /// Returns a Clone with every row copied in; the source rows stay in this table.
        /// </summary>
        public IDataSource Copy(bool addPrefix)
        {
            var newDataTable = Clone(addPrefix);
            for (var i = 0; i < _rows.Count; i++)
            {
                // Each source row writes itself into the new table, whose columns already match.
                _rows[i].Copy(newDataTable);
            }
            return newDataTable;
        }

        private void CreateSchema()
        {
            // Columns later append their own elements inside the sequence; the name starts empty
            // until RenameSchema sets it.
            _schema = new XElement(xs + "element");
            _schema.Add(new XAttribute("name", string.Empty));
            var xComplexType = new XElement(xs + "complexType");
            _schema.Add(xComplexType);
            var xSequence = new XElement(xs + "sequence");
            xComplexType.Add(xSequence);
        }

        /// <summary>
        /// Produces one bindable object per row, in row order, each made by the connector; an empty
        /// table gives an empty collection.
        /// </summary>
        public IList GetBindableData(Connector connector)
        {
            var bindableObjectCollection = new BindableObjectCollection();
            for (var i = 0; i < _rows.Count; i++)
            {
                bindableObjectCollection.Add(connector.GetBindableData(_rows[i], false));
            }
            return bindableObjectCollection;
        }

        /// <summary>
        /// All GetValue overloads accept only indexes from 0 to Rows.Count - 1 and then let the row
        /// convert the named column into the requested type; on an empty table every index throws.
        /// </summary>
        public void GetValue(int rowIndex, string columnName, out bool? value)
        {
            if (rowIndex < 0)
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            if (!(rowIndex < _rows.Count))
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            var dataRow = _rows[rowIndex];
            dataRow.GetValue(columnName, out value);
        }

        public void GetValue(int rowIndex, string columnName, out DateTime? value)
        {
            if (rowIndex < 0)
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            if (!(rowIndex < _rows.Count))
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            var dataRow = _rows[rowIndex];
            dataRow.GetValue(columnName, out value);
        }

        public void GetValue(int rowIndex, string columnName, out decimal? value)
        {
            if (rowIndex < 0)
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            if (!(rowIndex < _rows.Count))
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            var dataRow = _rows[rowIndex];
            dataRow.GetValue(columnName, out value);
        }

        public void GetValue(int rowIndex, string columnName, out double? value)
        {
            if (rowIndex < 0)
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            if (!(rowIndex < _rows.Count))
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            var dataRow = _rows[rowIndex];
            dataRow.GetValue(columnName, out value);
        }

        public void GetValue(int rowIndex, string columnName, out int? value)
        {
            if (rowIndex < 0)
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            if (!(rowIndex < _rows.Count))
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            var dataRow = _rows[rowIndex];
            dataRow.GetValue(columnName, out value);
        }

        public void GetValue(int rowIndex, string columnName, out long? value)
        {
            if (rowIndex < 0)
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            if (!(rowIndex < _rows.Count))
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            var dataRow = _rows[rowIndex];
            dataRow.GetValue(columnName, out value);
        }

        public void GetValue(int rowIndex, string columnName, out string value)
        {
            if (rowIndex < 0)
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            if (!(rowIndex < _rows.Count))
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            var dataRow = _rows[rowIndex];
            dataRow.GetValue(columnName, out value);
        }

        /// <summary>
        /// The row is tied to this table but not placed in Rows; SetValue adds such a row only
        /// after its value has been written.
        /// </summary>
        public DataRow NewRow()
        {
            return new DataRow(this);
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Scans the rows until the first one with errors, so an empty table has none.
        /// </summary>
        private void RecalculateErrors()
        {
            var hasErrors = false;
            for (var i = 0; i < _rows.Count; i++)
            {
                if (_rows[i].HasErrors)
                {
                    hasErrors = true;
                    break;
                }
            }
            // Notifications go out only when the flag flips, and both properties are raised
            // because HasNoErrors is derived from the same field.
            if (_hasErrors != hasErrors)
            {
                _hasErrors = hasErrors;
                OnPropertyChanged("HasErrors");
                OnPropertyChanged("HasNoErrors");
            }
        }

        /// <summary>
        /// Rolls back each row in turn.
        /// </summary>
        public void RejectChanges()
        {
            for (var rowIndex = 0; rowIndex < _rows.Count; ++rowIndex)
            {
                _rows[rowIndex].RejectChanges();
            }
        }

        /// <summary>
        /// Writes the name attribute without validation; the public paths check for null or empty
        /// before calling.
        /// </summary>
        private void RenameSchema(string tableName)
        {
            _schema.Attribute("name").Value = tableName;
        }

        /// <summary>
        /// Sets or clears the child-row flag on every row at once.
        /// </summary>
        internal void SetChildRows(bool value)
        {
            for (var rowIndex = 0; rowIndex < _rows.Count; rowIndex++)
            {
                _rows[rowIndex].IsChildRow = value;
            }
        }

        internal void SetValue(int rowIndex, int columnIndex, object value)
        {
            if (rowIndex < 0)
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            var dataColumn = _columns[columnIndex];
            if (dataColumn == null)
            {
                throw new ArgumentOutOfRangeException("columnIndex");
            }
            var addRow = false;
            DataRow dataRow = null;
            // On an empty table any non-negative rowIndex creates the first row, so rowIndex 5
            // with zero rows writes row 0. Otherwise rowIndex equal to Count appends (3 on three
            // rows makes row 3), and anything larger throws.
            if (_rows.Count == 0)
            {
                dataRow = NewRow();
                addRow = true;
            }
            else
            {
                if (rowIndex == _rows.Count)
                {
                    dataRow = NewRow();
                    addRow = true;
                }
                else if (rowIndex > _rows.Count)
                {
                    throw new ArgumentOutOfRangeException("rowIndex");
                }
                else
                {
                    dataRow = _rows[rowIndex];
                }
            }
            // A null value leaves the field untouched, but a new row is still appended.
            if (value != null)
            {
                dataRow.SetValue(columnIndex, value);
            }
            // The row joins the collection only after its value is set.
            if (addRow)
            {
                _rows.Add(dataRow);
            }
        }

        public void SetValue(int rowIndex, string columnName, object value)
        {
            if (rowIndex < 0)
            {
                throw new ArgumentOutOfRangeException("rowIndex");
            }
            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }
            // An unknown name creates the column with the runtime type of value, so 42 gives an
            // Int32 column; adding it extends every existing row through the SchemaChanged
            // handler.
            var dataColumn = _columns[columnName];
            if (dataColumn == null)
            {
                dataColumn = new DataColumn(columnName, value.GetType());
                _columns.Add(dataColumn);
            }
            var addRow = false;
            DataRow dataRow = null;
            if (_rows.Count == 0)
            {
                dataRow = NewRow();
                addRow = true;
            }
            else
            {
                if (rowIndex == _rows.Count)
                {
                    dataRow = NewRow();
                    addRow = true;
                }
                else if (rowIndex > _rows.Count)
                {
                    throw new ArgumentOutOfRangeException("rowIndex");
                }
                else
                {
                    dataRow = Rows[rowIndex];
                }
            }
            // Unlike the column-index overload, a null value here is passed on to the row.
            dataRow.SetValue(columnName, value);
            if (addRow)
            {
                _rows.Add(dataRow);
            }
        }

        /// <summary>
        /// Applies a column change to both the schema and every existing row, chosen by the command
        /// text.
        /// </summary>
        private void DataColumnCollection_SchemaChanged(object sender, DataSetEventArgs e)
        {
            switch (e.Command)
            {
                case "Add":
                    {
                        // The column's schema is appended only when none of that name is already
                        // present, as with columns read by the schema constructor.
                        var columnSchema = DataSet.GetColumnSchema(_schema, e.Column.ColumnName);
                        if (columnSchema == null)
                        {
                            _schema.Element(xs + "complexType").Element(xs + "sequence").Add(e.Column.Schema);
                        }
                        for (var rowIndex = 0; rowIndex < _rows.Count; rowIndex++)
                        {
                            // Every existing row gets a field at the column's index, so rows stay
                            // as wide as Columns.
                            _rows[rowIndex].AddDataField(e.Column.Index);
                        }
                    }
                    break;
                case "ChangeType":
                    {
                        for (var rowIndex = 0; rowIndex < _rows.Count; rowIndex++)
                        {
                            // Each row converts its existing value in that column using
                            // e.ProposedValue.
                            _rows[rowIndex].ItemArray[e.Column.ColumnName].ChangeType(e.ProposedValue);
                        }
                    }
                    break;
                case "NullValue":
                    {
                        for (var rowIndex = 0; rowIndex < _rows.Count; rowIndex++)
                        {
                            // The null-value setting changed, so each row's field in that column
                            // rechecks its errors.
                            _rows[rowIndex].ItemArray[e.Column.ColumnName].RecalculateErrors();
                        }
                    }
                    break;
                case "Remove":
                    {
                        // Detaches the column's element from the schema before the rows drop their
                        // field.
                        e.Column.Schema.Remove();
                        for (var rowIndex = 0; rowIndex < _rows.Count; rowIndex++)
                        {
                            _rows[rowIndex].Remove(e.Column.ColumnName);
                        }
                    }
                    break;
                // Other commands are ignored.
                default:
                    break;
            }
        }

        private void DataRowCollection_AnotherRowWasSelected(object sender, DataSetEventArgs e)
        {
            var dataRowCollection = (DataRowCollection)sender;
            // Ends editing on every row of the sending collection that is still in edit mode, then
            // forwards the event with the original sender.
            for (var i = 0; i < dataRowCollection.Count; i++)
            {
                if (dataRowCollection[i].InEditMode)
                {
                    dataRowCollection[i].EndEdit();
                }
            }
            if (AnotherRowWasSelected != null)
            {
                AnotherRowWasSelected(sender, e);
            }
        }

        private void DataRowCollection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property whose name contains HasError, such as HasErrors, updates the cached
            // flag instead of being forwarded; every other change is raised again with the table
            // as sender.
            if (e.PropertyName.Contains("HasError"))
            {
                RecalculateErrors();
            }
            else if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
    }
}
