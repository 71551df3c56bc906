/*
 * Names a table and one or more of its columns where an entity member is stored.
 */
using System.Collections.Generic;

namespace LORVETRO.Architecture.Entities
{
    public struct StorageInfo
    {
        readonly string tableName;
        readonly List<string> columnNames;

        public StorageInfo(string tableName, params string[] columnNames)
        {
            this.tableName = tableName;
            // Copies the params array, so later changes to the caller's array don't show through.
            this.columnNames = new List<string>(columnNames);
        }

        public string TableName
        {
            get { return tableName; }
        }

        /// <summary>
        /// First column, or null when none were given; ToString then prints its placeholder text.
        /// </summary>
        public string ColumnName
        {
            get { return (columnNames.Count > 0) ? columnNames[0] : null; }
        }

        public IEnumerable<string> ColumnNames
        {
            get { return this.columnNames; }
        }

        public override string ToString()
        {
            return tableName + "." + (ColumnName ?? "MULTIPLE COLUMNS");
        }
    }
}
