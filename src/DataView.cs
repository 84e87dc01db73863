using System;
using System.Collections;
using System.ComponentModel;
using Silverlight.SqlStatementEvaluator;

namespace Silverlight
{
    /// <summary>
    /// Represent the query to make on DataTable
    /// </summary>
    public class DataView : IDataSource, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by GetBindableData(Connector). GetBindableData() and adding records dereference
        /// it, so that overload must run first.
        /// </summary>
        Connector _connector;
        readonly BindableObjectCollection _bindableObjectCollection;
        /// <summary>
        /// Gets a value indicating whether any rows in the view contain errors. True if any rows contain invalid data; otherwise, false. The default is false.
        /// </summary>
        bool _hasErrors;

        /// <summary>
        /// The order by closure
        /// </summary>
        string _orderByClosure;
        /// <summary>
        /// Kept together with _whereClosure so a later Where() reruns the same filter.
        /// </summary>
        object[] _parameters;
        DataRelationCollection _relations;
        /// <summary>
        /// Gets the DataTable that this DataView object is associated with.
        /// </summary>
        DataTable _table;

        /// <summary>
        /// Subset of _table.Rows holding the same row instances. It is filled by Where() and
        /// reordered by OrderBy().
        /// </summary>
        readonly DataRowCollection _rows;
        /// <summary>
        /// Gets or sets the name of the view which has to be unique in the DataSet Tables
        /// </summary>
        string _viewName;
        /// <summary>
        /// The WHERE closure
        /// </summary>
        string _whereClosure;

        internal event EventHandler<DataSetEventArgs> MasterDataRowCollectionRequest;

