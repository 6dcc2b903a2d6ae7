/*
 * Reads the schema of a SQL Server database over a connection that must already be open, by
 * querying INFORMATION_SCHEMA: tables with their columns and constraints, views with their
 * columns, and the bare names of stored procedures and functions. Names rejected by an exclusion
 * filter are skipped. Each kind of list round-trips through XML as a group element holding Entity
 * children, so a saved snapshot can be read back into the same set types. DataStructureHelper
 * compares an expected set, such as one read from XML, with a set retrieved from the database, and
 * appends mismatch and deprecated-name reports to a caller-supplied StringBuilder. Table and view
 * sets use SqlInfo's case-insensitive equality, while procedure and function names are plain
 * case-sensitive string sets.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using System.Linq;

namespace telneno
{
    /// <summary>
    /// Static entry points for reading, serializing and comparing schema snapshots, plus nested
    /// model classes; it holds no instance state.
    /// </summary>
    public class SqlDatabaseInfoHelper
    {

        /// <summary>
        /// Element names for the four group nodes the Serialize*List methods create; callers can
        /// use them to find those nodes again before calling the matching Deserialize*List.
        /// </summary>
        public static readonly string TABLES_GROUP = "Tables";
        public static readonly string VIEWS_GROUP = "Views";
        public static readonly string STORED_PROCEDURES_GROUP = "StoredProcs";
        public static readonly string FUNCTIONS_GROUP = "Functions";

        /// <summary>
        /// Element and attribute names shared by all serialize and deserialize paths, so the writer
        /// and the reader agree on the XML shape: &lt;Entity Name=".."&gt;&lt;Columns Name=".."
        /// Type=".."/&gt;&lt;Constraint Name=".." Type=".."/&gt;&lt;/Entity&gt;.
        /// </summary>
        private static readonly string ENTITY_TAG = "Entity";
        private static readonly string NAME_TAG = "Name";
        private static readonly string TYPE_TAG = "Type";
        private static readonly string COLUMNS_TAG = "Columns";
        private static readonly string CONSTRAINT_TAG = "Constraint";

        /// <summary>
        /// Named schema object with a set of typed columns; two instances are equal when their
        /// names match without regard to case and their column sets hold the same name/type pairs.
        /// </summary>
        public abstract class SqlInfo
        {
            public string EntityName { get; set; }
            /// <summary>
            /// Starts as an empty set; the Get*List methods replace it, and Deserialize refills it
            /// in place.
            /// </summary>
            public HashSet<SqlColumn> ColumnNames { get; set; } = new HashSet<SqlColumn>();

            /// <summary>
            /// Column name with its data type name; equality ignores case in both fields, and the
            /// hash uses only the name, which stays consistent because equal columns always have
            /// equal names.
            /// </summary>
            public class SqlColumn
            {
                public string ColumnName { get; set; }
                public string ColumnDataTypeName { get; set; }

                /// <summary>
                /// Builds a detached Columns element carrying Name and Type attributes; the caller
                /// appends it to an Entity node.
                /// </summary>
                public XmlNode Serialize(XmlDocument oDoc)
                {
                    XmlElement oNode = oDoc.CreateElement(SqlDatabaseInfoHelper.COLUMNS_TAG);
                    XmlAttribute oName = oDoc.CreateAttribute(SqlDatabaseInfoHelper.NAME_TAG);
                    oName.Value = ColumnName;
                    XmlAttribute oType = oDoc.CreateAttribute(SqlDatabaseInfoHelper.TYPE_TAG);
                    oType.Value = ColumnDataTypeName;

                    oNode.Attributes.Append(oName);
                    oNode.Attributes.Append(oType);

                    return oNode;
                }

                /// <summary>
                /// Copies Name and Type from the element's attributes; an attribute that is absent
                /// leaves the matching property as it was.
                /// </summary>
                public void Deserialize(XmlNode oNode)
                {
                    XmlAttribute oName = oNode.Attributes[SqlDatabaseInfoHelper.NAME_TAG];
                    if (oName != null)
                    {
                        this.ColumnName = oName.Value;
                    }
                    XmlAttribute oType = oNode.Attributes[SqlDatabaseInfoHelper.TYPE_TAG];
                    if (oType != null)
                    {
                        this.ColumnDataTypeName = oType.Value;
                    }
                }

                /// <summary>
                /// Casts without a type check, so the argument is expected to be a SqlColumn; both
                /// comparisons use InvariantCultureIgnoreCase, so "ID"/"INT" equals "id"/"int".
                /// </summary>
                override public bool Equals(object oObj)
                {
                    SqlDatabaseInfoHelper.SqlInfo.SqlColumn otherObj = (SqlDatabaseInfoHelper.SqlInfo.SqlColumn)oObj;
                    return this.ColumnName.Equals(otherObj.ColumnName, StringComparison.InvariantCultureIgnoreCase) &&
                        this.ColumnDataTypeName.Equals(otherObj.ColumnDataTypeName, StringComparison.InvariantCultureIgnoreCase);
                }

                public static bool operator ==(SqlDatabaseInfoHelper.SqlInfo.SqlColumn oInfo1, SqlDatabaseInfoHelper.SqlInfo.SqlColumn oInfo2)
                {
                    return oInfo1.Equals(oInfo2);
                }

                public static bool operator !=(SqlDatabaseInfoHelper.SqlInfo.SqlColumn oInfo1, SqlDatabaseInfoHelper.SqlInfo.SqlColumn oInfo2)
                {
                    return !oInfo1.Equals(oInfo2);
                }

                /// <summary>
                /// Hashes the name alone, so columns with the same name but different types fall in
                /// the same bucket and are then told apart by Equals.
                /// </summary>
                override public int GetHashCode()
                {
                    return StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.ColumnName);
                }

                override public string ToString()
                {
                    return this.ColumnName;
                }
            }

            /// <summary>
            /// Writes an Entity element with the name attribute and one Columns child per column;
            /// column order follows HashSet enumeration, not database order.
            /// </summary>
            public virtual XmlNode Serialize(XmlDocument oDoc)
            {
                XmlNode oNode = oDoc.CreateElement(SqlDatabaseInfoHelper.ENTITY_TAG);
                XmlAttribute oName = oDoc.CreateAttribute(SqlDatabaseInfoHelper.NAME_TAG);
                oName.Value = this.EntityName;
                oNode.Attributes.Append(oName);

                foreach (SqlDatabaseInfoHelper.SqlInfo.SqlColumn cColumn in ColumnNames)
                {
                    oNode.AppendChild(cColumn.Serialize(oDoc));
                }
                return oNode;
            }

            /// <summary>
            /// Reads the name, then rebuilds the column set from Columns children only, so
            /// Constraint or other children are left to overrides such as SqlTableInfo.
            /// </summary>
            public virtual void Deserialize(XmlNode oNode)
            {
                XmlAttribute oName = oNode.Attributes[SqlDatabaseInfoHelper.NAME_TAG];
                if (oName != null)
                {
                    this.EntityName = oName.Value;
                }

                if (this.ColumnNames == null)
                {
                    this.ColumnNames = (new HashSet<SqlDatabaseInfoHelper.SqlInfo.SqlColumn>());
                }
                // Clearing first makes the result depend only on this node, even when the instance
                // already held columns.
                this.ColumnNames.Clear();

                foreach (XmlNode oChildNode in oNode.ChildNodes)
                {
                    if (oChildNode.Name == SqlDatabaseInfoHelper.COLUMNS_TAG)
                    {
                        SqlDatabaseInfoHelper.SqlInfo.SqlColumn cColumnInfo = new SqlDatabaseInfoHelper.SqlInfo.SqlColumn();
                        cColumnInfo.Deserialize(oChildNode);
                        this.ColumnNames.Add(cColumnInfo);
                    }
                }
            }

            /// <summary>
            /// Null returns false; any other argument is cast to SqlInfo, and the two instances are
            /// equal only when names match without case and the column sets hold the same pairs.
            /// </summary>
            override public bool Equals(object oObj)
            {
                if (oObj == null)
                {
                    return false;
                }

                SqlInfo oOtherInfo = (SqlInfo)oObj;
                // Equal counts plus an empty Except together prove set equality; for example
                // {a:int, b:int} against {a:int, b:bigint} has counts 2 and 2, but Except yields
                // b:int, so the result is false.
                return this.EntityName.Equals(oOtherInfo.EntityName, StringComparison.InvariantCultureIgnoreCase) &&
                    this.ColumnNames.Count == oOtherInfo.ColumnNames.Count &&
                    this.ColumnNames.Except(oOtherInfo.ColumnNames).Count() == 0;
            }

            /// <summary>
            /// Two nulls are equal, one null is unequal, and otherwise Equals decides; the object
            /// casts keep this check from calling the operator again.
            /// </summary>
            public static bool operator ==(SqlDatabaseInfoHelper.SqlInfo oInfo1, SqlDatabaseInfoHelper.SqlInfo oInfo2)
            {
                return ((object)oInfo1 == null && (object)oInfo2 == null) ||
                    ((object)oInfo1 != null && (object)oInfo2 != null && oInfo1.Equals(oInfo2));
            }

            /// <summary>
            /// Negates both of the == cases, so it returns true exactly when == would return false.
            /// </summary>
            public static bool operator !=(SqlDatabaseInfoHelper.SqlInfo oInfo1, SqlDatabaseInfoHelper.SqlInfo oInfo2)
            {
                return !((object)oInfo1 == null && (object)oInfo2 == null) &&
                    !((object)oInfo1 != null && (object)oInfo2 != null && oInfo1.Equals(oInfo2));
            }

            /// <summary>
            /// Name-only hash, which is why the Get*List methods can fill in ColumnNames after an
            /// entity is already in a HashSet without moving it to another bucket.
            /// </summary>
            override public int GetHashCode()
            {
                return StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.EntityName);
            }

            override public string ToString()
            {
                return this.EntityName;
            }

            /// <summary>
            /// Builds a text table with this entity's name on the first line, then one row per
            /// column name, sorted. Each row shows this entity's type under sFromTxt and oCompare's
            /// type under sToTxt, with an empty cell where a side lacks that column. Passing null
            /// for oCompare leaves the second column empty.
            /// </summary>
            public string GetDiff(SqlDatabaseInfoHelper.SqlInfo oCompare, string sFromTxt, string sToTxt)
            {
                StringBuilder oSb = new StringBuilder();
                oSb.AppendLine(string.Format("{0} ", this.ToString()));


                // Column name maps to { type here, type in oCompare }. SortedDictionary orders the
                // rows by name with the default string comparer.
                SortedDictionary<string, string[]> oDicColumns = new SortedDictionary<string, string[]>();
                foreach (SqlDatabaseInfoHelper.SqlInfo.SqlColumn cColumn in this.ColumnNames)
                {
                    oDicColumns.Add(cColumn.ColumnName, new string[] { cColumn.ColumnDataTypeName, string.Empty } );
                }
                if (oCompare != null)
                {
                    foreach (SqlDatabaseInfoHelper.SqlInfo.SqlColumn cColumn in oCompare.ColumnNames)
                    {
                        if (!oDicColumns.ContainsKey(cColumn.ColumnName))
                        {
                            oDicColumns.Add(cColumn.ColumnName, new string[] { string.Empty, string.Empty });
                        }
                        // For example, if this entity has Id:int and oCompare has Id:bigint and
                        // Name:nvarchar, the rows become Id -> {int, bigint} and Name -> {"",
                        // nvarchar}.
                        oDicColumns[cColumn.ColumnName][1] = cColumn.ColumnDataTypeName;
                    }
                }


                // The width specifiers right-align each cell: 40 characters for the name, 20 for
                // each type.
                oSb.AppendLine(string.Format("-{0,40}:{1,20}{2,20}", "Columns", sFromTxt, sToTxt));
                foreach (KeyValuePair<string, string[]> oKeyValue in oDicColumns)
                {
                    oSb.AppendLine(string.Format("-{0,40}:{1,20}{2,20}", oKeyValue.Key, oKeyValue.Value[0], oKeyValue.Value[1]));
                }

                return oSb.ToString();
            }
        }

        /// <summary>
        /// Table snapshot that adds named constraints to the base name-and-columns model; equality
        /// and hashing still come from SqlInfo, so constraints play no part in comparisons.
        /// </summary>
        public class SqlTableInfo : SqlDatabaseInfoHelper.SqlInfo
        {
            /// <summary>
            /// Constraint name maps to its constraint type; it is set by GetTablesList or
            /// Deserialize and is null on a freshly constructed instance.
            /// </summary>
            public Dictionary<string, string> ConstraintList { get; set; }

            /// <summary>
            /// Appends one Constraint element per entry after the Columns children that the base
            /// method writes.
            /// </summary>
            override public XmlNode Serialize(XmlDocument oDoc)
            {
                XmlNode oBaseNode = base.Serialize(oDoc);
                foreach (KeyValuePair<String, String> oKeyValue in ConstraintList)
                {
                    XmlNode oNode = oDoc.CreateElement(SqlDatabaseInfoHelper.CONSTRAINT_TAG);
                    XmlAttribute oName = oDoc.CreateAttribute(SqlDatabaseInfoHelper.NAME_TAG);
                    oName.Value = oKeyValue.Key;
                    oNode.Attributes.Append(oName);
                    XmlAttribute oType = oDoc.CreateAttribute(SqlDatabaseInfoHelper.TYPE_TAG);
                    oType.Value = oKeyValue.Value;
                    oNode.Attributes.Append(oType);
                    oBaseNode.AppendChild(oNode);
                }
                return oBaseNode;
            }

            /// <summary>
            /// The base call restores the name and columns; this override then rebuilds the
            /// constraints from Constraint children of the same node.
            /// </summary>
            override public void Deserialize(XmlNode oNode)
            {
                base.Deserialize(oNode);

                if (ConstraintList == null)
                {
                    ConstraintList = new Dictionary<string, string>();
                }
                ConstraintList.Clear();

                foreach (XmlNode oChildNode in oNode.ChildNodes)
                {
                    if (oChildNode.Name == SqlDatabaseInfoHelper.CONSTRAINT_TAG)
                    {
                        string sConstraintName = string.Empty;
                        string sConstraintType = string.Empty;

                        XmlAttribute oName = oChildNode.Attributes[SqlDatabaseInfoHelper.NAME_TAG];
                        if (oName != null)
                        {
                            sConstraintName = oName.Value;
                        }
                        XmlAttribute oType = oChildNode.Attributes[SqlDatabaseInfoHelper.TYPE_TAG];
                        if (oType != null)
                        {
                            sConstraintType = oType.Value;
                        }
                        // A missing Name or Type attribute stores an empty string; a second
                        // constraint with the same name makes Dictionary.Add throw.
                        ConstraintList.Add(sConstraintName, sConstraintType);
                    }
                }
            }
        }

        /// <summary>
        /// View snapshot, which carries only the base name and columns.
        /// </summary>
        public class SqlViewInfo : SqlDatabaseInfoHelper.SqlInfo
        {

        }

        /// <summary>
        /// Wraps a database name in square brackets for use as the first part of a three-part name
        /// in the queries below.
        /// </summary>
        private static string QuoteDatabaseName(string sDatabaseName)
        {
            // Null or empty input is returned unchanged, and so is a name already wrapped in
            // brackets.
            if (string.IsNullOrEmpty(sDatabaseName) ||
                (sDatabaseName.StartsWith("[") && sDatabaseName.EndsWith("]")))
            {
                return sDatabaseName;
            }
            // Doubles each closing bracket, so for example my]db becomes [my]]db].
            return "[" + sDatabaseName.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Loads every base table that the filter does not exclude, then runs two more queries per
        /// table to fill in its columns and constraints.
        /// </summary>
        public static HashSet<SqlTableInfo> GetTablesList(ExclusionFilterHelper oExclusionFilter,
            SqlConnection oConnection, string sDatabaseName)
        {

            // The connection is not opened here; any other state is rejected with an exception
            // that names it.
            if (oConnection.State != System.Data.ConnectionState.Open)
            {
                throw new Exception(string.Format("SqlConnection is in state {0}", oConnection.State.ToString()));
            }

            HashSet<SqlTableInfo> cTablesHashList = new HashSet<SqlTableInfo>();
            // The first query only collects names, and its reader is disposed before the per-table
            // loop begins; a SqlConnection without multiple active result sets allows only one
            // open reader at a time.
            using (SqlCommand oCommand = new SqlCommand(string.Format("SELECT TABLE_NAME FROM {0}.INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'", QuoteDatabaseName(sDatabaseName)), oConnection))
            {
                using (SqlDataReader oReader = oCommand.ExecuteReader())
                {
                    while (oReader.Read())
                    {
                        // Names for which the filter returns true are dropped before any column or
                        // constraint query runs for them.
                        if (oExclusionFilter.ShouldBeExcluded(oReader[0].ToString()))
                        {
                            continue;
                        }
                        // At this point ColumnNames is empty, so a second row whose name differs
                        // only in case counts as equal and Add ignores it.
                        cTablesHashList.Add(
                            new SqlDatabaseInfoHelper.SqlTableInfo()
                            {
                                EntityName = oReader[0].ToString()
                            });
                    }
                }
            }

            // Each table gets its own column and constraint queries; the table name is passed as a
            // parameter, while the database name is formatted into the text after
            // QuoteDatabaseName.
            foreach (SqlDatabaseInfoHelper.SqlTableInfo oTableInfo in cTablesHashList)
            {
                using (SqlCommand oCommand = new SqlCommand(string.Format("SELECT COLUMN_NAME, DATA_TYPE FROM {0}.INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName", QuoteDatabaseName(sDatabaseName)), oConnection))
                {
                    oCommand.Parameters.AddWithValue("@TableName", oTableInfo.EntityName);
                    using (SqlDataReader oReader = oCommand.ExecuteReader())
                    {
                        // Replaces the initial empty set with a new one, and fills it with each
                        // row's COLUMN_NAME and DATA_TYPE.
                        oTableInfo.ColumnNames = new HashSet<SqlInfo.SqlColumn>();
                        while (oReader.Read())
                        {
                            oTableInfo.ColumnNames.Add(new SqlInfo.SqlColumn()
                            {
                                ColumnName = oReader[0].ToString(),
                                ColumnDataTypeName = oReader[1].ToString()
                            });
                        }
                    }
                }

                using (SqlCommand oCommand = new SqlCommand(string.Format("SELECT CONSTRAINT_NAME, CONSTRAINT_TYPE FROM {0}.INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE TABLE_NAME=@TableName", QuoteDatabaseName(sDatabaseName)), oConnection))
                {
                    oCommand.Parameters.AddWithValue("@TableName", oTableInfo.EntityName);
                    using (SqlDataReader oReader = oCommand.ExecuteReader())
                    {
                        oTableInfo.ConstraintList = new Dictionary<String, String>();

                        while (oReader.Read())
                        {
                            // A repeated constraint name in the results makes Dictionary.Add
                            // throw.
                            oTableInfo.ConstraintList.Add(oReader[0].ToString(), oReader[1].ToString());
                        }
                    }
                }
            }

            return cTablesHashList;
        }

        /// <summary>
        /// Wraps each table's Entity element under a single Tables element; the order follows set
        /// enumeration.
        /// </summary>
        public static XmlNode SerializeTableList(XmlDocument oDoc, HashSet<SqlTableInfo> cTablesHashList)
        {
            XmlNode oNode = oDoc.CreateElement(SqlDatabaseInfoHelper.TABLES_GROUP);
            foreach (SqlTableInfo cTableInfo in cTablesHashList)
            {
                XmlNode oChild = cTableInfo.Serialize(oDoc);
                oNode.AppendChild(oChild);
            }
            return oNode;
        }

        /// <summary>
        /// Treats each child of the given node as a table Entity element without checking its
        /// element name, and reads its columns and constraints.
        /// </summary>
        public static HashSet<SqlTableInfo> DeserializeTableList(XmlNode oTablesNode)
        {
            HashSet<SqlTableInfo> cTablesList = new HashSet<SqlTableInfo>();
            // Entries that are equal by name and columns collapse into one, since the result is a
            // HashSet.
            foreach (XmlNode oChildNode in oTablesNode.ChildNodes)
            {
                SqlTableInfo cTableInfo = new SqlTableInfo();
                cTableInfo.Deserialize(oChildNode);
                cTablesList.Add(cTableInfo);
            }
            return cTablesList;
        }

        /// <summary>
        /// Does the same as GetTablesList, but for rows whose TABLE_TYPE is VIEW, and reads only
        /// columns, not constraints.
        /// </summary>
        public static HashSet<SqlViewInfo> GetViewList(ExclusionFilterHelper oExclusionFilter,
            SqlConnection oConnection, string sDatabaseName)
        {
            if (oConnection.State != System.Data.ConnectionState.Open)
            {
                throw new Exception(string.Format("SqlConnection is in state {0}", oConnection.State.ToString()));
            }

            HashSet<SqlViewInfo> cViewsHashList = new HashSet<SqlViewInfo>();
            // This reader is closed before the per-view column queries reuse the connection.
            using (SqlCommand oCommand = new SqlCommand(string.Format("SELECT TABLE_NAME FROM {0}.INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'VIEW'", QuoteDatabaseName(sDatabaseName)), oConnection))
            {
                using (SqlDataReader oReader = oCommand.ExecuteReader())
                {
                    while (oReader.Read())
                    {
                        if (oExclusionFilter.ShouldBeExcluded(oReader[0].ToString()))
                        {
                            continue;
                        }
                        cViewsHashList.Add(
                            new SqlDatabaseInfoHelper.SqlViewInfo()
                            {
                                EntityName = oReader[0].ToString()
                            });
                    }
                }
            }

            // Fills each view's columns with one parameterized query per view.
            foreach (SqlDatabaseInfoHelper.SqlViewInfo oViewInfo in cViewsHashList)
            {
                using (SqlCommand oCommand = new SqlCommand(string.Format("SELECT COLUMN_NAME, DATA_TYPE FROM {0}.INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName", QuoteDatabaseName(sDatabaseName)), oConnection))
                {
                    oCommand.Parameters.AddWithValue("@TableName", oViewInfo.EntityName);
                    using (SqlDataReader oReader = oCommand.ExecuteReader())
                    {
                        oViewInfo.ColumnNames = new HashSet<SqlInfo.SqlColumn>();
                        while (oReader.Read())
                        {
                            oViewInfo.ColumnNames.Add(new SqlInfo.SqlColumn()
                            {
                                ColumnName = oReader[0].ToString(),
                                ColumnDataTypeName = oReader[1].ToString()
                            });
                        }
                    }
                }
            }

            return cViewsHashList;
        }

        public static XmlNode SerializeViewList(XmlDocument oDoc, HashSet<SqlViewInfo> cViewsHashList)
        {
            XmlNode oNode = oDoc.CreateElement(SqlDatabaseInfoHelper.VIEWS_GROUP);
            foreach (SqlViewInfo cViewInfo in cViewsHashList)
            {
                XmlNode oChild = cViewInfo.Serialize(oDoc);
                oNode.AppendChild(oChild);
            }
            return oNode;
        }

        public static HashSet<SqlViewInfo> DeserializeViewList(XmlNode oViewsNode)
        {
            HashSet<SqlViewInfo> cViewsList = new HashSet<SqlViewInfo>();
            foreach (XmlNode oChildNode in oViewsNode.ChildNodes)
            {
                SqlViewInfo cTableInfo = new SqlViewInfo();
                cTableInfo.Deserialize(oChildNode);
                cViewsList.Add(cTableInfo);
            }
            return cViewsList;
        }

        /// <summary>
        /// Returns the names of stored procedures that the filter does not exclude; these are plain
        /// strings, so they carry no column data.
        /// </summary>
        public static HashSet<string> GetStoredProcList(ExclusionFilterHelper oExclusionFilter,
            SqlConnection oConnection, string sDatabaseName)
        {
            if (oConnection.State != System.Data.ConnectionState.Open)
            {
                throw new Exception(string.Format("SqlConnection is in state {0}", oConnection.State.ToString()));
            }

            HashSet<string> cStoredProcsHashList = new HashSet<string>();
            // Selects only ROUTINE_NAME, so the names are all that is kept.
            using (SqlCommand oCommand = new SqlCommand(string.Format("SELECT ROUTINE_NAME FROM {0}.information_schema.routines WHERE ROUTINE_TYPE = 'PROCEDURE'", QuoteDatabaseName(sDatabaseName)), oConnection))
            {
                using (SqlDataReader oReader = oCommand.ExecuteReader())
                {
                    while (oReader.Read())
                    {
                        if (oExclusionFilter.ShouldBeExcluded(oReader[0].ToString()))
                        {
                            continue;
                        }
                        // A HashSet<string> compares by ordinal, with case, so two names that
                        // differ only in case both stay.
                        cStoredProcsHashList.Add(oReader[0].ToString());
                    }
                }
            }
            return cStoredProcsHashList;
        }


        /// <summary>
        /// Writes one Entity element with just a Name attribute per procedure, under a StoredProcs
        /// element.
        /// </summary>
        public static XmlNode SerializeStoredProcList(XmlDocument oDoc, HashSet<string> cStoredProcHashList)
        {
            XmlNode oBaseNode = oDoc.CreateElement(SqlDatabaseInfoHelper.STORED_PROCEDURES_GROUP);
            foreach (string sProcName in cStoredProcHashList)
            {
                XmlNode oNode = oDoc.CreateElement(SqlDatabaseInfoHelper.ENTITY_TAG);
                XmlAttribute oName = oDoc.CreateAttribute(SqlDatabaseInfoHelper.NAME_TAG);
                oName.Value = sProcName;
                oNode.Attributes.Append(oName);
                oBaseNode.AppendChild(oNode);
            }
            return oBaseNode;
        }

        /// <summary>
        /// Reads the Name attribute of each child node and skips children that have none.
        /// </summary>
        public static HashSet<string> DeserializeStoredProcList(XmlNode oProcsNode)
        {
            HashSet<string> cProcHashList = new HashSet<string>();
            foreach (XmlNode oChildNode in oProcsNode.ChildNodes)
            {
                XmlAttribute oName = oChildNode.Attributes[SqlDatabaseInfoHelper.NAME_TAG];
                if (oName != null)
                {
                    cProcHashList.Add(oName.Value);
                }
            }
            return cProcHashList;
        }

        /// <summary>
        /// Works like GetStoredProcList, but selects routines whose ROUTINE_TYPE is FUNCTION.
        /// </summary>
        public static HashSet<string> GetFunctionList(ExclusionFilterHelper oExclusionFilter,
            SqlConnection oConnection, string sDatabaseName)
        {
            if (oConnection.State != System.Data.ConnectionState.Open)
            {
                throw new Exception(string.Format("SqlConnection is in state {0}", oConnection.State.ToString()));
            }

            HashSet<string> cFunctionHashList = new HashSet<string>();
            using (SqlCommand oCommand = new SqlCommand(string.Format("SELECT ROUTINE_NAME FROM {0}.information_schema.routines WHERE ROUTINE_TYPE = 'FUNCTION'", QuoteDatabaseName(sDatabaseName)), oConnection))
            {
                using (SqlDataReader oReader = oCommand.ExecuteReader())
                {
                    while (oReader.Read())
                    {
                        if (oExclusionFilter.ShouldBeExcluded(oReader[0].ToString()))
                        {
                            continue;
                        }
                        cFunctionHashList.Add(oReader[0].ToString());
                    }
                }
            }
            return cFunctionHashList;
        }

        /// <summary>
        /// Uses the same Entity-with-Name shape as stored procedures, under a Functions element.
        /// </summary>
        public static XmlNode SerializeFunctionList(XmlDocument oDoc, HashSet<string> cFunctionHashList)
        {
            XmlNode oBaseNode = oDoc.CreateElement(SqlDatabaseInfoHelper.FUNCTIONS_GROUP);
            foreach (string sProcName in cFunctionHashList)
            {
                XmlNode oNode = oDoc.CreateElement(SqlDatabaseInfoHelper.ENTITY_TAG);
                XmlAttribute oName = oDoc.CreateAttribute(SqlDatabaseInfoHelper.NAME_TAG);
                oName.Value = sProcName;
                oNode.Attributes.Append(oName);
                oBaseNode.AppendChild(oNode);
            }
            return oBaseNode;
        }

        /// <summary>
        /// Reads the Name attribute of each child and skips children that have none; duplicate
        /// names collapse because the result is a set.
        /// </summary>
        public static HashSet<string> DeserializeFunctionList(XmlNode oFunctionsNode)
        {
            HashSet<string> cProcHashList = new HashSet<string>();
            foreach (XmlNode oChildNode in oFunctionsNode.ChildNodes)
            {
                XmlAttribute oName = oChildNode.Attributes[SqlDatabaseInfoHelper.NAME_TAG];
                if (oName != null)
                {
                    cProcHashList.Add(oName.Value);
                }
            }
            return cProcHashList;
        }


        /// <summary>
        /// Builds an exclusion filter from the Filter children of a configuration node; a null node
        /// gives a helper built from an empty filter list.
        /// </summary>
        public static ExclusionFilterHelper MakeFilterHelper(XmlNode oSectionNode)
        {
            List<ExclusionFilterHelper.Filter> cFilterList = new List<ExclusionFilterHelper.Filter>();
            if (oSectionNode != null)
            {
                foreach (XmlNode oNode in oSectionNode.ChildNodes)
                {
                    // The element name is matched without regard to case, but the attribute names
                    // in the switch below must match exactly.
                    if (oNode.Name.Equals("Filter", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Dictionary<ExclusionFilterHelper.FilterType, string> oDic = new Dictionary<ExclusionFilterHelper.FilterType, string>();
                        foreach (XmlAttribute oAttr in oNode.Attributes)
                        {
                            // Only StartWith, EndsWith and Contains are read; other attributes are
                            // ignored. For example, <Filter StartWith="tmp_" Contains="bak"/>
                            // produces {StartWith: "tmp_", Contains: "bak"}.
                            switch (oAttr.Name)
                            {
                                case "StartWith":
                                    oDic.Add(ExclusionFilterHelper.FilterType.StartWith, oAttr.Value);
                                    break;
                                case "EndsWith":
                                    oDic.Add(ExclusionFilterHelper.FilterType.EndsWith, oAttr.Value);
                                    break;
                                case "Contains":
                                    oDic.Add(ExclusionFilterHelper.FilterType.Contains, oAttr.Value);
                                    break;
                            }
                        }
                        // Each Filter element becomes one filter, even when none of its attributes
                        // were recognized and the dictionary is empty.
                        cFilterList.Add(ExclusionFilterHelper.GenerateFilter(oDic));
                    }
                }
            }

            return new ExclusionFilterHelper(cFilterList);
        }

        /// <summary>
        /// Compares expected and retrieved snapshots and writes human-readable differences into a
        /// shared StringBuilder.
        /// </summary>
        public class DataStructureHelper
        {
            /// <summary>
            /// For each expected entity, it looks for an equal one in cRetrievedEntity, which means
            /// the same name in any case and the same columns. Matches are removed from
            /// cRetrievedEntity, so the caller's set is changed and ends up holding only unmatched
            /// entries. Each expected entity without a match gets a column diff. The retrieved
            /// entities left at the end are reported as deprecated.
            /// </summary>
            public static void ProcessIntegrityValidation<T>(String sTypeName, HashSet<T> cExpectedEntity, HashSet<T> cRetrievedEntity,
                StringBuilder sErrorStructure) where T : SqlDatabaseInfoHelper.SqlInfo
            {
                HashSet<T> cIncompatibleEntity = new HashSet<T>();
                StringBuilder oStrBld = new StringBuilder();

                foreach (T oInfoEntity in cExpectedEntity)
                {
                    // This is a linear scan using SqlInfo.Equals rather than a HashSet lookup.
                    if (cRetrievedEntity.Where(delegate (T oTable)
                    { 
                        return oTable.Equals(oInfoEntity);
                    }
                    ).Count() == 0)
                    {
                        cIncompatibleEntity.Add(oInfoEntity);

                        // Looks for a retrieved entity with exactly the same name, compared by
                        // ordinal with case, to serve as the "Database" side of the diff.
                        T[] aoRes = cRetrievedEntity.Where(delegate (T oTable)
                            { 
                                return oTable.EntityName.Equals(oInfoEntity.EntityName);
                            }
                        ).ToArray();
                        oStrBld.AppendLine();
                        // If no entity has that exact name, the diff shows the expected columns
                        // with an empty Database column.
                        if (aoRes.Count() == 0)
                        {
                            oStrBld.AppendLine(oInfoEntity.GetDiff(null, "XML", "Database"));
                        }
                        else
                        {
                            oStrBld.AppendLine(oInfoEntity.GetDiff(aoRes.First(), "XML", "Database"));
                        }
                    }
                    else
                    {
                        // Removing the match leaves cRetrievedEntity holding only the entries that
                        // no expected entity matched.
                        cRetrievedEntity.Remove(oInfoEntity);
                    }
                }

                // Leftovers are retrieved entities whose name does not exactly match an expected
                // entity that was already reported as a mismatch. For example, with expected {A,
                // B(x:int)} and retrieved {A, B(x:bigint), C}, A is removed, B is reported as a
                // mismatch, and only C is reported as deprecated.
                IEnumerable<T> cLeftOverEntity = cRetrievedEntity.Where(delegate (T oMismatched)
                {
                    return !cIncompatibleEntity.Any(
                            delegate (T oEntity)
                            { return oEntity.ToString().Equals(oMismatched.ToString()); }
                            );
                });

                // The query is lazy, so it runs twice: once here for the count and once in the
                // Join.
                if (cLeftOverEntity.Count() > 0)
                {
                    sErrorStructure.Append(string.Format(">>>Deprecated {0}(s): {1} ", sTypeName,
                        string.Join(", ", cLeftOverEntity.Select(delegate (T oTable) { return oTable.ToString(); }))));
                }

                // Any mismatch text is appended after the deprecated list, which matches the order
                // callers see in sErrorStructure.
                if (oStrBld.Length > 0)
                {
                    sErrorStructure.Append(string.Format(">>>{0}(s) mismatch: {1}", sTypeName, oStrBld.ToString()));
                }
            }

            /// <summary>
            /// String counterpart of ProcessIntegrityValidation for procedure and function names.
            /// It matches by exact ordinal equality and also removes matched names from the
            /// caller's cRetrievedEntity.
            /// </summary>
            public static void ProcessIntegrityValidationString(String sTypeName, HashSet<String> cExpectedEntity, HashSet<String> cRetrievedEntity,
                StringBuilder sErrorStructure)
            {
                HashSet<String> cIncompatibleEntity = new HashSet<String>();
                StringBuilder oStrBld = new StringBuilder();

                foreach (string oInfoEntity in cExpectedEntity)
                {
                    // A name counts as found only when it is in the retrieved set with the same
                    // case.
                    if (cRetrievedEntity.Where(delegate (string oTable)
                    {
                        return oTable.Equals(oInfoEntity);
                    }
                    ).Count() == 0)
                    {
                        cIncompatibleEntity.Add(oInfoEntity);
                        // Missing names are listed one after another, each followed by a space,
                        // instead of as a column diff.
                        oStrBld.Append(string.Format("{0} ", oInfoEntity.ToString()));
                    }
                    else
                    {
                        // Matched names are removed, so only unmatched retrieved names stay for
                        // the deprecated report.
                        cRetrievedEntity.Remove(oInfoEntity);
                    }
                }

                // For example, expected {p1, p2} and retrieved {p1, p3} produce "p2 " as the
                // mismatch text and p3 as deprecated.
                IEnumerable<string> cLeftOverEntity = cRetrievedEntity.Where(delegate (string oMismatched)
                {
                    return !cIncompatibleEntity.Any(
                            delegate (string oEntity)
                            { return oEntity.ToString().Equals(oMismatched.ToString()); }
                            );
                });

                // Reports the leftover names as deprecated, joined by commas, before any mismatch
                // text.
                if (cLeftOverEntity.Count() > 0)
                {
                    sErrorStructure.Append(string.Format(">>>Deprecated {0}(s): {1} ", sTypeName,
                        string.Join(", ", cLeftOverEntity.Select(delegate (string oTable) { return oTable.ToString(); }))));
                }

                if (oStrBld.Length > 0)
                {
                    sErrorStructure.Append(string.Format(">>>{0}(s) mismatch: {1}", sTypeName, oStrBld.ToString()));
                }
            }
        }
    }
}
