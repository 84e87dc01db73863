/*
 * Represents one record of a DataTable as a set of string-valued DataField objects, one per table
 * column. It tracks a row state (Detached, Added, Modified, Unchanged or Deleted) and a row
 * version, alongside each field's own current, original and proposed values. Field changes reach
 * the row through two collection events. A value change puts an unlocked row into edit mode, moves
 * an Unchanged row to Modified and ends the edit on the field changed before it. An error-related
 * property change rebuilds the row's error list. Callers read and write values by column index or
 * name, as raw strings or through the typed GetValue overloads, and settle edits with
 * AcceptChanges, RejectChanges, EndEdit and CancelEdit.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Xml.Linq;

namespace Silverlight
{
    public class DataRow : INotifyPropertyChanged
    {
        /// <summary>
        /// One field per table column, in column order, so positions match the column indexes used
        /// by the int indexers, Copy and GetXmlData.
        /// </summary>
        private DataFieldCollection _fields;
        private int _index;
        private bool _inEditMode;
        private bool _isChildRow;
        /// <summary>
        /// The field that most recently raised FieldValueChanging; when a different field starts
        /// changing, this one has its edit ended first.
        /// </summary>
        private DataField _lastEditedDataField;
        /// <summary>
        /// While true, field value changes skip error recalculation, edit mode and last-field
        /// tracking.
        /// </summary>
        private bool _locked;
        /// <summary>
        /// Fields whose HasError is true, rebuilt in field order by RecalculateErrors; HasErrors
        /// and HasNoErrors read its count.
        /// </summary>
        private ObservableCollection<DataField> _rowErrors;
        private DataRowState _state;
        private DataRowVersion _rowVersion;
        private bool _selected;
        private DataTable _table;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by Delete for Added rows and by Delete(true), in place of marking the row
        /// Deleted.
        /// </summary>
        internal event EventHandler<EventArgs> RowDeleted;
        /// <summary>
        /// Raised on every assignment to Selected, even when the value does not change.
        /// </summary>
        internal event EventHandler<EventArgs> RowSelected;

        /// <summary>
        /// A new row starts Detached with Proposed as its version; both collection events are wired
        /// here, so every constructor path routes field changes into this row.
        /// </summary>
        private DataRow()
        {
            _state = DataRowState.Detached;
            _rowVersion = DataRowVersion.Proposed;
            _fields = new DataFieldCollection();
            _fields.FieldValueChanging += DataFieldCollection_FieldValueChanging;
            _fields.PropertyChanged += DataFieldCollection_PropertyChanged;
            _rowErrors = new ObservableCollection<DataField>();
        }

        internal DataRow(DataTable table)
            : this()
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            _table = table;

            // AddDataField reads _table, so the table is assigned before this loop builds one
            // field per column.
            for (int i = 0; i < _table.Columns.Count; i++)
            {
                AddDataField(i);
            }
        }

        ~DataRow()
        {
            _fields = null;
            _rowErrors = null;
            _table = null;
        }

        public bool HasChanges
        {
            get
            {
                // Detached and Unchanged rows report no changes.
                if (_state == DataRowState.Added || _state == DataRowState.Deleted || _state == DataRowState.Modified)
                {
                    return true;
                }

                return false;
            }
        }

        public bool HasErrors
        {
            get
            {
                return _rowErrors.Count > 0;
            }
        }

        public bool HasNoErrors
        {
            get
            {
                return _rowErrors.Count == 0;
            }
        }

        internal int Index
        {
            get
            {
                return _index;
            }
            set
            {
                // Negative positions are rejected; zero is allowed.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                _index = value;
            }
        }

        internal bool InEditMode
        {
            get
            {
                return _inEditMode;
            }
        }

        internal bool IsChildRow
        {
            get
            {
                return _isChildRow;
            }

            set
            {
                _isChildRow = value;
            }
        }

        public DataFieldCollection ItemArray
        {
            get
            {
                return _fields;
            }
        }

        internal bool Locked
        {
            get
            {
                return _locked;
            }

            set
            {
                _locked = value;
            }
        }

        public ObservableCollection<DataField> RowErrors
        {
            get
            {
                return _rowErrors;
            }
        }

        internal DataRowState State
        {
            get
            {
                return _state;
            }

            set
            {
                _state = value;
            }
        }

        internal DataRowVersion RowVersion
        {
            get
            {
                return _rowVersion;
            }

            set
            {
                _rowVersion = value;
            }
        }

        internal bool Selected
        {
            get
            {
                return _selected;
            }

            set
            {
                _selected = value;

                if (RowSelected != null)
                {
                    RowSelected(this, new EventArgs());
                }
            }
        }

        internal DataTable Table
        {
            get
            {
                return _table;
            }
        }

        /// <summary>
        /// Concatenates the table name and every column name in field order, so rows of tables with
        /// the same name and the same column order share an id. The hash is made non-negative and
        /// its sign moves into the prefix: a hash of -42 yields "T042", a hash of 42 yields "T142".
        /// </summary>
        internal string TypeId
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(_table.TableName);

                for (int i = 0; i < _fields.Count; i++)
                {
                    sb.Append(_fields[i].ColumnName);
                }

                string rowAsString = sb.ToString();
                int hashCode = rowAsString.GetHashCode();

                if (hashCode < 0)
                {
                    hashCode = -1 * hashCode;

                    return "T0" + hashCode.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    return "T1" + hashCode.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        public string this[int columnIndex]
        {
            get
            {
                return _fields[columnIndex].Value;
            }

            set
            {
                _fields[columnIndex].Value = value;
            }
        }

        public string this[int columnIndex, DataRowVersion version]
        {
            get
            {
                // Default resolves by row state: Added and Modified read Current, Detached reads
                // Proposed, Unchanged reads Original, and Deleted throws. For example, a freshly
                // built Detached row returns its proposed value.
                switch (version)
                {
                    case DataRowVersion.Current:
                        return _fields[columnIndex].CurrentValue;

                    case DataRowVersion.Default:
                        switch (_state)
                        {
                            case DataRowState.Added:
                                return _fields[columnIndex].CurrentValue;

                            case DataRowState.Deleted:
                                throw new InvalidOperationException("Can't get value from deleted row");

                            case DataRowState.Detached:
                                return _fields[columnIndex].ProposedValue;

                            case DataRowState.Modified:
                                return _fields[columnIndex].CurrentValue;

                            case DataRowState.Unchanged:
                                return _fields[columnIndex].OriginalValue;

                            default:
                                throw new InvalidOperationException("Unrecognized row state");
                        }
                        break;

                    case DataRowVersion.Original:
                        return _fields[columnIndex].OriginalValue;

                    case DataRowVersion.Proposed:
                        return _fields[columnIndex].ProposedValue;

                    default:
                        throw new InvalidOperationException("Unrecognized row version");
                }
            }
        }

        public string this[string columnName]
        {
            get
            {
                for (int i = 0; i < _fields.Count; i++)
                {
                    // Matching is case-insensitive through invariant upper-casing and the first
                    // match wins, so "name" finds a column named "Name".
                    if (_fields[i].ColumnName.ToUpper(CultureInfo.InvariantCulture).Equals(columnName.ToUpper(CultureInfo.InvariantCulture)))
                    {
                        return _fields[i].Value;
                    }
                }

                throw new InvalidOperationException("Column doesn't exist");
            }

            set
            {
                // Same case-insensitive lookup as the getter; an unknown name throws rather than
                // adding a field.
                for (int i = 0; i < _fields.Count; i++)
                {
                    if (_fields[i].ColumnName.ToUpper(CultureInfo.InvariantCulture).Equals(columnName.ToUpper(CultureInfo.InvariantCulture)))
                    {
                        _fields[i].Value = value;
                        return;
                    }
                }

                throw new InvalidOperationException("Column doesn't exist");
            }
        }

        public string this[string columnName, DataRowVersion version]
        {
            get
            {
                for (int i = 0; i < _fields.Count; i++)
                {
                    // Unlike the name-only indexer, this match is case-sensitive: "name" does not
                    // find "Name" here, and the lookup throws.
                    if (_fields[i].ColumnName == columnName)
                    {
                        switch (version)
                        {
                            case DataRowVersion.Current:
                                return _fields[i].CurrentValue;

                            case DataRowVersion.Default:
                                // Same Default resolution by row state as the index overload.
                                switch (_state)
                                {
                                    case DataRowState.Added:
                                        return _fields[i].CurrentValue;

                                    case DataRowState.Deleted:
                                        throw new InvalidOperationException("Can't get value from deleted row");

                                    case DataRowState.Detached:
                                        return _fields[i].ProposedValue;

                                    case DataRowState.Modified:
                                        return _fields[i].CurrentValue;

                                    case DataRowState.Unchanged:
                                        return _fields[i].OriginalValue;

                                    default:
                                        throw new InvalidOperationException("Unrecognized row state");
                                }
                                break;

                            case DataRowVersion.Original:
                                return _fields[i].OriginalValue;

                            case DataRowVersion.Proposed:
                                return _fields[i].ProposedValue;

                            default:
                                throw new InvalidOperationException("Unrecognized row version");
                        }
                    }
                }

                throw new InvalidOperationException("Column doesn't exist");
            }
        }

        /// <summary>
        /// Commits the row from any state, Deleted and Detached included, all of which become
        /// Unchanged, then has each field accept its own values.
        /// </summary>
        public void AcceptChanges()
        {
            _state = DataRowState.Unchanged;
            _rowVersion = DataRowVersion.Original;
            _inEditMode = false;

            for (int i = 0; i < _fields.Count; i++)
            {
                _fields[i].AcceptChanges();
            }
        }

        internal DataField AddDataField(int index)
        {
            // The column default is written through Value before the field joins the collection; a
            // null default leaves the field as DataField creates it.
            DataField dataField = new DataField(index, this);

            if (_table.Columns[index].DefaultValue != null)
            {
                dataField.Value = _table.Columns[index].DefaultValue;
            }

            return _fields.Add(dataField);
        }

        public void BeginEdit()
        {
            // Only the first change of an edit session acts: an Unchanged row becomes Modified,
            // while Added, Detached, Deleted and already Modified rows keep their state.
            if (!_inEditMode)
            {
                _inEditMode = true;

                if (_state == DataRowState.Unchanged)
                {
                    SetModified();
                }
            }
        }

        public void CancelEdit()
        {
            // Each field cancels its own edit; the row state is not touched, so a row that
            // BeginEdit moved to Modified stays Modified.
            for (int i = 0; i < _fields.Count; i++)
            {
                _fields[i].CancelEdit();
            }

            _inEditMode = false;
        }

        internal void Copy(DataTable table)
        {
            // Fields are copied by position, so the target table needs at least as many fields as
            // this row.
            DataRow newRow = table.NewRow();

            for (int i = 0; i < _fields.Count; i++)
            {
                _fields[i].Copy(newRow._fields[i]);
            }

            table.Rows.Add(newRow);

            newRow._inEditMode = _inEditMode;
            // The copy points at its own fields: the one at the last edited field's position, and
            // those in error.
            int lastEditedIndex = _fields.IndexOf(_lastEditedDataField);
            newRow._lastEditedDataField = lastEditedIndex < 0 ? null : newRow._fields[lastEditedIndex];
            // Rebuilds the copy's error list from its own fields rather than sharing this row's
            // list.
            newRow.RecalculateErrors();
            // State and version are assigned after Rows.Add, so the copy ends with this row's
            // values whatever adding it set.
            newRow._state = _state;
            newRow._rowVersion = _rowVersion;
        }

        public void Delete()
        {
            // Added rows raise RowDeleted instead of being marked Deleted; every other state,
            // Detached included, becomes Deleted.
            if (_state == DataRowState.Added)
            {
                OnRowDeleted();
            }
            else
            {
                _state = DataRowState.Deleted;
            }
        }

        internal void Delete(bool physicalDeletion)
        {
            // The caller chooses: true raises RowDeleted whatever the state, false marks the row
            // Deleted.
            if (physicalDeletion)
            {
                OnRowDeleted();
            }
            else
            {
                _state = DataRowState.Deleted;
            }
        }

        public void EndEdit()
        {
            // Each field ends its own edit; row state and version are left as they are.
            for (int i = 0; i < _fields.Count; i++)
            {
                _fields[i].EndEdit();
            }

            _inEditMode = false;
        }

        public object GetBindableData(Connector connector)
        {
            return connector.GetBindableData(this, true);
        }

        /// <summary>
        /// Each typed GetValue checks that the name is non-empty and names a table column, then
        /// reads the field through the case-insensitive indexer. A null or empty field yields null,
        /// and text the type's TryParse rejects throws InvalidCastException; for example "" gives
        /// null, while "yes" for a bool throws.
        /// </summary>
        public void GetValue(string columnName, out bool? value)
        {
            if (String.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            DataColumn column = _table.Columns[columnName];

            if (column == null)
            {
                throw new ArgumentOutOfRangeException("columnName");
            }

            if (String.IsNullOrEmpty(this[columnName]))
            {
                value = null;
            }
            else
            {
                bool parsedValue;

                if (!bool.TryParse(this[columnName], out parsedValue))
                {
                    throw new InvalidCastException("value");
                }

                value = parsedValue;
            }
        }

        /// <summary>
        /// Parsing follows the current culture: under a comma-decimal culture "1,5" reads as 1.5,
        /// while under a culture using comma for grouping it reads as 15.
        /// </summary>
        public void GetValue(string columnName, out decimal? value)
        {
            if (String.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            DataColumn column = _table.Columns[columnName];

            if (column == null)
            {
                throw new ArgumentOutOfRangeException("columnName");
            }

            if (String.IsNullOrEmpty(this[columnName]))
            {
                value = null;
            }
            else
            {
                decimal parsedValue;

                if (!decimal.TryParse(this[columnName], out parsedValue))
                {
                    throw new InvalidCastException("value");
                }

                value = parsedValue;
            }
        }

        /// <summary>
        /// Text written by SetValue in its fixed year-month-day form with a T separator parses back
        /// here.
        /// </summary>
        public void GetValue(string columnName, out DateTime? value)
        {
            if (String.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            DataColumn column = _table.Columns[columnName];

            if (column == null)
            {
                throw new ArgumentOutOfRangeException("columnName");
            }

            if (String.IsNullOrEmpty(this[columnName]))
            {
                value = null;
            }
            else
            {
                DateTime parsedValue;

                if (!DateTime.TryParse(this[columnName], out parsedValue))
                {
                    throw new InvalidCastException("value");
                }

                value = parsedValue;
            }
        }

        public void GetValue(string columnName, out double? value)
        {
            if (String.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            DataColumn column = _table.Columns[columnName];

            if (column == null)
            {
                throw new ArgumentOutOfRangeException("columnName");
            }

            if (String.IsNullOrEmpty(this[columnName]))
            {
                value = null;
            }
            else
            {
                double parsedValue;

                if (!double.TryParse(this[columnName], out parsedValue))
                {
                    throw new InvalidCastException("value");
                }

                value = parsedValue;
            }
        }

        /// <summary>
        /// Text such as "12.5", or a whole number beyond the int range, fails TryParse and throws,
        /// while the long overload accepts larger whole numbers.
        /// </summary>
        public void GetValue(string columnName, out int? value)
        {
            if (String.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            DataColumn column = _table.Columns[columnName];

            if (column == null)
            {
                throw new ArgumentOutOfRangeException("columnName");
            }

            if (String.IsNullOrEmpty(this[columnName]))
            {
                value = null;
            }
            else
            {
                int parsedValue;

                if (!int.TryParse(this[columnName], out parsedValue))
                {
                    throw new InvalidCastException("value");
                }

                value = parsedValue;
            }
        }

        public void GetValue(string columnName, out long? value)
        {
            if (String.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            DataColumn column = _table.Columns[columnName];

            if (column == null)
            {
                throw new ArgumentOutOfRangeException("columnName");
            }

            if (String.IsNullOrEmpty(this[columnName]))
            {
                value = null;
            }
            else
            {
                long parsedValue;

                if (!long.TryParse(this[columnName], out parsedValue))
                {
                    throw new InvalidCastException("value");
                }

                value = parsedValue;
            }
        }

        /// <summary>
        /// Returns the raw stored text, null included; only the name and column checks apply.
        /// </summary>
        public void GetValue(string columnName, out string value)
        {
            if (String.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            DataColumn column = _table.Columns[columnName];

            if (column == null)
            {
                throw new ArgumentOutOfRangeException("columnName");
            }

            value = this[columnName];
        }

        internal XElement GetXmlData(bool compressed, int tablePosition)
        {
            // In compressed mode elements are named by position, so table position 3 gives an
            // element named "_3" and column 2 inside it one named "_2"; otherwise the table and
            // column names are the element names.
            XElement result = null;

            if (compressed)
            {
                result = new XElement("_" + tablePosition.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                result = new XElement(_table.TableName);
            }

            XElement tableColumn = null;

            for (int i = 0; i < _fields.Count; i++)
            {
                // A field whose Value is null produces no element, so an absent element stands for
                // null.
                if (_fields[i].Value != null)
                {
                    if (compressed)
                    {
                        tableColumn = new XElement("_" + i.ToString(CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        tableColumn = new XElement(_fields[i].ColumnName);
                    }

                    // UseCurrentCulture is off only while the value is copied into the element,
                    // then switched on again for every field, skipped ones included.
                    _fields[i].UseCurrentCulture = false;

                    tableColumn.Value = _fields[i].Value;

                    result.Add(tableColumn);
                }

                _fields[i].UseCurrentCulture = true;
            }

            return result;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OnRowDeleted()
        {
            if (RowDeleted != null)
            {
                RowDeleted(this, new EventArgs());
            }
        }

        private void RecalculateErrors()
        {
            // The old count decides whether notices go out: they are raised only when the number
            // of errors changes, so one field taking over another's single error raises neither.
            int oldErrorCount = _rowErrors.Count;
            _rowErrors.Clear();

            for (int i = 0; i < _fields.Count; i++)
            {
                if (_fields[i].HasError)
                {
                    _rowErrors.Add(_fields[i]);
                }
            }

            if (_rowErrors.Count != oldErrorCount)
            {
                OnPropertyChanged("HasErrors");
                OnPropertyChanged("HasNoErrors");
            }
        }

        public void RejectChanges()
        {
            // Only Modified rows return to Unchanged; Added, Deleted and Detached rows keep their
            // state, though their fields still reject changes below.
            if (_state == DataRowState.Modified)
            {
                _state = DataRowState.Unchanged;

                // When a field named "RowState" exists, it is given the new state's name and
                // accepted, so it holds "Unchanged" going into the field loop below.
                DataField rowState = _fields["RowState"];

                if (rowState != null)
                {
                    rowState.Value = _state.ToString();
                    rowState.AcceptChanges();
                }

                _rowVersion = DataRowVersion.Original;
            }

            _inEditMode = false;

            for (int i = 0; i < _fields.Count; i++)
            {
                _fields[i].RejectChanges();
            }
        }

        internal void Remove(string fieldName)
        {
            _fields.Remove(fieldName);
        }

        /// <summary>
        /// Forces Modified and Current from any state, without touching edit mode.
        /// </summary>
        public void SetModified()
        {
            _state = DataRowState.Modified;
            _rowVersion = DataRowVersion.Current;
        }

        /// <summary>
        /// Values whose type name contains "DateTime" are stored in a fixed invariant form with
        /// seconds and no fraction or offset. Anything else uses its own ToString, which for
        /// numbers follows the current culture, so decimal 1.5 becomes "1,5" under a comma-decimal
        /// culture.
        /// </summary>
        internal void SetValue(int columnIndex, object value)
        {
            if (value == null)
            {
                this[columnIndex] = null;
            }
            else
            {
                if (value.GetType().FullName.Contains("DateTime"))
                {
                    this[columnIndex] = String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-ddTHH:mm:ss}", value);
                }
                else
                {
                    this[columnIndex] = value.ToString();
                }
            }
        }

        /// <summary>
        /// Same conversion as the index overload, but the column is found by the case-insensitive
        /// name indexer, which throws for an unknown name.
        /// </summary>
        public void SetValue(string columnName, object value)
        {
            if (value == null)
            {
                this[columnName] = null;
            }
            else
            {
                if (value.GetType().FullName.Contains("DateTime"))
                {
                    this[columnName] = String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-ddTHH:mm:ss}", value);
                }
                else
                {
                    this[columnName] = value.ToString();
                }
            }
        }

        private void DataFieldCollection_FieldValueChanging(object sender, DataSetEventArgs e)
        {
            // A locked row ignores field changes entirely. Otherwise errors are recalculated, the
            // row enters edit mode (an Unchanged row becoming Modified), and a different field
            // starting to change ends the edit on the previous one. The row thus tracks one field
            // in edit at a time.
            if (!_locked)
            {
                RecalculateErrors();

                BeginEdit();

                DataField dataField = (DataField)sender;

                if (_lastEditedDataField == null)
                {
                    _lastEditedDataField = dataField;
                }
                else
                {
                    if (_lastEditedDataField != dataField)
                    {
                        if (_lastEditedDataField.InEditMode)
                        {
                            _lastEditedDataField.EndEdit();
                        }
                        
                        _lastEditedDataField = dataField;
                    }
                }
            }
        }

        private void DataFieldCollection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property name containing "HasError" rebuilds the error list; every field notice,
            // that one included, is then re-raised with this row as sender and the same arguments.
            if (e.PropertyName.Contains("HasError"))
            {
                RecalculateErrors();
            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
    }
}