        /// <summary>
        /// Sent when the property has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Wiring AddRecord here makes BindableObjectCollection.Add() create a row in _table.
        /// </summary>
        internal DataView()
        {
            _rows = new DataRowCollection(false);
            _bindableObjectCollection = new BindableObjectCollection();
            _bindableObjectCollection.AddRecord += new EventHandler<EventArgs>(BindableObjectCollection_AddRecord);
        }
        internal DataView(DataTable table, DataRelationCollection relations)
            : this()
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }
            if (relations == null)
            {
                throw new ArgumentNullException("relations");
            }
            _table = table;
            _relations = relations;
            // The table's rows keep their handlers; the view's own Rows loses them when Sorter
            // puts rows back.
            _table.Rows.PropertyChanged += DataRowCollection_PropertyChanged;
        }

        /// <summary>
        /// Gets a value indicating whether any rows in the view contain errors. True if any rows contain invalid data; otherwise, false. The default is false.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return _hasErrors;
            }
        }
        /// <summary>
        /// Gets a value indicating whether any rows in the view contain no errors. True if any rows contain no errors; otherwise, false. 
        /// </summary>
        public bool HasNoErrors
        {
            get
            {
                return !_hasErrors;
            }
        }
        /// <summary>
        /// Gets the name of this view.
        /// </summary>
        public string Name
        {
            get
            {
                return _viewName;
            }
        }
        /// <summary>
        /// Gets a row of data from the underlying table
        /// </summary>
        public DataRowCollection Rows
        {
            get
            {
                return _rows;
            }
        }
        /// <summary>
        /// Gets or sets the source DataTable.
        /// </summary>
        public DataTable Table
        {
            get
            {
                return _table;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _table = value;
            }
        }
        /// <summary>
        /// Gets or sets the name of the view which has to be unique in the DataSet Tables
        /// </summary>
        public string ViewName
        {
            get
            {
                return _viewName;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value");
                }
                _viewName = value;
            }
        }
        /// <summary>
        /// Clones the DataView
        /// </summary>
        /// <param name="addPrefix">if true the Tables name is preceeded by "CopyOf"</param>
        /// <returns>The cloned DataView</returns>
        public DataView Clone(bool addPrefix)
        {
            // Only the error flag and name are copied. Table, relations, rows and clauses stay
            // unset. Without the prefix, the ViewName setter throws when this view has no name.
            DataView dataView = new DataView();
            dataView._hasErrors = this._hasErrors;
            if (addPrefix)
            {
                dataView.ViewName = "CopyOf" + this.ViewName;
            }
            else
            {
                dataView.ViewName = this.ViewName;
            }
            return dataView;
        }
        /// <summary>
        /// Clones DataView to peform submit
        /// </summary>
        /// <param name="addPrefix">if true the Tables name is preceeded by "CopyOf"</param>
        /// <returns>The copied DataView</returns>
        public IDataSource Copy(bool addPrefix)
        {
            // View rows are mapped by index. If a view row is table row 3, the copy gets row 3 of
            // the copied table. This needs the copied table to keep the source row order. View
            // rows not found in the table are dropped.
            DataView dataView = Clone(addPrefix);
            dataView._table = (DataTable)_table.Copy(addPrefix);

            for (int i = 0; i < _rows.Count; i++)
            {
                for (int j = 0; j < _table.Rows.Count; j++)
                {
                    if (_rows[i] == _table.Rows[j])
                    {
                        dataView._rows.Add(dataView._table.Rows[j]);
                        break;
                    }
                }
            }
            return dataView;
        }
        #region Where
        /// <summary>
        /// Must run before Where(). It empties _rows and sets IsChildRow, which Where() filters on.
        /// With relations, rows are marked only through ApplyDatarelationToDataTable. If no handler
        /// answers MasterDataRowCollectionRequest, no relation is applied.
        /// </summary>
        internal void From()
        {
            _rows.Clear();
            if (_relations.Count == 0)
            {
                _table.SetChildRows(true);
            }
            else
            {
                _table.SetChildRows(false);
                foreach (DataRelation dataRelation in _relations)
                {
                    if (MasterDataRowCollectionRequest != null)
                    {
                        DataSetEventArgs dataSetEventArgs = new DataSetEventArgs();
                        dataSetEventArgs.Relation = dataRelation;
                        MasterDataRowCollectionRequest(this, dataSetEventArgs);
                        _table.ApplyDatarelationToDataTable(dataSetEventArgs.DataRowCollection, dataRelation);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the data for data binding
        /// </summary>
        /// <param name="connector">Connector which is used to set data values</param>
        /// <returns>IList for display in DataControl</returns>
        public IList GetBindableData(Connector connector)
        {
            if (connector == null)
            {
                throw new ArgumentNullException("connector");
            }
            _connector = connector;
            GetBindableData();
            return _bindableObjectCollection;
        }
        /// <summary>
        /// Rebuilds the whole list from _rows in their current order. Call it after Where() and
        /// OrderBy() so the grid matches.
        /// </summary>
        internal void GetBindableData()
        {
            _bindableObjectCollection.Clear();
            for (int i = 0; i < _rows.Count; i++)
            {
                _bindableObjectCollection.Add(_connector.GetBindableData(_rows[i], false));
            }
        }

        void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Overrides the ORDER BY clause used to display DataRows in a PagedDataView control.
        /// </summary>
        public void OrderBy()
        {
            // A null or empty clause keeps the current row order. Otherwise _rows is sorted in
            // place.
            if (String.IsNullOrEmpty(_orderByClosure))
            {
                return;
            }
            Sorter.OrderBy(_rows, _orderByClosure);

        }
        /// <summary>
        /// Overrides the ORDER BY clause used to display DataRows in a PagedDataView control.
        /// </summary>
        /// <param name="orderByClosure">string with comma separated ORDER BY closures, e.g. "ROW" or "ROW ASC" or "ROW DESC" or "COLUMN DESC"</param>
        public void OrderBy(string orderByClosure)
        {
            _orderByClosure = orderByClosure;
            OrderBy();
        }

        /// <summary>
        /// Stops at the first row with errors. Both properties are raised only when the flag flips,
        /// since HasNoErrors is derived from it.
        /// </summary>
        private void RecalculateErrors()
        {
            bool hasErrors = false;
            for (int i = 0; i < _rows.Count; i++)
            {
                if (_rows[i].HasErrors)
                {
                    hasErrors = true;
                    break;
                }
            }
            if (hasErrors != _hasErrors)
            {
                _hasErrors = hasErrors;
                OnPropertyChanged("HasErrors");
                OnPropertyChanged("HasNoErrors");
            }
        }

        /// <summary>
        /// Appends to _rows without clearing it. Calling it twice without From() in between lists
        /// each matching row twice.
        /// </summary>
        internal void Where()
        {
            if (String.IsNullOrEmpty(_whereClosure))
            {
                for (int i = 0; i < _table.Rows.Count; i++)
                {
                    if (_table.Rows[i].IsChildRow)
                    {
                        _rows.Add(_table.Rows[i]);
                    }
                }
            }
            else
            {
                // The clause is parsed again on every call. Each row that is a child row and
                // passes the filter is appended.
                Evaluator.Where(this, _whereClosure, _parameters);
            }
        }
        internal void Where(string whereClosure, params object[] parameters)
        {
            _whereClosure = whereClosure;
            _parameters = parameters;
            Where();
        }
        #endregion Where
        void DataRowCollection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The table's rows pass on only error changes, such as HasErrors.
            RecalculateErrors();
        }
        /// <summary>
        /// The new row goes into _table, not _rows. It shows in the grid but is missing from Rows
        /// until From() and Where() run again.
        /// </summary>
        void BindableObjectCollection_AddRecord(object sender, EventArgs e)
        {
            DataRow dataRow = _table.NewRow();
            _table.Rows.Add(dataRow);
            BindableObject bindableObject = (BindableObject)dataRow.GetBindableData(_connector);
            _bindableObjectCollection.Add(bindableObject);
        }
    }
}
