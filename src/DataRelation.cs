/*
 * Describes a named relation between a parent and a child table through two column collections,
 * the primary key and the foreign key. The constructor requires a name and both key collections,
 * and rejects any that are null or empty. The table names are not set there and stay null until
 * assigned.
 */
namespace Silverlight
{
    using System;

    
    public class DataRelation
    {
        private string _childTableName;
        private DataColumnCollection _foreignKey;
        private string _parentTableName;
        private DataColumnCollection _primaryKey;
        private string _relationName;
        /// <summary>
        /// Throws ArgumentNullException even when a key collection is present but has zero columns,
        /// so every relation holds at least one column on each side.
        /// </summary>
        public DataRelation(string relationName, DataColumnCollection primaryKey, DataColumnCollection foreignKey)
        {
            if (string.IsNullOrEmpty(relationName))
            {
                throw new ArgumentNullException("relationName");
            }

            if (primaryKey == null || primaryKey.Count == 0)
            {
                throw new ArgumentNullException("primaryKey");
            }

            if (foreignKey == null || foreignKey.Count == 0)
            {
                throw new ArgumentNullException("foreignKey");
            }

            this._foreignKey = foreignKey;
            this._primaryKey = primaryKey;
            this._relationName = relationName;
        }
        public string ChildTableName
        {
            get
            {
                return this._childTableName;
            }

            set
            {
                this._childTableName = value;
            }
        }

        public DataColumnCollection ForeignKey
        {
            get
            {
                return this._foreignKey;
            }
        }

        public string ParentTableName
        {
            get
            {
                return this._parentTableName;
            }

            set
            {
                this._parentTableName = value;
            }
        }

        public DataColumnCollection PrimaryKey
        {
            get
            {
                return this._primaryKey;
            }
        }

        public string RelationName
        {
            get
            {
                return this._relationName;
            }

            // Keeps the constructor's rule that the name is never null or empty; the table name
            // setters have no such check.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value");
                }

                this._relationName = value;
            }
        }
    }
}
