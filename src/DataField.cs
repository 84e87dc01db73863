using System;
using System.ComponentModel;
using System.Globalization;

namespace Silverlight
{
    /// <summary>
    /// The value of one column in one row, as text in its original, current and proposed versions,
    /// with its edit state and its error. The text is kept culture-invariant, as the XML carries
    /// it.
    /// </summary>
    public class DataField : INotifyPropertyChanged
    {
        private DataColumn _column;
        private string _currentValue;
        private string _fieldError;
        private bool _inEditMode;
        private string _originalValue;
        private string _proposedValue;
        private DataFieldState _state;
        private Type _type;
        private bool _useCurrentCulture;

        public event PropertyChangedEventHandler PropertyChanged;
        internal event EventHandler<DataSetEventArgs> FieldValueChanging;

        /// <summary>
        /// The field holds on to the column itself, not to its position, so it keeps answering for
        /// that column after another column is removed from the table.
        /// </summary>
        internal DataField(int index, DataRow dataRow)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            _column = dataRow.Table.Columns[index];
            _type = _column.DataType;
            _state = DataFieldState.Unchanged;
            _useCurrentCulture = true;
            _fieldError = GetError();
        }

        public string ColumnName
        {
            get
            {
                return _column.ColumnName;
            }
        }

        public string CurrentValue
        {
            get
            {
                return _currentValue;
            }
        }

        /// <summary>
        /// Null while the value is valid.
        /// </summary>
        public string FieldError
        {
            get
            {
                return _fieldError;
            }
        }

        public bool HasError
        {
            get
            {
                return _fieldError != null;
            }
        }

        internal bool InEditMode
        {
            get
            {
                return _inEditMode;
            }
        }

        public string OriginalValue
        {
            get
            {
                return _originalValue;
            }
        }

        public string ProposedValue
        {
            get
            {
                return _proposedValue;
            }
        }

        /// <summary>
        /// The value as kept, with no culture applied: the proposed one while in edit.
        /// </summary>
        private string StoredValue
        {
            get
            {
                return _inEditMode ? _proposedValue : _currentValue;
            }
        }

        /// <summary>
        /// The short name of the field's type, e.g. "Int32"; Sorter compares by it.
        /// </summary>
        internal string TypeName
        {
            get
            {
                return _type.Name;
            }
        }

        /// <summary>
        /// While on, Value reads and writes numbers and dates in the current culture; while off,
        /// text passes as it is, as the XML needs it.
        /// </summary>
        internal bool UseCurrentCulture
        {
            get
            {
                return _useCurrentCulture;
            }

            set
            {
                _useCurrentCulture = value;
            }
        }

        /// <summary>
        /// Setting the value tells the row first, so that it can start its edit, then keeps the
        /// text as the proposed value until the edit ends.
        /// </summary>
        public string Value
        {
            get
            {
                return _useCurrentCulture ? ChangeCulture(StoredValue, false) : StoredValue;
            }

            set
            {
                if (FieldValueChanging != null)
                {
                    FieldValueChanging(this, new DataSetEventArgs(value));
                }

                _proposedValue = _useCurrentCulture ? ChangeCulture(value, true) : value;
                _inEditMode = true;
                _state = DataFieldState.Modified;
                RecalculateErrors();
                OnPropertyChanged(ColumnName);
            }
        }

        /// <summary>
        /// Ends the edit and makes the current value the original one.
        /// </summary>
        internal void AcceptChanges()
        {
            EndEdit();
            _originalValue = _currentValue;
            _state = DataFieldState.Unchanged;
        }

        internal void CancelEdit()
        {
            if (_inEditMode)
            {
                Restore(_currentValue);
            }
        }

        /// <summary>
        /// Called before the column's type changes, with the new type's full name.
        /// </summary>
        internal void ChangeType(string typeFullName)
        {
            _type = Type.GetType(typeFullName);
            RecalculateErrors();
        }

        /// <summary>
        /// Numbers and dates are read in one culture and written in the other; dates go to the
        /// invariant side in the XML form. Text that does not parse, and every other type, passes
        /// as it is.
        /// </summary>
        private string ChangeCulture(string value, bool toInvariant)
        {
            // The type codes from SByte to DateTime are the numbers followed by DateTime.
            TypeCode typeCode = Type.GetTypeCode(_type);
            if (string.IsNullOrEmpty(value) || typeCode < TypeCode.SByte || typeCode > TypeCode.DateTime)
            {
                return value;
            }

            CultureInfo from = toInvariant ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
            CultureInfo to = toInvariant ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
            object parsedValue;
            try
            {
                parsedValue = Convert.ChangeType(value, _type, from);
            }
            catch (FormatException)
            {
                return value;
            }
            catch (OverflowException)
            {
                return value;
            }

            if (toInvariant && typeCode == TypeCode.DateTime)
            {
                return ((DateTime)parsedValue).ToString("yyyy-MM-ddTHH:mm:ss", to);
            }

            return ((IFormattable)parsedValue).ToString(null, to);
        }

        /// <summary>
        /// Values, edit state, state and error go to the field of another row; the target keeps
        /// its own column.
        /// </summary>
        internal void Copy(DataField target)
        {
            target._originalValue = _originalValue;
            target._currentValue = _currentValue;
            target._proposedValue = _proposedValue;
            target._inEditMode = _inEditMode;
            target._state = _state;
            target._fieldError = _fieldError;
        }

        /// <summary>
        /// The proposed value becomes the current one. It stays readable as the proposed value, as
        /// a detached row reads its values through that version.
        /// </summary>
        internal void EndEdit()
        {
            if (_inEditMode)
            {
                _currentValue = _proposedValue;
                _inEditMode = false;
            }
        }

        /// <summary>
        /// An empty value, or one equal to the column's NullValue, is an error only where the
        /// column disallows null; any other value is an error when it does not parse as the
        /// field's type. Null means no error.
        /// </summary>
        private string GetError()
        {
            string value = StoredValue;
            if (string.IsNullOrEmpty(value) || value == _column.NullValue)
            {
                return _column.AllowDBNull ? null : "Value cannot be null inside required \"" + ColumnName + "\" field";
            }

            try
            {
                if (_type == typeof(byte[]))
                {
                    Convert.FromBase64String(value);
                }
                else
                {
                    Convert.ChangeType(value, _type, CultureInfo.InvariantCulture);
                }

                return null;
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }

            return "Value \"" + value + "\" is not a valid " + _type.Name + " in \"" + ColumnName + "\" field";
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Names that contain "HasError" are the ones the row and the collections pass on.
        /// </summary>
        internal void RecalculateErrors()
        {
            string fieldError = GetError();

            if (fieldError != _fieldError)
            {
                _fieldError = fieldError;
                OnPropertyChanged(ColumnName + "HasError");
                OnPropertyChanged(ColumnName + "Error");
            }
        }

        internal void RejectChanges()
        {
            Restore(_originalValue);
            _state = DataFieldState.Unchanged;
        }

        /// <summary>
        /// Drops the edit and sets the current value; listeners hear of it when the value changes.
        /// </summary>
        private void Restore(string currentValue)
        {
            string oldValue = StoredValue;
            _currentValue = currentValue;
            _proposedValue = null;
            _inEditMode = false;
            RecalculateErrors();

            if (oldValue != StoredValue)
            {
                OnPropertyChanged(ColumnName);
            }
        }
    }
}
