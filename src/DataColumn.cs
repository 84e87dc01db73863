using System;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Silverlight
{
   /// <summary>
   /// Stores the column definition as an xs:element; its name, type, minOccurs, default and
   /// msdata:Caption attributes back the properties.
   /// </summary>
   public class DataColumn
   {
      #region Private fields
      private DataGridTextColumn _dataGridTextColumn;
      private int _index;
      private string _nullValue;
      private XElement _schema;
      #endregion Private fields

      #region Internal events
      /// <summary>
      /// Occurs when DataColumn schema has changed.
      /// </summary>
      internal event EventHandler<DataSetEventArgs> SchemaChanged;
      #endregion Internal events

      #region Private fields
      private static XNamespace msdata = "urn:schemas-microsoft-com:xml-msdata";
      private static XNamespace xs = "http://www.w3.org/2001/XMLSchema";
      #endregion Private fields

      #region Public constructor
      /// <summary>
      /// Constructor
      /// </summary>
      public DataColumn()
      {
         // The schema must exist before ChangeType writes its "type" attribute; no handler is
         // attached yet, so no event is raised.
         InitializeDataGridTextColumn();
         CreateSchema();
         ChangeType( Type.GetType( "System.String" ) );
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="columnName">String value representing the name of the DataColumn.</param>
      public DataColumn( string columnName ) : this()
      {
         if( string.IsNullOrEmpty( columnName ) ) throw new ArgumentNullException( "columnName" );
         RenameSchema( columnName );
      }
      
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="columnName">String value representing the name of the DataColumn.</param>
      /// <param name="dataType">Type value representing the type of object stored in the DataColumn.</param>
      /// <exception cref="System.ArgumentNullException">The columnName value is either null or empty string. -or- The dataType value is a null reference.</exception>
      public DataColumn( string columnName, Type dataType ) : this()
      {
         if( string.IsNullOrEmpty( columnName ) ) throw new ArgumentNullException( "columnName" );
         if( dataType == null ) throw new ArgumentNullException( "dataType" );
         RenameSchema( columnName );
         ChangeType( dataType );
      }

      /// <summary>
      /// Wraps an existing schema element as is; the getters and setters below expect the
      /// attributes they read, such as "name" and "type", to be present.
      /// </summary>
      internal DataColumn( XElement schema )
      {
         if( schema == null ) throw new ArgumentNullException("schema");
         _schema = schema;
         InitializeDataGridTextColumn();
      }
      #endregion Public constructor

      #region Public properties
      /// <summary>
      /// Gets or sets a value that indicates whether null values are allowed in this column.
      /// </summary>
      public bool AllowDBNull
      {
         get
         {
            // A missing minOccurs means nulls are not allowed; only "0" allows them.
            XAttribute minOccurs = _schema.Attribute( "minOccurs" );
            if( minOccurs == null )
               return false;
            else
               return (_schema.Attribute( "minOccurs" ).Value == "0");
         }

         set
         {
            // A wrapped schema may lack minOccurs, as a server's required column does; it is added
            // then.
            if( value )
               _schema.SetAttributeValue( "minOccurs", "0" );
            else
               _schema.SetAttributeValue( "minOccurs", "1" );
         }
      }

     /// <summary>
     /// Gets or sets the caption for the column.
     /// </summary>
     public string Caption
     {
        get 
        {
           XAttribute caption = _schema.Attribute( msdata + "Caption" );
           if( caption == null )
              return null;
           else
              return caption.Value;
        }

        set 
        {
           // Null or empty is ignored, so the caption cannot be cleared through this setter.
           if( !string.IsNullOrEmpty( value ) )
           {
              XAttribute caption = _schema.Attribute( msdata + "Caption" );
              if( caption == null )
                 _schema.Add( new XAttribute( msdata + "Caption", value ) );
              else
                 _schema.Attribute( msdata + "Caption" ).Value = value;
           }
        }
     }

      /// <summary>
      /// Gets or sets the name of the DataColumn.
      /// </summary>
      /// <exception cref="ArgumentNullException">value parameter is either a null or empty string.</exception>
      public string ColumnName
      {
         get
         {
            return _schema.Attribute( "name" ).Value;
         }

         set
         {
            if( string.IsNullOrEmpty( value ) ) throw new ArgumentNullException( "value" );
            RenameSchema( value );
         }
      }

      /// <summary>
      /// Gets or sets and instance of DataGridTextColumn which represents either the Cell Editor.
      /// </summary>
      /// <exception cref="ArgumentNullException">value parameter is a null reference.</exception>
      public DataGridTextColumn DataGridTextColumn
      {
         get { return _dataGridTextColumn; }

         set
         {
            if( value == null ) throw new ArgumentNullException( "value" );
            _dataGridTextColumn = value;
         }
      }

      /// <summary>
      /// Gets or sets the type of data stored in the column.
      /// </summary>
      public Type DataType
      {
         get
         {
            string dataType = _schema.Attribute( "type" ).Value;
            // Drops the three-character prefix, e.g. "xs:int" gives "int"; a type shorter than
            // three characters throws.
            switch( dataType.Substring( 3 ) )
            {
               case "bool":
                  return Type.GetType( "System.Boolean" );
               case "byte":
                  return Type.GetType( "System.Byte" );
               case "char":
                  return Type.GetType( "System.Char" );
               case "double":
                  return Type.GetType( "System.Double" );
               case "decimal":
                  return Type.GetType( "System.Decimal" );
               case "float":
                  return Type.GetType( "System.Single" );
               case "sbyte":
                  return Type.GetType( "System.SByte" );
               case "ushort":
                  return Type.GetType( "System.UInt16" );
               case "uint":
                  return Type.GetType( "System.UInt32" );
               case "ulong":
                  return Type.GetType( "System.UInt64" );
               case "base64Binary":
                  return Type.GetType( "System.Byte[]" );
               case "int":
                  return Type.GetType( "System.Int32" );
               case "long":
                  return Type.GetType( "System.Int64" );
               case "short":
                  return Type.GetType( "System.Int16" );
               case "string":
                  return Type.GetType( "System.String" );
               case "unsignedByte":
                  return typeof( byte );
               default:
                  // Capitalises the first letter after the prefix, e.g. "xs:boolean" gives
                  // "System.Boolean" and "xs:dateTime" gives "System.DateTime"; a name with no
                  // matching type throws.
                  string typeName = "System." + dataType.Substring( 3, 1 ).ToUpper( System.Globalization.CultureInfo.InvariantCulture ) + dataType.Substring( 4 );
                  Type type = Type.GetType( typeName );
                  if( type == null )
                     throw new InvalidOperationException( "Cannot find type for type name: " + typeName );
                  else
                     return type;
            }
         }

         set
         {
            ChangeType( value );
         }
      }

      /// <summary>
      /// Gets or sets the value automatically assigned to the column when a new row is added.
      /// </summary>
      public string DefaultValue
      {
         get
         {
            XAttribute defaultValue = _schema.Attribute( "default" );
            if( defaultValue == null )
               return null;
            else
            {
               if( string.IsNullOrEmpty( _schema.Attribute( "default" ).Value ) )
                  return null;
               else
                  return _schema.Attribute( "default" ).Value;
            }
         }

         set
         {
            XAttribute defaultValue;
            // Goes through the getter, which treats an empty attribute as no default.
            if( DefaultValue == null )
            {
               // Null or empty when no default exists does nothing; when one exists, the attribute
               // is removed instead.
               if( string.IsNullOrEmpty( value ) )
                  return;
               // A wrapped schema may hold an empty default attribute, which is set in place.
               _schema.SetAttributeValue( "default", value );
            }
            else
            {
               if( string.IsNullOrEmpty( value ) )
               {
                  defaultValue = _schema.Attribute( "default" );
                  defaultValue.Remove();
               }
               else
               {
                  _schema.Attribute( "default" ).Value = value;
               }
            }
         }
      }

      /// <summary>
      /// Gets the position of the DataColumn in the DataColumnCollection.
      /// </summary>
      internal int Index
      {
         get {return _index;}
         set {_index = value;}
      }

      /// <summary>
      /// Gets or sets the null value to be displayed in the Cell when the _dataRow.ItemArray[columnIndex].FieldValue is null.
      /// </summary>
      public string NullValue
      {
         get { return _nullValue; }
         // Kept in a field rather than the schema, yet still reported through SchemaChanged as
         // "NullValue".
         set
         {
            _nullValue = value;
            OnSchemaChanged( "NullValue", _nullValue );
         }
      }

      internal XElement Schema { get { return _schema; } }
      #endregion Public properties

      #region Public methods
      private void ChangeType( Type dataType )
      {
         // The event is raised before the schema changes and before the type is checked, so
         // handlers see the old type and are told even when the type then throws.
         OnSchemaChanged( "ChangeType", dataType.FullName );
         // Only these ten types can be set; the getter also maps names such as "xs:char" or
         // "xs:float", which this switch rejects.
         switch( dataType.FullName )
         {
            case "System.Boolean":
               _schema.Attribute( "type" ).Value = "xs:boolean";
               break;
            case "System.Byte":
               _schema.Attribute( "type" ).Value = "xs:unsignedByte";
               break;
            case "System.Byte[]":
               _schema.Attribute( "type" ).Value = "xs:base64Binary";
               break;
            case "System.DateTime":
               _schema.Attribute( "type" ).Value = "xs:dateTime";
               break;
            case "System.Decimal":
               _schema.Attribute( "type" ).Value = "xs:decimal";
               break;
            case "System.Double":
               _schema.Attribute( "type" ).Value = "xs:double";
               break;
            case "System.Int16":
               _schema.Attribute( "type" ).Value = "xs:short";
               break;
            case "System.Int32":
               _schema.Attribute( "type" ).Value = "xs:int";
               break;
            case "System.Int64":
               _schema.Attribute( "type" ).Value = "xs:long";
               break;
            case "System.String":
               _schema.Attribute( "type" ).Value = "xs:string";
               break;
            default:
               throw new InvalidOperationException( "Unrecognized type name: " + dataType.FullName );
         }
      }

      /// <summary>
      /// Starts from the default constructor, so the copy gets a fresh schema and grid column;
      /// Caption and grid column settings are not copied, nor are event handlers.
      /// </summary>
      internal DataColumn Clone()
      {
         return new DataColumn()
         {
            AllowDBNull = this.AllowDBNull,
            ColumnName = this.ColumnName,
            DataType = this.DataType,
            DefaultValue = this.DefaultValue,
            NullValue = this.NullValue
         };
      }
      #endregion Public methods

      #region Private methods
      private void CreateSchema()
      {
         // Name and type start empty; minOccurs "0" means new columns allow nulls.
         _schema = new XElement( xs + "element" );
         _schema.Add( new XAttribute( "name", string.Empty ) );
         _schema.Add( new XAttribute( "type", string.Empty ) );
         _schema.Add( new XAttribute( "minOccurs", "0" ) );
      }

      private void InitializeDataGridTextColumn()
      {
         _dataGridTextColumn = new DataGridTextColumn();
         // The binding has no path set.
         _dataGridTextColumn.Binding = new System.Windows.Data.Binding();
         _dataGridTextColumn.FontSize = 11;
      }

      private void OnSchemaChanged( string command, string proposedValue )
      {
         // Event data is built only when a handler is attached.
         if( SchemaChanged != null )
         {
            DataSetEventArgs dataSetEventArgs = new DataSetEventArgs();
            dataSetEventArgs.Command = command;
            dataSetEventArgs.Column = this;
            dataSetEventArgs.ProposedValue = proposedValue;
            SchemaChanged( this, dataSetEventArgs );
         }
      }

      private void RenameSchema( string dataColumnName )
      {
         _schema.Attribute( "name" ).Value = dataColumnName;
      }
      #endregion Private methods
   }
}
