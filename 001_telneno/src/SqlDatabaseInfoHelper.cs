/*
 * Reads schema metadata from a SQL Server database through INFORMATION_SCHEMA views, turns it into
 * XML and back, and compares what an XML snapshot expects with what the database returns. The
 * Get*List methods need a connection that is already open. They drop names matched by an exclusion
 * filter, which MakeFilterHelper builds from an XML section. The Serialize*List methods wrap
 * entities under a group element, and the matching Deserialize*List methods rebuild the same sets
 * from that element. DataStructureHelper compares an expected set with a retrieved set and appends
 * missing, mismatched and leftover entities to a StringBuilder that the caller shares across
 * calls.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml;
using System.Linq;
using System.Text;
using System;
using System.Data;

namespace telneno
{
    /// <summary>
    /// Static helper whose nested types describe tables and views, and whose static methods load,
    /// serialize, deserialize and compare them along with procedure and function names.
    /// </summary>
    public class SqlDatabaseInfoHelper
    {
        /// <summary>
        /// Element names of the four group nodes written by the Serialize*List methods; callers can
        /// use them to locate each section when reading a document back.
        /// </summary>
        public static readonly String TABLES_GROUP = "Tables";
        public static readonly String VIEWS_GROUP = "Views";
        public static readonly String STORED_PROCEDURES_GROUP = "StoredProcs";
        public static readonly String FUNCTIONS_GROUP = "Functions";

        /// <summary>
        /// Element and attribute names shared by every Serialize and Deserialize method here;
        /// renaming one changes the XML format and stops older files from being read back.
        /// </summary>
        private static readonly String ENTITY_TAG = "Entity";
        private static readonly String NAME_TAG = "Name";
        private static readonly String TYPE_TAG = "Type";
        private static readonly String COLUMNS_TAG = "Columns";
        private static readonly String CONSTRAINT_TAG = "Constraint";

        /// <summary>
        /// Base for tables and views: a name plus a set of typed columns, with XML round-tripping,
        /// value equality and a side-by-side column diff.
        /// </summary>
        public abstract class SqlInfo
        {
            /// <summary>
            /// One column, identified by its name and its data type name as read from
            /// INFORMATION_SCHEMA.COLUMNS.
            /// </summary>
            public class SqlColumn
            {
                public String ColumnName { get; set; }
                public String ColumnDataTypeName { get; set; }

                /// <summary>
                /// XML serialization from object
                /// </summary>
                /// <returns>New XmlNode with serialized object</returns>
                public XmlNode Serialize(XmlDocument oDoc)
                {
                    // Produces an element such as <Columns Name="Id" Type="int" />, one per
                    // column, appended under the entity element.
                    XmlElement oColumnNode = oDoc.CreateElement(COLUMNS_TAG);
                    XmlAttribute oNameAttribute = oDoc.CreateAttribute(NAME_TAG);
                    oNameAttribute.Value = ColumnName;
                    XmlAttribute oTypeAttribute = oDoc.CreateAttribute(TYPE_TAG);
                    oTypeAttribute.Value = ColumnDataTypeName;
                    oColumnNode.Attributes.Append(oNameAttribute);
                    oColumnNode.Attributes.Append(oTypeAttribute);

                    return oColumnNode;
                }

                /// <summary>
                /// XML deserialization into object
                /// </summary>
                /// <param name="oNode">XmlNode from which object will deserialize itself</param>
                public void Deserialize(XmlNode oNode)
                {
                    // A missing attribute leaves the matching property as it was, so a fresh
                    // SqlColumn keeps null there.
                    XmlAttribute oNameAttribute = oNode.Attributes[NAME_TAG];
                    if (oNameAttribute != null)
                    {
                        ColumnName = oNameAttribute.Value;
                    }

                    XmlAttribute oTypeAttribute = oNode.Attributes[TYPE_TAG];
                    if (oTypeAttribute != null)
                    {
                        ColumnDataTypeName = oTypeAttribute.Value;
                    }
                }

                /// <summary>
                /// Two columns are equal when both name and type match ignoring case, so "ID"/"INT"
                /// equals "Id"/"int".
                /// </summary>
                public override bool Equals(object oObj)
                {
                    SqlColumn oOtherColumn = (SqlColumn)oObj;

                    return (ColumnName.Equals(oOtherColumn.ColumnName, StringComparison.InvariantCultureIgnoreCase) &&
                            ColumnDataTypeName.Equals(oOtherColumn.ColumnDataTypeName, StringComparison.InvariantCultureIgnoreCase));
                }

                /// <summary>
                /// Delegates to Equals on the left operand, so the left side must be non-null.
                /// </summary>
                public static bool operator ==(SqlColumn oInfo1, SqlColumn oInfo2)
                {
                    return oInfo1.Equals(oInfo2);
                }

                public static bool operator !=(SqlColumn oInfo1, SqlColumn oInfo2)
                {
                    return !oInfo1.Equals(oInfo2);
                }

                /// <summary>
                /// Hashes only the name, ignoring case, which stays consistent with Equals because
                /// equal columns always have equal names; columns that share a name but differ in
                /// type land in the same bucket and are then told apart by Equals.
                /// </summary>
                public override int GetHashCode()
                {
                    return StringComparer.InvariantCultureIgnoreCase.GetHashCode(ColumnName);
                }

                public override string ToString()
                {
                    return ColumnName;
                }
            }
            public string EntityName { get; set; }
            /// <summary>
            /// Starts empty so a new entity can be serialized or compared before any columns are
            /// loaded.
            /// </summary>
            public HashSet<SqlColumn> ColumnNames { get; set; } = new HashSet<SqlColumn>();

            /// <summary>
            /// XML serialization from object
            /// </summary>
            /// <returns>New XmlNode with serialized object</returns>
            public virtual XmlNode Serialize(XmlDocument oDoc)
            {
                // Produces <Entity Name="..."> with one Columns child per column; subclasses
                // append further children to the returned node.
                XmlNode oEntityNode = oDoc.CreateElement(ENTITY_TAG);
                XmlAttribute oNameAttribute = oDoc.CreateAttribute(NAME_TAG);
                oNameAttribute.Value = EntityName;
                oEntityNode.Attributes.Append(oNameAttribute);

                foreach (SqlColumn oColumn in ColumnNames)
                {
                    oEntityNode.AppendChild(oColumn.Serialize(oDoc));
                }


                return oEntityNode;
            }

            /// <summary>
            /// XML deserialization into object
            /// </summary>
            /// <param name="oNode">XmlNode from which object will deserialize itself</param>
            public virtual void Deserialize(XmlNode oNode)
            {
                XmlAttribute oNameAttribute = oNode.Attributes[NAME_TAG];
                if (oNameAttribute != null)
                {
                    EntityName = oNameAttribute.Value;
                }

                // Clears rather than merges, so deserializing into an existing object replaces its
                // columns instead of adding to them.
                if (ColumnNames == null)
                {
                    ColumnNames = new HashSet<SqlColumn>();
                }
                ColumnNames.Clear();

                // Only children named Columns are read here; other children, such as Constraint in
                // tables, are left for subclasses.
                foreach (XmlNode oNodeChild in oNode.ChildNodes)
                {
                    if (oNodeChild.Name == COLUMNS_TAG)
                    {
                        SqlColumn oColumnData = new SqlColumn();
                        oColumnData.Deserialize(oNodeChild);
                        ColumnNames.Add(oColumnData);
                    }
                }
            }

            /// <summary>
            /// Entities are equal when names match ignoring case and the column sets hold the same
            /// columns. Equal counts plus an empty Except result means every column here has an
            /// equal column in the other set. Constraints are not compared.
            /// </summary>
            public override bool Equals(object oObj)
            {
                if (oObj == null)
                {
                    return false;
                }

                SqlInfo oOtherInfo = (SqlInfo)oObj;

                return (EntityName.Equals(oOtherInfo.EntityName, StringComparison.InvariantCultureIgnoreCase) &&
                        (ColumnNames.Count == oOtherInfo.ColumnNames.Count && ColumnNames.Except(oOtherInfo.ColumnNames).Count() == 0));
            }

            /// <summary>
            /// Checks references for null first, so two null entities compare equal, and one null
            /// entity compares unequal without calling Equals.
            /// </summary>
            public static bool operator ==(SqlInfo oInfo1, SqlInfo oInfo2)
            {
                return (((object)oInfo1 == null && (object)oInfo2 == null) || ((object)oInfo1 != null && (object)oInfo2 != null && oInfo1.Equals(oInfo2)));
            }

            public static bool operator !=(SqlInfo oInfo1, SqlInfo oInfo2)
            {
                return (((object)oInfo1 == null) != ((object)oInfo2 == null) || ((object)oInfo1 != null && (object)oInfo2 != null && !oInfo1.Equals(oInfo2)));
            }

            /// <summary>
            /// Uses only the name, ignoring case, so replacing ColumnNames on an entity already
            /// stored in a HashSet leaves its bucket valid.
            /// </summary>
            public override int GetHashCode()
            {
                return StringComparer.InvariantCultureIgnoreCase.GetHashCode(EntityName);
            }

            public override string ToString()
            {
                return EntityName;
            }

            /// <summary>
            /// Returns the fields added, type updated or removed
            /// </summary>
            /// <param name="oCompare">Class to be compared with</param>
            /// <param name="sFromTxt">Text to display for this class</param>
            /// <param name="sToTxt">Text to display for the compared class</param>
            public string GetDiff(SqlInfo oCompare, String sFromTxt, String sToTxt)
            {
                // Builds a name header followed by a table of every column from both sides, sorted
                // by column name, with this entity's type in the first column and the other
                // entity's type in the second. For example, this {Id:int, Name:varchar} against
                // {Id:bigint, Age:int} gives the rows Age ("" / int), Id (int / bigint) and Name
                // (varchar / "").
                StringBuilder oDiff = new StringBuilder();

                oDiff.AppendLine(String.Format("{0} ", ToString()));

                SortedDictionary<String, String[]> oDiffColumns = new SortedDictionary<String, String[]>();
                foreach (SqlColumn oColumn in this.ColumnNames)
                {
                    // Keys come from this side first. The dictionary compares names exactly, so
                    // two columns here with the same name but different types would make Add
                    // throw.
                    oDiffColumns.Add(oColumn.ColumnName, new String[] { oColumn.ColumnDataTypeName, String.Empty });
                }

                // With null, the second column stays empty, which lists this entity's columns on
                // their own.
                if (oCompare != null)
                {
                    foreach (SqlColumn oColumn in oCompare.ColumnNames)
                    {
                        if (!oDiffColumns.ContainsKey(oColumn.ColumnName))
                        {
                            oDiffColumns.Add(oColumn.ColumnName, new String[] { String.Empty, String.Empty });
                        }

                        // Fills the second slot whether the column was found on this side or just
                        // added, so a blank first slot means the column exists only on the
                        // compared side.
                        oDiffColumns[oColumn.ColumnName][1] = oColumn.ColumnDataTypeName;
                    }
                }

                // Right-aligns the name in 40 characters and each type in 20, with a leading dash
                // on every row, including the heading row.
                oDiff.AppendLine(String.Format("-{0,40}:{1,20}{2,20}", "Columns", sFromTxt, sToTxt));
                foreach (KeyValuePair<String, String[]> oColumn in oDiffColumns)
                {
                    oDiff.AppendLine(String.Format("-{0,40}:{1,20}{2,20}", oColumn.Key, oColumn.Value[0], oColumn.Value[1]));
                }

                return oDiff.ToString();
            }
        }

        /// <summary>
        /// Table metadata that also carries a map from constraint name to constraint type, such as
        /// PRIMARY KEY or FOREIGN KEY, as read from TABLE_CONSTRAINTS.
        /// </summary>
        public class SqlTableInfo : SqlInfo
        {
            public Dictionary<String, String> ConstraintList { get; set; }

            /// <summary>
            /// XML serialization from object
            /// </summary>
            /// <returns>New XmlNode with serialized object</returns>
            public override XmlNode Serialize(XmlDocument oDoc)
            {
                // Reuses the base element so column and constraint children share one Entity node.
                XmlNode oEntityNode = base.Serialize(oDoc);

                // ConstraintList has no initial value, so it must be set first, either by
                // GetTablesList or by Deserialize.
                foreach (KeyValuePair<String, String> oElement in ConstraintList)
                {

                    XmlNode oConstraintNode = oDoc.CreateElement(CONSTRAINT_TAG);
                    XmlAttribute oNameAttribute = oDoc.CreateAttribute(NAME_TAG);
                    oNameAttribute.Value = oElement.Key;
                    oConstraintNode.Attributes.Append(oNameAttribute);

                    XmlAttribute oTypeAttribute = oDoc.CreateAttribute(TYPE_TAG);
                    oTypeAttribute.Value = oElement.Value;
                    oConstraintNode.Attributes.Append(oTypeAttribute);

                    oEntityNode.AppendChild(oConstraintNode);
                }
                return oEntityNode;
            }

            /// <summary>
            /// XML deserialization into object
            /// </summary>
            /// <param name="oNode">XmlNode from which object will deserialize itself</param>
            public override void Deserialize(XmlNode oNode)
            {
                base.Deserialize(oNode);

                // As with ColumnNames, existing constraints are discarded before reading.
                if (ConstraintList == null)
                {
                    ConstraintList = new Dictionary<string, string>();
                }
                ConstraintList.Clear();

                foreach (XmlNode oNodeChild in oNode.ChildNodes)
                {
                    if (oNodeChild.Name == CONSTRAINT_TAG)
                    {
                        String sConstraintName = String.Empty;
                        String sConstraintType = String.Empty;

                        XmlAttribute oNameAttribute = oNodeChild.Attributes[NAME_TAG];
                        if (oNameAttribute != null)
                        {
                            sConstraintName = oNameAttribute.Value;
                        }

                        XmlAttribute oTypeAttribute = oNodeChild.Attributes[TYPE_TAG];
                        if (oTypeAttribute != null)
                        {
                            sConstraintType = oTypeAttribute.Value;
                        }

                        // A missing Name or Type attribute is stored as an empty string. Two
                        // constraints with the same name, or two with no name, make Dictionary.Add
                        // throw.
                        ConstraintList.Add(sConstraintName, sConstraintType);
                    }
                }
            }

        }

        /// <summary>
        /// Views carry only the name and columns from SqlInfo, and they serialize to the same
        /// Entity element as tables, minus constraints.
        /// </summary>
        public class SqlViewInfo : SqlInfo
        {

        }

        /// <summary>
        /// Compares an expected set, from XML, with a retrieved set, from the database, and reports
        /// the differences as text.
        /// </summary>
        public class DataStructureHelper
        {
            /// <summary>
            /// Validates two SqlInfo lists to check for entities existing in one but not present in the other
            /// </summary>
            /// <typeparam name="T">SqlInfo type, could be table or view</typeparam>
            /// <param name="sTypeName">SqlInfo type name, could be table, view, stored proc or function</param>
            /// <param name="cExpectedEntity">SqlInfo list of expected entities</param>
            /// <param name="cRetrievedEntity">SqlInfo list of retrieved entities</param>
            /// <param name="sErrorStructure">Text of errors encountered</param>
            public static void ProcessIntegrityValidation<T>(String sTypeName, HashSet<T> cExpectedEntity, HashSet<T> cRetrievedEntity, StringBuilder sErrorStructure) where T : SqlInfo
            {
                // Entities marked incompatible are those in the expected set with no fully equal
                // match in the retrieved set; each one gets a column diff in sbDiffList.
                HashSet<T> cIncompatibleEntity = new HashSet<T>();
                StringBuilder sbDiffList = new StringBuilder();

                foreach (T oInfoEntity in cExpectedEntity)
                {
                    // Uses SqlInfo.Equals, so a match needs the same name, ignoring case, and the
                    // same columns.
                    if (cRetrievedEntity.Where(oTable => oTable.Equals(oInfoEntity)).Count() == 0)
                    {
                        cIncompatibleEntity.Add(oInfoEntity);

                        // The name lookup here is case-sensitive. If a same-named retrieved entity
                        // exists, its columns are diffed side by side; otherwise the diff shows
                        // only the XML columns with a blank Database column.
                        T[] cEntityList = cRetrievedEntity.Where(oTable => oTable.EntityName.Equals(oInfoEntity.EntityName)).ToArray<T>();

                        sbDiffList.AppendLine();
                        if (cEntityList.Count() == 0)
                        {
                            sbDiffList.AppendLine(oInfoEntity.GetDiff(null, "XML", "Database"));
                        }
                        else
                        {
                            sbDiffList.AppendLine(oInfoEntity.GetDiff(cEntityList.First(), "XML", "Database"));
                        }

                    }
                    else
                    {
                        // Removes the match from the caller's set, so after the loop
                        // cRetrievedEntity holds only database entities without an exact expected
                        // match. The caller's set is changed by this call.
                        cRetrievedEntity.Remove(oInfoEntity);
                    }
                }


                // Remaining database entities are reported as deprecated unless one shares its
                // ToString name, compared case-sensitively, with a mismatched expected entity,
                // since that case is already covered by the diff.
                IEnumerable<T> oLeftEntities = cRetrievedEntity.Where(oMismatched => { return !cIncompatibleEntity.Any(oEntity => oEntity.ToString().Equals(oMismatched.ToString())); });

                if (oLeftEntities.Count() > 0)
                {
                    sErrorStructure.Append(String.Format(">>>Deprecated {0}(s): {1} ", sTypeName, String.Join(", ", oLeftEntities.Select(oTable => oTable.ToString()))));
                }

                // Both messages are appended with a >>> prefix and no separator, so several calls
                // can add to the same builder.
                if (sbDiffList.Length > 0)
                {
                    sErrorStructure.Append(String.Format(">>>{0}(s) mismatch: {1}", sTypeName, sbDiffList.ToString()));
                }
            }

            /// <summary>
            /// Validates two String lists to check for entities existing in one but not present in the other
            /// </summary>
            /// <param name="sTypeName">SqlInfo type name, could be table, view, stored proc or function</param>
            /// <param name="cExpectedEntity">String list of expected entities</param>
            /// <param name="cRetrievedEntity">String list of retrieved entities</param>
            /// <param name="sErrorStructure">Text of errors encountered</param>
            public static void ProcessIntegrityValidationString(String sTypeName, HashSet<String> cExpectedEntity, HashSet<String> cRetrievedEntity, StringBuilder sErrorStructure)
            {
                // Same flow as the generic version for plain names. Matching uses string.Equals,
                // which is case-sensitive, and a missing name is listed by name only, followed by
                // a space, with no diff.
                HashSet<String> cIncompatibleEntity = new HashSet<String>();
                StringBuilder sbDiffList = new StringBuilder();

                foreach (String oInfoEntity in cExpectedEntity)
                {
                    if (cRetrievedEntity.Where(oTable => oTable.Equals(oInfoEntity)).Count() == 0)
                    {
                        cIncompatibleEntity.Add(oInfoEntity);

                        sbDiffList.Append(String.Format("{0} ", oInfoEntity.ToString()));
                    }
                    else
                    {
                        // Matched names leave the caller's set, so whatever remains is reported
                        // below as deprecated.
                        cRetrievedEntity.Remove(oInfoEntity);
                    }
                }


                IEnumerable<String> oLeftEntities = cRetrievedEntity.Where(oMismatched => { return !cIncompatibleEntity.Any(oEntity => oEntity.ToString().Equals(oMismatched.ToString())); });

                if (oLeftEntities.Count() > 0)
                {
                    sErrorStructure.Append(String.Format(">>>Deprecated {0}(s): {1} ", sTypeName, String.Join(", ", oLeftEntities.Select(oTable => oTable.ToString()))));
                }

                if (sbDiffList.Length > 0)
                {
                    sErrorStructure.Append(String.Format(">>>{0}(s) mismatch: {1}", sTypeName, sbDiffList.ToString()));
                }
            }
        }

        /// <summary>
        /// Quotes a database name so it can be placed safely in a query
        /// </summary>
        private static String QuoteDatabaseName(String sDatabaseName)
        {
            // A null or empty name is returned unchanged.
            if (String.IsNullOrEmpty(sDatabaseName))
            {
                return sDatabaseName;
            }

            String sName = sDatabaseName;
            // Strips one enclosing bracket pair and undoes its "]]" escaping so an already quoted
            // name is not quoted twice. For example, "[Sales]" becomes "Sales", and "[a]]b]"
            // becomes "a]b".
            if (sName.Length > 1 && sName.StartsWith("[") && sName.EndsWith("]"))
            {
                sName = sName.Substring(1, sName.Length - 2).Replace("]]", "]");
            }

            // Doubles every "]" and wraps the result in brackets, so "a]b" becomes "[a]]b]". This
            // matches SQL Server's escaping for a bracketed identifier.
            return "[" + sName.Replace("]", "]]") + "]";
        }

        public static HashSet<SqlTableInfo> GetTablesList(ExclusionFilterHelper oExclusionFilter, SqlConnection oConnection, String sDatabaseName)
        {
            // Does not open the connection; the caller owns it and must open it before calling.
            if (oConnection.State != ConnectionState.Open)
            {
                throw new Exception(String.Format("SqlConnection is in state {0}", oConnection.State.ToString()));
            }

            HashSet<SqlTableInfo> cTablesHashList = new HashSet<SqlTableInfo>();

            /*TABLES*/
            using (SqlCommand oCommandTables = new SqlCommand(String.Format("SELECT TABLE_NAME FROM {0}.INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'", QuoteDatabaseName(sDatabaseName)), oConnection))
            {
                // This reader is disposed before the per-table queries run, because without MARS a
                // SqlConnection allows only one open reader at a time.
                using (SqlDataReader oReaderTables = oCommandTables.ExecuteReader())
                {
                    while (oReaderTables.Read())
                    {
                        if (oExclusionFilter.ShouldBeExcluded(oReaderTables[0].ToString()))
                        {
                            continue;
                        }

                        // Columns are still empty at this point, so two names differing only in
                        // case count as equal and only the first is kept.
                        cTablesHashList.Add(new SqlTableInfo() { EntityName = oReaderTables[0].ToString() });
                    }
                }
            }

            /*COLUMNS*/
            foreach (SqlTableInfo oTable in cTablesHashList)
            {

                // Filters on TABLE_NAME alone, so columns of tables with that name in any schema
                // of the database are all collected into this one entity.
                using (SqlCommand oCommandColumns = new SqlCommand(String.Format("SELECT COLUMN_NAME, DATA_TYPE FROM {0}.INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName", QuoteDatabaseName(sDatabaseName)), oConnection))
                {
                    oCommandColumns.Parameters.AddWithValue("@TableName", oTable.EntityName);
                    using (SqlDataReader oReaderColumns = oCommandColumns.ExecuteReader())
                    {
                        // Replacing the set is allowed while the table sits in cTablesHashList,
                        // because the hash depends only on EntityName.
                        oTable.ColumnNames = new HashSet<SqlInfo.SqlColumn>();
                        while (oReaderColumns.Read())
                        {
                            oTable.ColumnNames.Add(new SqlInfo.SqlColumn() { ColumnName = oReaderColumns[0].ToString(), ColumnDataTypeName = oReaderColumns[1].ToString() });
                        }
                    }
                }

                // Issued after the column reader is disposed, for the same one-open-reader reason
                // as above.
                using (SqlCommand oCommandConstraints = new SqlCommand(String.Format("SELECT CONSTRAINT_NAME, CONSTRAINT_TYPE FROM {0}.INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE TABLE_NAME=@TableName", QuoteDatabaseName(sDatabaseName)), oConnection))
                {
                    oCommandConstraints.Parameters.AddWithValue("@TableName", oTable.EntityName);
                    using (SqlDataReader oReaderConstraints = oCommandConstraints.ExecuteReader())
                    {
                        oTable.ConstraintList = new Dictionary<string, string>();
                        while (oReaderConstraints.Read())
                        {
                            // Dictionary.Add throws if the same constraint name comes back twice
                            // for a table name.
                            oTable.ConstraintList.Add(oReaderConstraints[0].ToString(), oReaderConstraints[1].ToString());
                        }
                    }
                }
            }

            return cTablesHashList;
        }

        public static XmlNode SerializeTableList(XmlDocument oDoc, HashSet<SqlTableInfo> cTablesHashList)
        {
            // Produces <Tables> holding one Entity element per table, in the set's enumeration
            // order.
            XmlNode oTables = oDoc.CreateElement(TABLES_GROUP);

            /*TABLES*/
            foreach (SqlTableInfo oTable in cTablesHashList)
            {
                XmlNode oNodeTable = oTable.Serialize(oDoc);
                oTables.AppendChild(oNodeTable);
            }

            return oTables;
        }

        public static HashSet<SqlTableInfo> DeserializeTableList(XmlNode oTablesNode)
        {
            HashSet<SqlTableInfo> cTablesHashList = new HashSet<SqlTableInfo>();

            /*TABLES*/
            foreach (XmlNode oNodeTable in oTablesNode.ChildNodes)
            {
                // Every child node is read as a table. Tables that come out equal, meaning the
                // same name ignoring case and the same columns, collapse into one entry of the
                // set.
                SqlTableInfo oTable = new SqlTableInfo();
                oTable.Deserialize(oNodeTable);
                cTablesHashList.Add(oTable);
            }

            return cTablesHashList;
        }

        public static HashSet<SqlViewInfo> GetViewList(ExclusionFilterHelper oExclusionFilter, SqlConnection oConnection, String sDatabaseName)
        {
            // Same open-connection precondition as GetTablesList.
            if (oConnection.State != ConnectionState.Open)
            {
                throw new Exception(String.Format("SqlConnection is in state {0}", oConnection.State.ToString()));
            }

            HashSet<SqlViewInfo> cViewsHashList = new HashSet<SqlViewInfo>();

            // Same flow as GetTablesList but for TABLE_TYPE 'VIEW', and no constraints are loaded.
            using (SqlCommand oCommandTables = new SqlCommand(String.Format("SELECT TABLE_NAME FROM {0}.INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'VIEW'", QuoteDatabaseName(sDatabaseName)), oConnection))
            {
                using (SqlDataReader oReaderTables = oCommandTables.ExecuteReader())
                {
                    while (oReaderTables.Read())
                    {
                        if (oExclusionFilter.ShouldBeExcluded(oReaderTables[0].ToString()))
                        {
                            continue;
                        }

                        cViewsHashList.Add(new SqlViewInfo() { EntityName = oReaderTables[0].ToString() });
                    }
                }
            }

            // One column query per view, run only after the name reader is disposed.
            foreach (SqlViewInfo oTable in cViewsHashList)
            {
                using (SqlCommand oCommandColumns = new SqlCommand(String.Format("SELECT COLUMN_NAME, DATA_TYPE FROM {0}.INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName", QuoteDatabaseName(sDatabaseName)), oConnection))
                {
                    oCommandColumns.Parameters.AddWithValue("@TableName", oTable.EntityName);
                    using (SqlDataReader oReaderColumns = oCommandColumns.ExecuteReader())
                    {
                        oTable.ColumnNames = new HashSet<SqlInfo.SqlColumn>();
                        while (oReaderColumns.Read())
                        {
                            oTable.ColumnNames.Add(new SqlInfo.SqlColumn() { ColumnName = oReaderColumns[0].ToString(), ColumnDataTypeName = oReaderColumns[1].ToString() });
                        }
                    }
                }
            }

            return cViewsHashList;
        }

        public static XmlNode SerializeViewList(XmlDocument oDoc, HashSet<SqlViewInfo> cViewsHashList)
        {
            // Produces <Views>, with each view written as an Entity element holding only Columns
            // children.
            XmlNode oViews = oDoc.CreateElement(VIEWS_GROUP);

            foreach (SqlViewInfo oTable in cViewsHashList)
            {
                XmlNode oNodeTable = oTable.Serialize(oDoc);
                oViews.AppendChild(oNodeTable);
            }

            return oViews;
        }

        public static HashSet<SqlViewInfo> DeserializeViewList(XmlNode oViewsNode)
        {
            HashSet<SqlViewInfo> cViewsHashList = new HashSet<SqlViewInfo>();

            foreach (XmlNode oNodeTable in oViewsNode.ChildNodes)
            {
                // Each child becomes a SqlViewInfo; any Constraint children are ignored because
                // SqlViewInfo does not read them.
                SqlViewInfo oView = new SqlViewInfo();
                oView.Deserialize(oNodeTable);
                cViewsHashList.Add(oView);
            }

            return cViewsHashList;
        }

        public static HashSet<String> GetStoredProcList(ExclusionFilterHelper oExclusionFilter, SqlConnection oConnection, String sDatabaseName)
        {
            if (oConnection.State != ConnectionState.Open)
            {
                throw new Exception(String.Format("SqlConnection is in state {0}", oConnection.State.ToString()));
            }

            // Procedures are kept as bare names; the set compares them case-sensitively.
            HashSet<String> cStoredProcHashList = new HashSet<string>();

            // Reads routines of type PROCEDURE from the quoted database; filtered names are
            // skipped before being added.
            using (SqlCommand oCommandOnlyStoredProcedures = new SqlCommand(String.Format("SELECT ROUTINE_NAME FROM {0}.information_schema.routines WHERE ROUTINE_TYPE = 'PROCEDURE'", QuoteDatabaseName(sDatabaseName)), oConnection))
            {
                using (SqlDataReader oReaderStoredProcedures = oCommandOnlyStoredProcedures.ExecuteReader())
                {
                    while (oReaderStoredProcedures.Read())
                    {
                        if (oExclusionFilter.ShouldBeExcluded(oReaderStoredProcedures[0].ToString()))
                        {
                            continue;
                        }
                        cStoredProcHashList.Add(oReaderStoredProcedures[0].ToString());
                    }
                }
            }

            return cStoredProcHashList;
        }

        public static XmlNode SerializeStoredProcList(XmlDocument oDoc, HashSet<String> cStoredProcHashList)
        {
            // Writes each name as an attribute-only Entity element, the same element name that
            // tables and views use, under a StoredProcs group.
            XmlNode oProcs = oDoc.CreateElement(STORED_PROCEDURES_GROUP);

            foreach (String sProc in cStoredProcHashList)
            {
                XmlNode oProcNode = oDoc.CreateElement(ENTITY_TAG);
                XmlAttribute oProcName = oDoc.CreateAttribute(NAME_TAG);
                oProcName.Value = sProc;
                oProcNode.Attributes.Append(oProcName);

                oProcs.AppendChild(oProcNode);
            }

            return oProcs;
        }

        public static HashSet<String> DeserializeStoredProcList(XmlNode oProcsNode)
        {
            HashSet<String> cStoredProcHashList = new HashSet<string>();

            foreach (XmlNode oProcNode in oProcsNode.ChildNodes)
            {
                // Child nodes without a Name attribute are skipped rather than added as empty
                // names.
                XmlAttribute oNameAttribute = oProcNode.Attributes[NAME_TAG];
                if (oNameAttribute != null)
                {
                    cStoredProcHashList.Add(oNameAttribute.Value);
                }
            }

            return cStoredProcHashList;
        }

        public static HashSet<String> GetFunctionList(ExclusionFilterHelper oExclusionFilter, SqlConnection oConnection, String sDatabaseName)
        {
            if (oConnection.State != ConnectionState.Open)
            {
                throw new Exception(String.Format("SqlConnection is in state {0}", oConnection.State.ToString()));
            }

            HashSet<String> cFunctionHashList = new HashSet<string>();

            // Identical to GetStoredProcList except that it selects ROUTINE_TYPE 'FUNCTION'.
            using (SqlCommand oCommandOnlyStoredProcedures = new SqlCommand(String.Format("SELECT ROUTINE_NAME FROM {0}.information_schema.routines WHERE ROUTINE_TYPE = 'FUNCTION'", QuoteDatabaseName(sDatabaseName)), oConnection))
            {
                using (SqlDataReader oReaderStoredProcedures = oCommandOnlyStoredProcedures.ExecuteReader())
                {
                    while (oReaderStoredProcedures.Read())
                    {
                        if (oExclusionFilter.ShouldBeExcluded(oReaderStoredProcedures[0].ToString()))
                        {
                            continue;
                        }
                        cFunctionHashList.Add(oReaderStoredProcedures[0].ToString());
                    }
                }
            }

            return cFunctionHashList;
        }

        public static XmlNode SerializeFunctionList(XmlDocument oDoc, HashSet<String> cFunctionHashList)
        {
            // Same Entity-per-name layout as procedures, under a Functions group element.
            XmlNode oProcs = oDoc.CreateElement(FUNCTIONS_GROUP);

            foreach (String sProc in cFunctionHashList)
            {
                XmlNode oProcNode = oDoc.CreateElement(ENTITY_TAG);
                XmlAttribute oProcName = oDoc.CreateAttribute(NAME_TAG);
                oProcName.Value = sProc;
                oProcNode.Attributes.Append(oProcName);

                oProcs.AppendChild(oProcNode);
            }

            return oProcs;
        }

        public static HashSet<String> DeserializeFunctionList(XmlNode oFunctionsNode)
        {
            HashSet<String> cFunctionHashList = new HashSet<string>();

            foreach (XmlNode oFunctionNode in oFunctionsNode.ChildNodes)
            {
                // As with procedures, nodes without a Name attribute contribute nothing.
                XmlAttribute oNameAttribute = oFunctionNode.Attributes[NAME_TAG];
                if (oNameAttribute != null)
                {
                    cFunctionHashList.Add(oNameAttribute.Value);
                }
            }

            return cFunctionHashList;
        }

        public static ExclusionFilterHelper MakeFilterHelper(XmlNode oSectionNode)
        {
            // With a null section, the helper is built from an empty filter list.
            List<ExclusionFilterHelper.Filter> cFilter = new List<ExclusionFilterHelper.Filter>();
            if (oSectionNode != null)
            {
                foreach (XmlNode oXmlNode in oSectionNode.ChildNodes)
                {
                    // Only children whose element name is Filter, ignoring case, are read; all
                    // other children are skipped.
                    if (oXmlNode.Name.Equals("Filter", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Dictionary<ExclusionFilterHelper.FilterType, String> cFilterObject = new Dictionary<ExclusionFilterHelper.FilterType, String>();
                        foreach (XmlAttribute oAttribute in oXmlNode.Attributes)
                        {
                            // Attribute names are matched case-sensitively; any attribute other
                            // than StartWith, EndsWith or Contains is ignored.
                            switch (oAttribute.Name)
                            {
                                case "StartWith":
                                    cFilterObject.Add(ExclusionFilterHelper.FilterType.StartWith, oAttribute.Value);
                                    break;
                                case "EndsWith":
                                    cFilterObject.Add(ExclusionFilterHelper.FilterType.EndsWith, oAttribute.Value);
                                    break;
                                case "Contains":
                                    cFilterObject.Add(ExclusionFilterHelper.FilterType.Contains, oAttribute.Value);
                                    break;
                            }
                        }

                        // One filter is generated per Filter element, from whatever recognized
                        // attributes it carried, including none.
                        cFilter.Add(ExclusionFilterHelper.GenerateFilter(cFilterObject));
                    }
                }
            }

            // The returned helper is the one the Get*List methods consult through ShouldBeExcluded
            // for each name.
            return new ExclusionFilterHelper(cFilter);
        }
    }
}
