/*
 * Holds a set of DataTable objects, DataView objects and DataRelation objects, plus an XSD schema
 * kept in an XElement that grows and shrinks as tables are added or removed. Tables report row
 * selection, property and schema changes through events. The set reacts by rebuilding child views,
 * recomputing its error flag or editing the schema. ToXml and ToArray serialize the schema and
 * rows, optionally only the changes, with extra RowIndex and RowState columns. FromXml and
 * FromArray rebuild tables and relations from that form, then fold any CopyOf-prefixed tables back
 * into their base tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Silverlight
{
    /// <summary>
    /// Deriving from EventArgs lets a whole DataSet be passed as event data. INotifyPropertyChanged
    /// serves data binding of the error and message properties.
    /// </summary>
    public class DataSet :
        EventArgs,
        INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Plain storage: setting it raises no PropertyChanged, unlike the error properties.
        /// </summary>
        string _computerName;
        string _errorMessage;
        string _errorMessageDetails;
        bool _hasErrors;
        DataRelationCollection _relations;
        /// <summary>
        /// Root xs:schema element; its first xs:element (msdata:IsDataSet) carries the set's name,
        /// and its xs:choice holds one xs:element per table. FromXml replaces it wholesale.
        /// </summary>
        XElement _schema;
        /// <summary>
        /// Its AnotherRowWasSelected, PropertyChanged and SchemaChanged events drive view refresh,
        /// error tracking and schema upkeep.
        /// </summary>
        DataTableCollection _tables;
        /// <summary>
        /// Set once in the constructor and never changed in this class, so it records when the
        /// instance was created.
        /// </summary>
        DateTime _timeStamp;
        //
        // Views vs Relations:
        // Views always depend on Relations, in practice you
        // have to refresh a view if a relation is refreshed.
        //
        DataViewCollection _views;
        /// <summary>
        /// XNamespace objects for the msdata and XSD namespaces, used to build every element and
        /// attribute name looked up in the schema.
        /// </summary>
        static XNamespace msdata = "urn:schemas-microsoft-com:xml-msdata";
        static XNamespace xs = "http://www.w3.org/2001/XMLSchema";        

        #endregion
        #region Public Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Constructor
        /// <summary>
        /// The order matters: the schema must exist before any table is added, because the
        /// SchemaChanged handler writes into _schema. The table handlers are attached before
        /// anything can fire them.
        /// </summary>
        public DataSet()
        {
            _timeStamp = DateTime.Now;
            _tables = new DataTableCollection();
            _tables.AnotherRowWasSelected += DataTableCollection_AnotherRowWasSelected;
            _tables.PropertyChanged += DataTableCollection_PropertyChanged;
            _tables.SchemaChanged += DataTableCollection_SchemaChanged;
            CreateSchema();
            _views = new DataViewCollection();
            // Views ask the set for the selected rows of their relation's parent table through
            // this event; see Views_MasterDataRowCollectionRequest.
            _views.MasterDataRowCollectionRequest += Views_MasterDataRowCollectionRequest;
            _relations = new DataRelationCollection();
        }

        /// <summary>
        /// Builds the default schema through this(), then renames it. A null or empty name throws
        /// instead of leaving the default "DataSet" name.
        /// </summary>
        public DataSet(string dataSetName)
            : this()
        {
            if (string.IsNullOrEmpty(dataSetName))
            {
                throw new ArgumentNullException("dataSetName");
            }
            RenameSchema(dataSetName);
        }
        #endregion
        #region Public Properties
        public string ComputerName
        {
            get
            {
                return _computerName;
            }
            set
            {
                _computerName = value;
            }
        }
        /// <summary>
        /// The name is read from the schema's id attribute. Setting it rewrites both that id and
        /// the name of the IsDataSet element, so the two stay equal.
        /// </summary>
        public string DataSetName
        {
            get
            {
                return _schema.Attribute("id").Value;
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
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }
        public string ErrorMessageDetails
        {
            get
            {
                return _errorMessageDetails;
            }
            set
            {
                _errorMessageDetails = value;
                OnPropertyChanged("ErrorMessageDetails");
            }
        }
        /// <summary>
        /// True as soon as any one table reports changes; an empty set returns false.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                for (int i = 0; i < _tables.Count; i++)
                {
                    if (_tables[i].HasChanges)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// The setter always raises both HasErrors and HasNoErrors, even when the value is
        /// unchanged, so bindings on either property refresh together.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return _hasErrors;
            }
            set
            {
                _hasErrors = value;
                OnPropertyChanged("HasErrors");
                OnPropertyChanged("HasNoErrors");
            }
        }
        /// <summary>
        /// Derived value with no field of its own; it changes only through HasErrors or
        /// RecalculateErrors, which both raise its notification.
        /// </summary>
        public bool HasNoErrors
        {
            get
            {
                return !_hasErrors;
            }
        }
        public DataRelationCollection Relations
        {
            get
            {
                return _relations;
            }
        }
        public DataTableCollection Tables
        {
            get
            {
                return _tables;
            }
        }
        public DateTime TimeStamp
        {
            get
            {
                return _timeStamp;
            }
        }
        public DataViewCollection Views
        {
            get
            {
                return _views;
            }
        }
        #endregion
        #region Public Indexers
        /// <summary>
        /// Looks up a source by name, ignoring case, by upper-casing both sides with the invariant
        /// culture. Tables are searched before views, so a table wins over a view of the same name.
        /// Returns null when nothing matches.
        /// </summary>
        public IDataSource this[string sourceName]
        {
            get
            {
                for (int i = 0; i < _tables.Count; i++)
                {
                    if (_tables[i].TableName.ToUpper(CultureInfo.InvariantCulture).Equals(sourceName.ToUpper(CultureInfo.InvariantCulture)))
                    {
                        return _tables[i];
                    }
                }

                for (int i = 0; i < _views.Count; i++)
                {
                    if (_views[i].ViewName.ToUpper(CultureInfo.InvariantCulture).Equals(sourceName.ToUpper(CultureInfo.InvariantCulture)))
                    {
                        return _views[i];
                    }
                }
                return null;
            }
        }
        #endregion
        #region Public Methods
        public void AcceptChanges()
        {
            for (int i = 0; i < _tables.Count; i++)
            {
                _tables[i].AcceptChanges();
            }
        }
        /// <summary>
        /// Sends the source to the matching collection by its runtime type. Any other IDataSource
        /// is accepted without error and not stored.
        /// </summary>
        public void Add(IDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }
            if (dataSource is DataTable)
            {
                _tables.Add((DataTable)dataSource);
            }
            if (dataSource is DataView)
            {
                _views.Add((DataView)dataSource);
            }
        }
        /// <summary>
        /// Copies the name and each table's Clone(false) into a new set. Relations and views are
        /// not carried over.
        /// </summary>
        public DataSet Clone()
        {
            var result = new DataSet(DataSetName);
            for (int i = 0; i < _tables.Count; i++)
            {
                result._tables.Add(_tables[i].Clone(false));
            }
            return result;
        }
        /// <summary>
        /// Like Clone, but each table is taken through Copy(false). As in Clone, only tables go
        /// into the new set.
        /// </summary>
        public DataSet Copy()
        {
            var result = new DataSet(DataSetName);
            for (int i = 0; i < _tables.Count; i++)
            {
                result._tables.Add((DataTable)_tables[i].Copy(false));
            }
            return result;
        }
        /// <summary>
        /// Returns the name attribute of the xs:element descendant at the given zero-based
        /// position, or null if there are fewer elements. For example, position 2 gives the third
        /// column element under the table schema.
        /// </summary>
        static string GetColumnName(XElement schema, int columnPosition)
        {
            var elements = from Element in schema.Descendants(xs + "element") select Element;
            int currentPosition = 0;
            foreach (var element in elements)
            {
                if (currentPosition == columnPosition)
                {
                    return element.Attribute("name").Value;
                }
                currentPosition++;
            }
            return null;
        }
        /// <summary>
        /// Works on a Copy, so this set's rows keep their states. Rows are walked from the end so
        /// that deleting one does not shift the ones still to be visited. Tables left with no rows
        /// stay in the result.
        /// </summary>
        public DataSet GetChanges()
        {
            var changes = Copy();
            for (int i = changes._tables.Count - 1; i >= 0; i--)
            {
                DataTable dataTable = changes._tables[i];
                for (int j = dataTable.Rows.Count - 1; j >= 0; j--)
                {
                    DataRowState state = dataTable.Rows[j].State;
                    if (state == DataRowState.Unchanged)
                    {
                        dataTable.Rows[j].Delete(true);
                    }
                }
            }
            return changes;
        }
        /// <summary>
        /// Returns null when no column element has the name. Single throws if two column elements
        /// share it.
        /// </summary>
        internal static XElement GetColumnSchema(XElement tableSchema, string columnName)
        {
            var query =
                from Element in tableSchema.Descendants(xs + "element")
                where Element.Attribute("name").Value == columnName
                select Element;
            if (query.Count() == 0)
            {
                return null;
            }
            return query.Single();
        }
        internal static IEnumerable<XElement> GetColumnSchemas(XElement tableSchema)
        {
            return from Element in tableSchema.Descendants(xs + "element") select Element;
        }
        /// <summary>
        /// Builds the set that ToXml serializes. Each table gains RowIndex and RowState columns.
        /// Rows are then split into a table of prior values and an appended duplicate table holding
        /// current values of added and modified rows.
        /// </summary>
        DataSet GetDataSetForSubmition(bool getChanges)
        {
            DataSet dataSet = null;
            if (getChanges)
            {
                dataSet = GetChanges();
            }
            else
            {
                dataSet = Copy();
            }
            // Tables are walked from the end. A duplicate appended by this loop lands past the
            // current index, so it is never processed a second time.
            for (int i = dataSet._tables.Count - 1; i >= 0; i--)
            {
                DataTable dataTable = dataSet._tables[i];
                // These added columns record each row's position and its DataRowState name, so the
                // receiver can tell the row kinds apart after the split below.
                var index = new DataColumn("RowIndex", Type.GetType("System.Int32"));
                dataTable.Columns.Add(index);
                var state = new DataColumn("RowState", Type.GetType("System.String"));
                dataTable.Columns.Add(state);
                // Each row is locked, stamped with its own Index and State, and has both new
                // fields accepted, so the stamps do not count as edits before EndEdit.
                for (int j = dataTable.Rows.Count - 1; j >= 0; j--)
                {
                    DataRow dataRow = dataTable.Rows[j];
                    dataRow.Locked = true;
                    DataField indexDataField = dataRow.ItemArray["RowIndex"];
                    indexDataField.Value = dataRow.Index.ToString(CultureInfo.InvariantCulture);
                    indexDataField.AcceptChanges();
                    DataField stateDataField = dataRow.ItemArray["RowState"];
                    stateDataField.Value = dataRow.State.ToString();
                    stateDataField.AcceptChanges();
                    dataTable.Rows[j].EndEdit();
                }
                // From the shared row order, duplicatedRows.Rows[j] matches dataTable.Rows[j].
                // Deleting from the end on both tables keeps that match for every lower index.
                DataTable duplicatedRows;
                if (dataTable.Rows.Count > 0)
                {
                    duplicatedRows = (DataTable)dataTable.Copy(true);
                    for (int j = dataTable.Rows.Count - 1; j >= 0; j--)
                    {
                        switch (dataTable.Rows[j].State)
                        {
                            // An added row has no prior values, so it leaves this table and
                            // survives only in the duplicate.
                            case DataRowState.Added:
                                dataTable.Rows[j].Delete(true);
                                break;
                            // A deleted row has no current values, so it stays only in this table.
                            case DataRowState.Deleted:
                                duplicatedRows.Rows[j].Delete(true);
                                break;
                            // A modified row is reverted to its prior values here, while the
                            // duplicate keeps the edited values. RowState is written again
                            // afterwards so this copy still reads Modified.
                            case DataRowState.Modified:
                                DataRow dataRow = dataTable.Rows[j];
                                dataRow.RejectChanges();
                                DataField stateDataField = dataRow.ItemArray["RowState"];
                                stateDataField.Value = DataRowState.Modified.ToString();
                                stateDataField.AcceptChanges();
                                break;
                            // An unchanged row needs only one copy, so it stays here and leaves
                            // the duplicate.
                            case DataRowState.Unchanged:
                                duplicatedRows.Rows[j].Delete(true);
                                break;
                        }
                    }
                    // Added only when some added or modified row is left. For example, 2 unchanged
                    // and 1 modified row give 3 rows here and 1 in the duplicate.
                    if (duplicatedRows.Rows.Count > 0)
                    {
                        dataSet._tables.Add(duplicatedRows);
                    }
                }
                else
                {
                    // With getChanges an empty table is dropped from the output. A full export
                    // keeps it, so its schema still travels.
                    if (getChanges)
                    {
                        dataSet._tables.Remove(dataTable);
                    }
                }
            }
            return dataSet;
        }
        /// <summary>
        /// Resolves the table by name, then delegates. If no table has that name, the lookup gives
        /// no table and the overload below returns null instead of throwing.
        /// </summary>
        public DataView GetDataView(string dataRelationList, string orderByClosure, string tableName, string whereClosure, params object[] parameters)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }
            DataTable dataTable = _tables[tableName];
            return GetDataView(dataRelationList, orderByClosure, dataTable, whereClosure, parameters);
        }
        public DataView GetDataView(string dataRelationList, string orderByClosure, DataTable dataTable, string whereClosure, params object[] parameters)
        {
            if (dataTable == null)
            {
                return null;
            }

            var relations = new DataRelationCollection();
            // dataRelationList is split on commas and each name is matched exactly, so "A, B"
            // looks for "A" and " B". Only relations whose child table is this view's table are
            // taken.
            if (!string.IsNullOrEmpty(dataRelationList))
            {
                var dataRelationNames = dataRelationList.Split(new[] { ',' });

                foreach (string dataRelationName in dataRelationNames)
                {
                    var query =
                        from Element in _relations
                        where Element.ChildTableName == dataTable.TableName && Element.RelationName == dataRelationName
                        select Element;
                    foreach (var relation in query)
                    {
                        relations.Add(relation);
                    }
                }
            }
            // The view is registered in _views before it is first queried. From then on, a
            // selection change in a parent table rebuilds it through RecalculateDataViews.
            var dataView = new DataView(dataTable, relations);
            _views.Add(dataView);
            // Runs From, then Where with the filter and parameters, then OrderBy, in the same
            // order RecalculateDataViews uses.
            dataView.From();
            dataView.Where(whereClosure, parameters);
            dataView.OrderBy(orderByClosure);
            return dataView;
        }
        /// <summary>
        /// Returns the xs:field children of a key or keyref element; their xpath attributes are
        /// used directly as column names.
        /// </summary>
        static IEnumerable<XElement> GetKeyFieldSchemas(XElement keySchema)
        {
            return keySchema.Elements(xs + "field");
        }
        /// <summary>
        /// Returns every xs:keyref element in the schema; FromXml turns each one into a
        /// DataRelation.
        /// </summary>
        IEnumerable<XElement> GetForeignKeySchemas()
        {
            if (_schema == null)
            {
                throw new InvalidOperationException("Schema is missing");
            }
            return from Element in _schema.Descendants(xs + "keyref") select Element;
        }
        /// <summary>
        /// Finds the xs:unique element whose name matches a keyref's refer attribute. Single throws
        /// when there is no such element or more than one.
        /// </summary>
        XElement GetPrimaryKeySchema(string keyName)
        {
            if (_schema == null)
            {
                throw new InvalidOperationException("Schema is missing");
            }
            var keySchemas =
                from Element in _schema.Descendants(xs + "unique")
                where Element.Attribute("name").Value == keyName
                select Element;
            return keySchemas.Single();
        }
        /// <summary>
        /// Returns null instead of an empty sequence when the element is not an annotation, so
        /// callers must test for null.
        /// </summary>
        static IEnumerable<XElement> GetRelationshipSchemas(XElement annotation)
        {
            string nodeName = annotation.Name.LocalName;
            if (nodeName == "annotation")
            {
                return from Element in annotation.Descendants(msdata + "Relationship") select Element;
            }
            return null;
        }
        //
        // Whenever rows from data are required, this is the query to use.
        //
        static IEnumerable<XElement> GetRows(XElement data, string tableName)
        {
            return
                from Element in data.Elements()
                where Element.Name == tableName
                select Element;
        }
        //
        // Whenever rows from data are required, this is the query to use.
        //
        static IEnumerable<XElement> GetRows(XElement data, int tablePosition)
        {
            return
                from Element in data.Elements()
                where Element.Name == "_" + tablePosition.ToString(CultureInfo.InvariantCulture)
                select Element;
        }
        internal static string GetTableName(XElement tableSchema)
        {
            return tableSchema.Attribute("name").Value;
        }
        /// <summary>
        /// Table elements are told apart from column elements by having no type attribute, and from
        /// the root by having no msdata:IsDataSet attribute. Returns null when the name is absent.
        /// </summary>
        internal XElement GetTableSchema(string tableName)
        {
            if (String.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }
            if (_schema == null)
            {
                throw new InvalidOperationException("Schema is missing");
            }
            // Single throws if two table elements share the name, since the Count check only rules
            // out zero.
            var tableSchemas =
                from Element in _schema.Descendants(xs + "element")
                where Element.Attribute("type") == null && Element.Attribute(msdata + "IsDataSet") == null && Element.Attribute("name").Value == tableName
                select Element;
            if (tableSchemas.Count() > 0)
            {
                return tableSchemas.Single();
            }
            return null;
        }
        internal IEnumerable<XElement> GetTableSchemas()
        {
            if (_schema == null)
            {
                throw new InvalidOperationException("Schema is missing");
            }
            return
                from Element in _schema.Descendants(xs + "element")
                where Element.Attribute("type") == null && Element.Attribute(msdata + "IsDataSet") == null
                select Element;
        }
        /// <summary>
        /// Each GetValue overload fails with ArgumentOutOfRangeException for an unknown table, then
        /// lets DataTable convert the stored field into the requested nullable type.
        /// </summary>
        public void GetValue(string tableName, int rowIndex, string columnName, out bool? value)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }
            DataTable dataTable = _tables[tableName];
            if (dataTable == null)
            {
                throw new ArgumentOutOfRangeException("tableName");
            }
            dataTable.GetValue(rowIndex, columnName, out value);
        }
        public void GetValue(string tableName, int rowIndex, string columnName, out DateTime? value)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }
            DataTable dataTable = _tables[tableName];
            if (dataTable == null)
            {
                throw new ArgumentOutOfRangeException("tableName");
            }
            dataTable.GetValue(rowIndex, columnName, out value);
        }
        public void GetValue(string tableName, int rowIndex, string columnName, out double? value)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }
            DataTable dataTable = _tables[tableName];
            if (dataTable == null)
            {
                throw new ArgumentOutOfRangeException("tableName");
            }
            dataTable.GetValue(rowIndex, columnName, out value);
        }
        public void GetValue(string tableName, int rowIndex, string columnName, out int? value)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }
            DataTable dataTable = _tables[tableName];
            if (dataTable == null)
            {
                throw new ArgumentOutOfRangeException("tableName");
            }
            dataTable.GetValue(rowIndex, columnName, out value);
        }
        public void GetValue(string tableName, int rowIndex, string columnName, out long? value)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }
            DataTable dataTable = _tables[tableName];
            if (dataTable == null)
            {
                throw new ArgumentOutOfRangeException("tableName");
            }
            dataTable.GetValue(rowIndex, columnName, out value);
        }
        public void GetValue(string tableName, int rowIndex, string columnName, out string value)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }
            DataTable dataTable = _tables[tableName];
            if (dataTable == null)
            {
                throw new ArgumentOutOfRangeException("tableName");
            }
            dataTable.GetValue(rowIndex, columnName, out value);
        }
        public void RejectChanges()
        {
            for (int i = 0; i < _tables.Count; i++)
            {
                _tables[i].RejectChanges();
            }
        }
        public void Remove(IDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }
            if (dataSource is DataTable)
            {
                _tables.Remove((DataTable)dataSource);
            }
            if (dataSource is DataView)
            {
                _views.Remove((DataView)dataSource);
            }
        }
        void RenameSchema(string dataSetName)
        {
            _schema.Attribute("id").Value = dataSetName;
            _schema.Element(xs + "element").Attribute("name").Value = dataSetName;
        }
        /// <summary>
        /// Unlike the public overload below, an unknown table throws here rather than being
        /// created.
        /// </summary>
        internal void SetValue(string tableName, int rowIndex, int columnIndex, object value)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }
            DataTable dataTable = _tables[tableName];
            if (dataTable == null)
            {
                throw new ArgumentOutOfRangeException("tableName");
            }
            dataTable.SetValue(rowIndex, columnIndex, value);
        }
        /// <summary>
        /// Writing to a table that does not exist creates an empty DataTable of that name and adds
        /// it. Through SchemaChanged, this also adds its element to the schema.
        /// </summary>
        public void SetValue(string tableName, int rowIndex, string columnName, object value)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }
            DataTable dataTable = _tables[tableName];
            if (dataTable == null)
            {
                dataTable = new DataTable(tableName);
                _tables.Add(dataTable);
            }
            dataTable.SetValue(rowIndex, columnName, value);
        }
        /// <summary>
        /// values[i] goes to column position i of the same row, and the table is looked up again
        /// for each value. Three values fill columns 0, 1 and 2.
        /// </summary>
        public void SetValues(string tableName, int rowIndex, object[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                SetValue(tableName, rowIndex, i, values[i]);
            }
        }
        /// <summary>
        /// Builds the empty default schema named "DataSet". The xs:choice is the slot into which
        /// DataTableCollection_SchemaChanged appends each table's xs:element.
        /// </summary>
        void CreateSchema()
        {
            var sb = new StringBuilder();
            sb.Append("<xs:schema id=\"DataSet\" xmlns=\"\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" xmlns:msdata=\"urn:schemas-microsoft-com:xml-msdata\">");
            sb.Append("<xs:element name=\"DataSet\" msdata:IsDataSet=\"true\" msdata:UseCurrentLocale=\"true\">");
            sb.Append("<xs:complexType>");
            sb.Append("<xs:choice minOccurs=\"0\" maxOccurs=\"unbounded\">");
            sb.Append("</xs:choice>");
            sb.Append("</xs:complexType>");
            sb.Append("</xs:element>");
            sb.Append("</xs:schema>");
            _schema = XElement.Parse(sb.ToString());
        }
        /// <summary>
        /// BinaryWriter.Write(string) stores the XML as a length-prefixed string, so only
        /// FromArray, which uses BinaryReader.ReadString, reads this format back.
        /// </summary>
        public byte[] ToArray(bool getChanges)
        {
            byte[] result = null;
            using (var memoryStream = new MemoryStream())
            {
                using (var binaryWriter = new BinaryWriter(memoryStream))
                {
                    binaryWriter.Write(ToXml(getChanges));
                    result = memoryStream.ToArray();
                }
            }
            return result;
        }
        /// <summary>
        /// Uses the compressed form by default.
        /// </summary>
        public string ToXml(bool getChanges)
        {
            return ToXml(getChanges, true);
        }
        /// <summary>
        /// Serializes a submission copy rather than this set. The root is named after this set and
        /// holds that copy's schema, then every row's XML tagged with its table's position.
        /// </summary>
        public string ToXml(bool getChanges, bool compress)
        {
            DataSet dataSet = GetDataSetForSubmition(getChanges);
            var root = new XElement(DataSetName);
            root.Add(dataSet._schema);
            for (int i = 0; i < dataSet._tables.Count; i++)
            {
                var dataTable = dataSet._tables[i];
                for (int j = 0; j < dataTable.Rows.Count; j++)
                {
                    var dataRow = dataTable.Rows[j];
                    root.Add(dataRow.GetXmlData(compress, i));
                }
            }
            // A compressed document gets a root name starting with "_", so "Orders" becomes
            // "_Orders".
            if (compress)
            {
                root.Name = "_" + root.Name.LocalName;
            }
            return root.ToString();
        }
        /// <summary>
        /// Expects bytes written by ToArray. The length-prefixed string is read back and handed to
        /// FromXml.
        /// </summary>
        public void FromArray(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            string xml = null;
            using (var memoryStream = new MemoryStream(data))
            {
                using (var binaryReader = new BinaryReader(memoryStream))
                {
                    xml = binaryReader.ReadString();
                }
            }
            FromXml(xml);
        }
        /// <summary>
        /// Loads into the existing collections without clearing them first. The first child of the
        /// root must be the schema; an optional annotation and then a row container follow it.
        /// </summary>
        public void FromXml(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentNullException("data");
            }
            XElement dataElement = XElement.Parse(data);
            // pendingChanges is an independent parse of the schema text, kept intact while _schema
            // points at the live node below, and restored into the root at the end.
            XElement pendingChanges = XElement.Parse(dataElement.FirstNode.ToString());
            _schema = (XElement)dataElement.FirstNode;
            bool isCompressedXml = false;
            // The element after the schema, or after the annotation when there is one, is taken as
            // the container whose children are the rows. A name starting with "_" selects the
            // compressed reading.
            XElement currentElement = (XElement)_schema.NextNode;
            if (currentElement.Name.LocalName == "annotation")
            {
                currentElement = (XElement)currentElement.NextNode;
            }
            if (currentElement.Name.LocalName.StartsWith("_", StringComparison.Ordinal))
            {
                isCompressedXml = true;
            }
            // Tables are built in schema order, and tablePosition counts them. In compressed form,
            // rows for the n-th table are the elements named "_" followed by n.
            var tableSchemas = GetTableSchemas();
            int tablePosition = 0;
            foreach (var tableSchema in tableSchemas)
            {
                // The table is built from its own schema element. The SchemaChanged handler finds
                // that name already in _schema and appends nothing.
                var dataTable = new DataTable(tableSchema);
                Tables.Add(dataTable);
                if (isCompressedXml)
                {
                    foreach (var row in GetRows(currentElement, tablePosition))
                    {
                        DataRow dataRow = dataTable.NewRow();
                        foreach (var field in row.Elements())
                        {
                            // Compressed field names are "_" plus the column position. "_3" gives
                            // 3, and GetColumnName maps that to the fourth column element's name.
                            int columnPosition = Int32.Parse(field.Name.LocalName.Substring(1), CultureInfo.InvariantCulture);
                            DataField dataField = dataRow.ItemArray[columnPosition];
                            // Culture use is switched off while the stored text is assigned, then
                            // switched back on for every field of the row before the row is added.
                            dataField.UseCurrentCulture = false;
                            dataRow[GetColumnName(tableSchema, columnPosition)] = field.Value;
                        }
                        for (int i = 0; i < dataRow.ItemArray.Count; i++)
                        {
                            dataRow.ItemArray[i].UseCurrentCulture = true;
                        }
                        dataTable.Rows.Add(dataRow);
                    }
                }
                else
                {
                    // In the plain form, rows are the container's children named after the table
                    // and fields are named after the column.
                    foreach (var row in GetRows(currentElement, GetTableName(tableSchema)))
                    {
                        DataRow dataRow = dataTable.NewRow();
                        foreach (var field in row.Elements())
                        {
                            DataField dataField = dataRow.ItemArray[field.Name.LocalName];
                            dataField.UseCurrentCulture = false;
                            dataRow[field.Name.LocalName] = field.Value;
                        }
                        for (int i = 0; i < dataRow.ItemArray.Count; i++)
                        {
                            dataRow.ItemArray[i].UseCurrentCulture = true;
                        }
                        dataTable.Rows.Add(dataRow);
                    }
                }
                tablePosition++;
            }
            //
            // Foreign Keys.
            //
            var foreignKeySchemas = GetForeignKeySchemas();
            foreach (var foreignKeySchema in foreignKeySchemas)
            {
                // The selector xpath has its first three characters cut off to get the table name,
                // so ".//Orders" gives "Orders". Each xs:field xpath then indexes that table's
                // columns.
                string childDataTable = foreignKeySchema.Element(xs + "selector").Attribute("xpath").Value.Substring(3);
                var childDataColumns = new DataColumnCollection();
                var keyFields = GetKeyFieldSchemas(foreignKeySchema);
                foreach (var keyField in keyFields)
                {
                    childDataColumns.Add(Tables[childDataTable].Columns[keyField.Attribute("xpath").Value]);
                }
                var parentDataColumns = new DataColumnCollection();
                var refer = foreignKeySchema.Attribute("refer").Value;
                // The refer attribute names an xs:unique key, whose selector and fields give the
                // parent table and columns in the same way.
                var primaryKeySchema = GetPrimaryKeySchema(refer);
                string parentDataTable = primaryKeySchema.Element(xs + "selector").Attribute("xpath").Value.Substring(3);
                var primarykeyFields = GetKeyFieldSchemas(primaryKeySchema);
                foreach (var primarykeyField in primarykeyFields)
                {
                    parentDataColumns.Add(Tables[parentDataTable].Columns[primarykeyField.Attribute("xpath").Value]);
                }
                var dataRelation = new DataRelation(foreignKeySchema.Attribute("name").Value, parentDataColumns, childDataColumns);
                dataRelation.ParentTableName = parentDataTable;
                dataRelation.ChildTableName = childDataTable;
                _relations.Add(dataRelation);
            }
            //
            // Relationships.
            //
            var relationshipSchemas = GetRelationshipSchemas((XElement)dataElement.FirstNode.NextNode);
            // Relationships come from msdata:Relationship entries in the annotation that follows
            // the schema. Key lists are space separated, so a childkey of "A B" yields two child
            // columns.
            if (relationshipSchemas != null)
            {
                foreach (var relationshipSchema in relationshipSchemas)
                {
                    string childDataTable = relationshipSchema.Attribute(msdata + "child").Value;
                    var childDataColumns = new DataColumnCollection();
                    string[] childKeyFields = relationshipSchema.Attribute(msdata + "childkey").Value.Split(' ');
                    for (int i = 0; i < childKeyFields.Length; i++)
                    {
                        childDataColumns.Add(Tables[childDataTable].Columns[childKeyFields[i]]);
                    }
                    string parentDataTable = relationshipSchema.Attribute(msdata + "parent").Value;
                    var parentDataColumns = new DataColumnCollection();
                    string[] parentKeyFields = relationshipSchema.Attribute(msdata + "parentkey").Value.Split(' ');
                    for (int i = 0; i < parentKeyFields.Length; i++)
                    {
                        parentDataColumns.Add(Tables[parentDataTable].Columns[parentKeyFields[i]]);
                    }
                    var dataRelation = new DataRelation(relationshipSchema.Attribute("name").Value, parentDataColumns, childDataColumns);
                    dataRelation.ParentTableName = parentDataTable;
                    dataRelation.ChildTableName = childDataTable;
                    _relations.Add(dataRelation);
                }
            }
            // The root is emptied and given back the untouched schema copy, and that root becomes
            // _schema for later lookups.
            dataElement.RemoveNodes();
            dataElement.Add(pendingChanges);
            _schema = dataElement;
            // Every loaded row starts unchanged, so a later GetChanges reports only edits made
            // after loading.
            AcceptChanges();
            // Runs after AcceptChanges, and accepts each merged row itself once it is added, so
            // merged rows do not show as changes.
            NormilizeDataSet();
        }
        /// <summary>
        /// Builds a standalone, unattached table of string columns plus a DateTime column.
        /// UseCaseName is the only column that rejects nulls.
        /// </summary>
        public static DataTable CreateUseCaseDataTable()
        {
            var useCaseDataTable = new DataTable("UseCase");
            var useCaseName = new DataColumn("UseCaseName", typeof(string));
            useCaseName.AllowDBNull = false;
            useCaseDataTable.Columns.Add(useCaseName);
            var useCaseStateName = new DataColumn("UseCaseStateName", typeof(string));
            useCaseDataTable.Columns.Add(useCaseStateName);
            var useCaseStepName = new DataColumn("UseCaseStepName", typeof(string));
            useCaseDataTable.Columns.Add(useCaseStepName);
            var requestDateTime = new DataColumn("RequestDateTime", typeof(DateTime));
            useCaseDataTable.Columns.Add(requestDateTime);
            var requestStatus = new DataColumn("RequestStatus", typeof(string));
            useCaseDataTable.Columns.Add(requestStatus);
            var requestStatusDetails = new DataColumn("RequestStatusDetails", typeof(string));
            useCaseDataTable.Columns.Add(requestStatusDetails);
            var computerName = new DataColumn("ComputerName", typeof(string));
            useCaseDataTable.Columns.Add(computerName);
            var userName = new DataColumn("UserName", typeof(string));
            useCaseDataTable.Columns.Add(userName);
            return useCaseDataTable;
        }
        /// <summary>
        /// Keys are table names, so two tables with the same name would make Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, IList> GetBindableData(Connector connector)
        {
            var result = new Dictionary<string, IList>();
            for (int i = 0; i < _tables.Count; i++)
            {
                result.Add(_tables[i].TableName, _tables[i].GetBindableData(connector));
            }
            return result;
        }
        /// <summary>
        /// Merges tables named "CopyOf" plus a name, ignoring case, into the table with that name,
        /// then removes them. Removal waits for a second pass so the merge loop's indices stay
        /// valid.
        /// </summary>
        void NormilizeDataSet()
        {
            for (int i = 0; i < _tables.Count; i++)
            {
                if (_tables[i].TableName.StartsWith("CopyOf", StringComparison.OrdinalIgnoreCase))
                {
                    DataTable copyTable = _tables[i];
                    // Cutting the six characters of the prefix gives the base name: "CopyOfOrders"
                    // becomes "Orders".
                    DataTable originalTable = _tables[copyTable.TableName.Substring(6)];
                    for (int j = 0; j < copyTable.Rows.Count; j++)
                    {
                        DataRow copyRow = copyTable.Rows[j];
                        DataRow dataRow = originalTable.NewRow();
                        // Fields are copied by position, up to the field count of the base table's
                        // row, and each field is accepted at once.
                        for (int k = 0; k < dataRow.ItemArray.Count; k++)
                        {
                            dataRow[k] = copyRow[k];
                            dataRow.ItemArray[k].AcceptChanges();
                        }
                        originalTable.Rows.Add(dataRow);
                        dataRow.AcceptChanges();
                    }
                }
            }
            // Walked from the end so that removing a table does not skip the one after it.
            for (int i = _tables.Count - 1; i >= 0; i--)
            {
                if (_tables[i].TableName.StartsWith("CopyOf", StringComparison.OrdinalIgnoreCase))
                {
                    _tables.Remove(_tables[i]);
                }
            }
        }
        void DataTableCollection_AnotherRowWasSelected(object sender, DataSetEventArgs e)
        {
            RecalculateDataViews(e.DataTableName);
        }
        /// <summary>
        /// For each relation whose parent is the given table, every view over the relation's child
        /// table is rebuilt. Each goes through From, Where, OrderBy and GetBindableData, so
        /// children follow the newly selected parent rows.
        /// </summary>
        void RecalculateDataViews(string parentTableName)
        {
            if (string.IsNullOrEmpty(parentTableName))
            {
                throw new ArgumentNullException("parentTableName");
            }
            var query =
                from Element in _relations
                where Element.ParentTableName == parentTableName
                select Element;
            foreach (var dataRelation in query)
            {
                var childViews =
                    from Element in _views
                    where Element.Table.TableName == dataRelation.ChildTableName
                    select Element;
                foreach (var dataView in childViews)
                {
                    dataView.From();
                    dataView.Where();
                    dataView.OrderBy();
                    dataView.GetBindableData();
                }
            }
        }
        /// <summary>
        /// Scans all tables, then raises notifications only when the combined flag differs from the
        /// stored one.
        /// </summary>
        void RecalculateErrors()
        {
            bool hasErrors = false;
            for (int i = 0; i < _tables.Count; i++)
            {
                if (_tables[i].HasErrors)
                {
                    hasErrors = true;
                }
            }
            if (_hasErrors != hasErrors)
            {
                _hasErrors = hasErrors;
                OnPropertyChanged("HasErrors");
                OnPropertyChanged("HasNoErrors");
            }
        }
        /// <summary>
        /// Property names containing "HasError" update the set's own error flag and are not passed
        /// on. All others are re-raised with this set as sender and the original event data.
        /// </summary>
        void DataTableCollection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Contains("HasError"))
            {
                RecalculateErrors();
            }
            else
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, e);
                }
            }
        }
        /// <summary>
        /// The sender is the table itself. "Add" inserts the table's schema element into the
        /// xs:choice unless one with that name is already there. Other commands do nothing.
        /// </summary>
        void DataTableCollection_SchemaChanged(object sender, DataSetEventArgs e)
        {
            var dataTable = (DataTable)sender;
            switch (e.Command)
            {
                case "Add":
                    var tableSchema = GetTableSchema(dataTable.TableName);
                    if (tableSchema == null)
                    {
                        _schema.Element(xs + "element").Element(xs + "complexType").Element(xs + "choice").Add(dataTable.Schema);
                    }
                    break;
                case "Remove":
                    // A detached table schema means the live copy in _schema is a separate node,
                    // so it is found by name and removed. An attached one is removed directly.
                    if (dataTable.Schema.Parent == null)
                    {
                        string tableName = GetTableName(dataTable.Schema);
                        var schema = GetTableSchema(tableName);
                        schema.Remove();
                    }
                    else
                    {
                        dataTable.Schema.Remove();
                    }
                    break;
            }
        }
        /// <summary>
        /// Answers a view's request with the selected rows of its relation's parent table. The
        /// parent name must match a table in the set.
        /// </summary>
        void Views_MasterDataRowCollectionRequest(object sender, DataSetEventArgs e)
        {
            e.DataRowCollection = Tables[e.Relation.ParentTableName].Rows.SelectedRows;
        }
        /// <summary>
        /// Shared by the setters above; it raises nothing when no handler is attached.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
