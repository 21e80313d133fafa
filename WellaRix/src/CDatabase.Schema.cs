/*
 * Catalogue and conversion helpers for a database wrapper that targets many engines: most methods
 * switch on pDatabase.m_iType and send an engine-specific catalogue query through CDbQuery,
 * usually via ListFirstColumn, which folds the first column into a case-insensitive name-to-name
 * Hashtable. Microsoft Access goes through DbConnection.GetSchema in ListSchema, and FileDb tables
 * are read from folders. ColumnDefinition and GetColumnDefinition are meant as inverses: the type
 * text written for a .NET type, size and auxiliary size is mapped back to the same triple, with a
 * suggested type resolving ambiguous storage. Public methods catch their own exceptions, report
 * them and return null, -1, false or 0 instead of throwing; GetMaxId throws on purpose, and
 * ConvertType has no catch at all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Catalogue and helper members of CDatabase: listing databases, tables, columns, keys and
/// indexes, column type texts, quoting of values, counting rows, next ids, type conversion of read
/// values and the text form of the query log.
/// </summary>
partial class CDatabase {
    /// <summary>
    /// "Not set" markers for office and status ids held in ValueType fields.
    /// </summary>
    public static class COffices {
        public const int UNKNOWN = -1;
    }

    public static class CStatus {
        public const int UNKNOWN = -1;
    }

    /// <summary>
    /// Compares two strings the way the databases here compare text by default: without regard to
    /// case. Null sorts before any string.
    /// </summary>
    public static int CmpString(string sFirst, string sSecond)
    {
        try {
            // Only the sign of the result matters, so "abc" against "ABC" gives 0. A null sorts
            // before any string, and two nulls are equal.
            return string.Compare(sFirst, sSecond, StringComparison.InvariantCultureIgnoreCase);
        } catch (Exception ex) {
            // This report, used throughout the file, joins the exception message and its stack
            // trace with the current call stack. It passes the text to CDebug.Debug, Write,
            // SendMail and Show before the method falls through to its failure value.
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        // After a reported failure the strings count as equal.
        return 0;
    }

    /// <summary>
    /// Quotes a value as an SQL string literal. Single quotes are doubled; MySQL also needs its
    /// backslash escaped. Null gives NULL.
    /// </summary>
    public static string Quote(CDatabase pDatabase, string sValue)
    {
        try {
            if (sValue == null) {
                // The unquoted keyword lets callers splice the result straight into SQL, with no
                // separate null handling.
                return "NULL";
            }

            // The backslash is doubled only when a MySQL database is given; with pDatabase null,
            // only quotes are doubled.
            if (pDatabase != null && pDatabase.m_iType == Database.MySQL) {
                sValue = sValue.Replace("\\", "\\\\");
            }

            // Worked example: O'Brien\x becomes 'O''Brien\\x' on MySQL and 'O''Brien\x' on the
            // other engines.
            return "'" + sValue.Replace("'", "''") + "'";
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return null;
    }

    /// <summary>
    /// Placeholder for the query parameter sName ("@name") in SQL text: ODBC binds by position and
    /// takes "?", the ADO providers bind by name and take sName itself.
    /// </summary>
    private static string ParameterMarker(CDatabase pDatabase, string sName)
    {
        // Example: ListColumns on ODBC sends "... WHERE TABLE_NAME = ?", and on an ADO provider
        // "... WHERE TABLE_NAME = @Table". Each query in this file binds at most one parameter, so
        // positional binding cannot mix values up.
        return pDatabase.m_iConnector == Connector.ODBC ? "?" : sName;
    }

    /// <summary>
    /// Runs a catalogue query and puts the first column of every row (trimmed) into a
    /// case-insensitive Hashtable, name to name. Returns null when the query fails. With sParameter
    /// given, pValue is bound to it (the query marks it with ParameterMarker).
    /// </summary>
    private static Hashtable ListFirstColumn(CDatabase pDatabase, string sQuery, string sParameter = null, object pValue = null)
    {
        // The comparer folds names that differ only in case into one key; a later row overwrites
        // the earlier one.
        Hashtable pResult = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
        CDbQuery pQuery = new CDbQuery(pDatabase);

        if (sParameter != null) {
            pQuery.AddParameter(sParameter, pValue);
        }

        // Alert.Never keeps the failure silent, and null separates a failed query from an empty
        // result, which returns an empty table.
        if (!pQuery.Query(sQuery, Alert.Never)) {
            return null;
        }

        while (pQuery.Fetch()) {
            object[] aValues = pQuery.Values();

            // Rows with no usable first value are skipped rather than stored under a null key.
            if (aValues == null || aValues.Length == 0 || aValues[0] == null || aValues[0] is DBNull) {
                continue;
            }

            // Trim removes blank padding, such as fixed-width CHAR names from system tables, so
            // lookups by the plain name succeed.
            string sName = Convert.ToString(aValues[0], CultureInfo.InvariantCulture).Trim();
            pResult[sName] = sName;
        }

        // The reader is closed and the bound parameter removed only after all rows were read.
        pQuery.Close();
        pQuery.ClearParameters();
        return pResult;
    }

    /// <summary>
    /// Same as ListFirstColumn, for engines only reachable through DbConnection.GetSchema
    /// (Microsoft Access). sColumn names the schema column holding the name.
    /// </summary>
    private static Hashtable ListSchema(CDatabase pDatabase, string sCollection, string[] aRestrictions, string sColumn, string sFilterColumn, string sFilterValue)
    {
        Hashtable pResult = new Hashtable(StringComparer.InvariantCultureIgnoreCase);

        // The connection is checked first because GetSchema is called directly on m_pDatabase and
        // needs it open.
        if (!pDatabase.VerifyConnection()) {
            return null;
        }

        DataTable pTable = aRestrictions == null ? pDatabase.m_pDatabase.GetSchema(sCollection) : pDatabase.m_pDatabase.GetSchema(sCollection, aRestrictions);

        foreach (DataRow pRow in pTable.Rows) {
            // The filter compares case-insensitively. TABLE_TYPE "TABLE" drops views and system
            // tables, and a PRIMARY_KEY value of true renders through Convert.ToString as "True"
            // and passes.
            if (sFilterColumn != null && !string.Equals(Convert.ToString(pRow[sFilterColumn]), sFilterValue, StringComparison.InvariantCultureIgnoreCase)) {
                continue;
            }

            string sName = Convert.ToString(pRow[sColumn]).Trim();
            pResult[sName] = sName;
        }

        return pResult;
    }

    /// <summary>
    /// Names of the databases on the server (MySQL, SQL Server, PostgreSQL), as a case-insensitive
    /// Hashtable name to name. Empty for file engines, null on failure.
    /// </summary>
    public static Hashtable ListDatabases(CDatabase pDatabase)
    {
        try {
            // Only server engines have a database list; any other type reaches the empty table
            // below rather than null.
            switch (pDatabase.m_iType) {
                case Database.MySQL:
                    return ListFirstColumn(pDatabase, "SHOW DATABASES");
                case Database.MicrosoftSQL:
                    return ListFirstColumn(pDatabase, "SELECT name FROM sys.databases");
                case Database.PostgreSQL:
                    return ListFirstColumn(pDatabase, "SELECT datname FROM pg_database");
            }

            return new Hashtable(StringComparer.InvariantCultureIgnoreCase);
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return null;
    }

    /// <summary>
    /// Names of the tables of the connected database, as a case-insensitive Hashtable name to name.
    /// </summary>
    public static Hashtable ListTables(CDatabase pDatabase)
    {
        try {
            // This switch has no default, so a type not listed leaves the try and the method
            // returns null.
            switch (pDatabase.m_iType) {
                case Database.MySQL:
                    return ListFirstColumn(pDatabase, "SHOW TABLES");
                case Database.MicrosoftSQL:
                    return ListFirstColumn(pDatabase, "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'");
                case Database.PostgreSQL:
                    return ListFirstColumn(pDatabase, "SELECT table_name FROM information_schema.tables WHERE table_type = 'BASE TABLE' AND table_schema = current_schema()");
                case Database.SQLCompactEdition:
                    return ListFirstColumn(pDatabase, "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'TABLE'");
                case Database.SQLite3:
                    return ListFirstColumn(pDatabase, "SELECT name FROM sqlite_master WHERE type = 'table'");
                case Database.OracleXE:
                    return ListFirstColumn(pDatabase, "SELECT TABLE_NAME FROM USER_TABLES");
                case Database.FirebirdEmbedded:
                    // A system flag of 0 or NULL excludes system relations, and a null view BLR
                    // excludes views, which leaves only user tables.
                    return ListFirstColumn(pDatabase, "SELECT RDB$RELATION_NAME FROM RDB$RELATIONS WHERE (RDB$SYSTEM_FLAG = 0 OR RDB$SYSTEM_FLAG IS NULL) AND RDB$VIEW_BLR IS NULL");
                case Database.MicrosoftAccess:
                    return ListSchema(pDatabase, "Tables", null, "TABLE_NAME", "TABLE_TYPE", "TABLE");
                case Database.FileDb: {
                        // A FileDb table is a folder under the database folder (see DropTable).
                        Hashtable pResult = new Hashtable(StringComparer.InvariantCultureIgnoreCase);

                        // A missing database folder yields an empty table, not null.
                        if (Directory.Exists(pDatabase.m_pDatabaseInfo.m_sDbFolder)) {
                            // GetDirectories returns full paths; GetFileName keeps only the last
                            // segment, which is the table name.
                            foreach (string sFolder in Directory.GetDirectories(pDatabase.m_pDatabaseInfo.m_sDbFolder)) {
                                string sName = Path.GetFileName(sFolder);
                                pResult[sName] = sName;
                            }
                        }

                        return pResult;
                    }
            }
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return null;
    }

    /// <summary>
    /// Names of the columns of sTable, as a case-insensitive Hashtable name to name.
    /// </summary>
    public static Hashtable ListColumns(CDatabase pDatabase, string sTable)
    {
        try {
            switch (pDatabase.m_iType) {
                case Database.MySQL:
                    // A table name cannot be a bound parameter in SHOW COLUMNS, so it is quoted
                    // with QuoteTable instead; the first column of each result row is the field
                    // name.
                    return ListFirstColumn(pDatabase, "SHOW COLUMNS FROM " + QuoteTable(pDatabase, sTable));
                case Database.MicrosoftSQL:
                case Database.SQLCompactEdition:
                    // SQL Server and the Compact edition share the INFORMATION_SCHEMA view, and
                    // the table name is bound rather than spliced.
                    return ListFirstColumn(pDatabase, "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = " + ParameterMarker(pDatabase, "@Table"), "@Table", sTable);
                case Database.PostgreSQL:
                    return ListFirstColumn(pDatabase, "SELECT column_name FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = " + ParameterMarker(pDatabase, "@Table"), "@Table", sTable);
                case Database.SQLite3:
                    return ListFirstColumn(pDatabase, "SELECT name FROM pragma_table_info(" + ParameterMarker(pDatabase, "@Table") + ")", "@Table", sTable);
                case Database.OracleXE:
                    return ListFirstColumn(pDatabase, "SELECT COLUMN_NAME FROM USER_TAB_COLUMNS WHERE TABLE_NAME = " + ParameterMarker(pDatabase, "@Table"), "@Table", sTable);
                case Database.FirebirdEmbedded:
                    return ListFirstColumn(pDatabase, "SELECT RDB$FIELD_NAME FROM RDB$RELATION_FIELDS WHERE RDB$RELATION_NAME = " + ParameterMarker(pDatabase, "@Table"), "@Table", sTable);
                case Database.MicrosoftAccess:
                    // Column restrictions are ordered catalog, schema, table and column; only the
                    // table is set.
                    return ListSchema(pDatabase, "Columns", new string[] { null, null, sTable, null }, "COLUMN_NAME", null, null);
            }
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return null;
    }

    /// <summary>
    /// Names of the columns in the primary key of sTable, as a case-insensitive Hashtable.
    /// </summary>
    public static Hashtable ListPrimaryKeyColumns(CDatabase pDatabase, string sTable)
    {
        try {
            switch (pDatabase.m_iType) {
                case Database.MySQL: {
                        Hashtable pResult = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        // Columns are read by name because SHOW KEYS returns many columns. A
                        // composite key gives one row, and so one entry, per column.
                        if (!pQuery.Query("SHOW KEYS FROM " + QuoteTable(pDatabase, sTable) + " WHERE Key_name = 'PRIMARY'", Alert.Never)) {
                            return null;
                        }

                        while (pQuery.Fetch()) {
                            string sName = pQuery.Value("Column_name", typeof(string)) as string;
                            if (sName != null) {
                                pResult[sName] = sName;
                            }
                        }

                        pQuery.Close();
                        return pResult;
                    }
                case Database.MicrosoftSQL:
                case Database.SQLCompactEdition:
                case Database.PostgreSQL:
                    // The join matches on both the constraint name and the table name, so equally
                    // named constraints on other tables are not mixed in.
                    return ListFirstColumn(pDatabase,
                        "SELECT k.COLUMN_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS c " +
                        "INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE k ON k.CONSTRAINT_NAME = c.CONSTRAINT_NAME AND k.TABLE_NAME = c.TABLE_NAME " +
                        "WHERE c.CONSTRAINT_TYPE = 'PRIMARY KEY' AND c.TABLE_NAME = " + ParameterMarker(pDatabase, "@Table"), "@Table", sTable);
                case Database.OracleXE:
                    return ListFirstColumn(pDatabase,
                        "SELECT cc.COLUMN_NAME FROM USER_CONSTRAINTS c INNER JOIN USER_CONS_COLUMNS cc ON cc.CONSTRAINT_NAME = c.CONSTRAINT_NAME " +
                        "WHERE c.CONSTRAINT_TYPE = 'P' AND c.TABLE_NAME = " + ParameterMarker(pDatabase, "@Table"), "@Table", sTable);
                case Database.FirebirdEmbedded:
                    return ListFirstColumn(pDatabase,
                        "SELECT s.RDB$FIELD_NAME FROM RDB$RELATION_CONSTRAINTS c INNER JOIN RDB$INDEX_SEGMENTS s ON s.RDB$INDEX_NAME = c.RDB$INDEX_NAME " +
                        "WHERE c.RDB$CONSTRAINT_TYPE = 'PRIMARY KEY' AND c.RDB$RELATION_NAME = " + ParameterMarker(pDatabase, "@Table"), "@Table", sTable);
                case Database.SQLite3:
                    // The pk field is the column's position in the key and is 0 for columns
                    // outside it, so pk > 0 keeps just the key columns.
                    return ListFirstColumn(pDatabase, "SELECT name FROM pragma_table_info(" + ParameterMarker(pDatabase, "@Table") + ") WHERE pk > 0", "@Table", sTable);
                case Database.MicrosoftAccess:
                    // In the Indexes restrictions the table name is the fifth position. Each key
                    // column has its own row, and only rows whose PRIMARY_KEY renders as "True"
                    // pass the filter.
                    return ListSchema(pDatabase, "Indexes", new string[] { null, null, null, null, sTable }, "COLUMN_NAME", "PRIMARY_KEY", "True");
            }
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return null;
    }

    /// <summary>
    /// Names of the indexes on sTable, as a case-insensitive Hashtable.
    /// </summary>
    public static Hashtable ListIndexes(CDatabase pDatabase, string sTable)
    {
        try {
            switch (pDatabase.m_iType) {
                case Database.MySQL: {
                        Hashtable pResult = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        // SHOW INDEX returns one row per indexed column. Keying on Key_name lists
                        // a composite index once, and the primary key appears as PRIMARY.
                        if (!pQuery.Query("SHOW INDEX FROM " + QuoteTable(pDatabase, sTable), Alert.Never)) {
                            return null;
                        }

                        while (pQuery.Fetch()) {
                            string sName = pQuery.Value("Key_name", typeof(string)) as string;
                            if (sName != null) {
                                pResult[sName] = sName;
                            }
                        }

                        pQuery.Close();
                        return pResult;
                    }
                case Database.MicrosoftSQL:
                    // A heap has a row with a NULL name in sys.indexes, which the IS NOT NULL test
                    // leaves out.
                    return ListFirstColumn(pDatabase, "SELECT name FROM sys.indexes WHERE name IS NOT NULL AND object_id = OBJECT_ID(" + ParameterMarker(pDatabase, "@Table") + ")", "@Table", sTable);
                case Database.SQLCompactEdition:
                    return ListFirstColumn(pDatabase, "SELECT INDEX_NAME FROM INFORMATION_SCHEMA.INDEXES WHERE TABLE_NAME = " + ParameterMarker(pDatabase, "@Table"), "@Table", sTable);
                case Database.PostgreSQL:
                    return ListFirstColumn(pDatabase, "SELECT indexname FROM pg_indexes WHERE schemaname = current_schema() AND tablename = " + ParameterMarker(pDatabase, "@Table"), "@Table", sTable);
                case Database.OracleXE:
                    return ListFirstColumn(pDatabase, "SELECT INDEX_NAME FROM USER_INDEXES WHERE TABLE_NAME = " + ParameterMarker(pDatabase, "@Table"), "@Table", sTable);
                case Database.FirebirdEmbedded:
                    return ListFirstColumn(pDatabase, "SELECT RDB$INDEX_NAME FROM RDB$INDICES WHERE RDB$RELATION_NAME = " + ParameterMarker(pDatabase, "@Table"), "@Table", sTable);
                case Database.SQLite3:
                    return ListFirstColumn(pDatabase, "SELECT name FROM sqlite_master WHERE type = 'index' AND tbl_name = " + ParameterMarker(pDatabase, "@Table"), "@Table", sTable);
                case Database.MicrosoftAccess:
                    return ListSchema(pDatabase, "Indexes", new string[] { null, null, null, null, sTable }, "INDEX_NAME", null, null);
            }
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return null;
    }

    /// <summary>
    /// The column type text for the engine: string by size (fixed varchar up to 255, then the text
    /// types), decimal(size, auxsize), date/time, boolean, 16/32/64-bit integers and binary by size.
    /// Returns null for a definition VerifyColumnDefinition rejects.
    /// </summary>
    public static string ColumnDefinition(CDatabase pDatabase, Type pType, ValueType iSize, ValueType iAuxSize)
    {
        try {
            // A rejected type or size combination gives null before any engine is consulted.
            if (!VerifyColumnDefinition(pType, iSize, iAuxSize)) {
                return null;
            }

            Database iType = pDatabase.m_iType;
            // A size left null counts as 0, so types that ignore size still pass through the
            // switches below.
            int iLength = iSize == null ? 0 : Convert.ToInt32(iSize);
            int iAux = iAuxSize == null ? 0 : Convert.ToInt32(iAuxSize);

            // For string and binary, the size chooses between a sized type and larger text types.
            // Example: on MySQL a size of 100 gives VARCHAR(100), and a size above Size255B but
            // within Size64K gives TEXT.
            if (pType == typeof(string)) {
                switch (iType) {
                    case Database.MySQL:
                        if (iLength <= Size255B) return "VARCHAR(" + iLength + ")";
                        if (iLength <= Size64K) return "TEXT";
                        if (iLength <= Size16M) return "MEDIUMTEXT";
                        return "LONGTEXT";
                    case Database.MicrosoftSQL:
                        // Example: 4000 gives NVARCHAR(4000), and 5000 gives NVARCHAR(MAX).
                        if (iLength <= 4000) return "NVARCHAR(" + iLength + ")";
                        return "NVARCHAR(MAX)";
                    case Database.SQLCompactEdition:
                        if (iLength <= 4000) return "NVARCHAR(" + iLength + ")";
                        return "NTEXT";
                    case Database.PostgreSQL:
                        if (iLength <= Size255B) return "VARCHAR(" + iLength + ")";
                        return "TEXT";
                    case Database.MicrosoftAccess:
                        if (iLength <= Size255B) return "VARCHAR(" + iLength + ")";
                        return "MEMO";
                    case Database.FirebirdEmbedded:
                        if (iLength <= 8191) return "VARCHAR(" + iLength + ")";
                        return "BLOB SUB_TYPE TEXT";
                    case Database.OracleXE:
                        if (iLength <= 4000) return "VARCHAR2(" + iLength + ")";
                        return "CLOB";
                    case Database.SQLite3:
                        // SQLite always gets TEXT, whatever the size.
                        return "TEXT";
                }
            } else if (pType == typeof(decimal)) {
                // iLength is the precision and iAux the scale, so 10 and 2 give DECIMAL(10,2),
                // NUMBER(10,2) on Oracle, or NUMERIC on SQLite.
                switch (iType) {
                    case Database.OracleXE:
                        return "NUMBER(" + iLength + "," + iAux + ")";
                    case Database.SQLite3:
                        return "NUMERIC";
                    case Database.MicrosoftAccess:
                        return "DECIMAL(" + iLength + "," + iAux + ")";
                    default:
                        return "DECIMAL(" + iLength + "," + iAux + ")";
                }
            } else if (pType == typeof(DateTime)) {
                switch (iType) {
                    case Database.MySQL: return "DATETIME";
                    case Database.MicrosoftSQL: return "DATETIME";
                    case Database.SQLCompactEdition: return "DATETIME";
                    case Database.PostgreSQL: return "TIMESTAMP";
                    case Database.MicrosoftAccess: return "DATETIME";
                    case Database.FirebirdEmbedded: return "TIMESTAMP";
                    case Database.OracleXE: return "DATE";
                    // SQLite keeps dates as TEXT; ConvertType parses such strings back into
                    // DateTime.
                    case Database.SQLite3: return "TEXT";
                }
            } else if (pType == typeof(Boolean)) {
                switch (iType) {
                    // GetColumnDefinition maps MySQL's tinyint(1) column type back to Boolean. The
                    // SMALLINT and NUMBER(1) forms come back as Boolean only when Boolean is the
                    // suggested type.
                    case Database.MySQL: return "TINYINT(1)";
                    case Database.MicrosoftSQL: return "BIT";
                    case Database.SQLCompactEdition: return "BIT";
                    case Database.PostgreSQL: return "BOOLEAN";
                    case Database.MicrosoftAccess: return "BIT";
                    case Database.FirebirdEmbedded: return "SMALLINT";
                    case Database.OracleXE: return "NUMBER(1)";
                    case Database.SQLite3: return "INTEGER";
                }
            } else if (pType == typeof(Int16)) {
                switch (iType) {
                    // Oracle stores every integer width as NUMBER with scale 0, so the integer
                    // type is recovered on reading only through the suggested type.
                    case Database.OracleXE: return "NUMBER(5)";
                    case Database.SQLite3: return "INTEGER";
                    default: return "SMALLINT";
                }
            } else if (pType == typeof(Int32)) {
                switch (iType) {
                    case Database.OracleXE: return "NUMBER(10)";
                    case Database.MicrosoftAccess: return "INTEGER";
                    default: return "INTEGER";
                }
            } else if (pType == typeof(Int64)) {
                switch (iType) {
                    case Database.OracleXE: return "NUMBER(19)";
                    // Access has no 64-bit integer type in this mapping, so DECIMAL(19,0) is used.
                    case Database.MicrosoftAccess: return "DECIMAL(19,0)";
                    case Database.SQLite3: return "INTEGER";
                    default: return "BIGINT";
                }
            } else if (pType == typeof(byte[])) {
                switch (iType) {
                    case Database.MySQL:
                        // These thresholds match the fixed sizes GetColumnDefinition gives
                        // tinyblob, blob and mediumblob, so reading a column back and defining it
                        // again picks the same type.
                        if (iLength <= Size255B) return "TINYBLOB";
                        if (iLength <= Size64K) return "BLOB";
                        if (iLength <= Size16M) return "MEDIUMBLOB";
                        return "LONGBLOB";
                    case Database.MicrosoftSQL: return "VARBINARY(MAX)";
                    case Database.SQLCompactEdition: return "IMAGE";
                    case Database.PostgreSQL: return "BYTEA";
                    case Database.MicrosoftAccess: return "LONGBINARY";
                    case Database.FirebirdEmbedded: return "BLOB SUB_TYPE 0";
                    case Database.OracleXE: return "BLOB";
                    case Database.SQLite3: return "BLOB";
                }
            }
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        // Reached for types or engines not matched above, and after a reported exception.
        return null;
    }

    /// <summary>
    /// Reads the definition of sTable.sColumn back into a .NET type, size and auxiliary size (the
    /// same triple ColumnDefinition takes). pSuggestedType decides between types the engine stores
    /// alike (a one-digit integer or bit read as bool, a 5-digit number as Int16 ...). With a cache
    /// the table's columns are read once and later calls are answered from it. Returns false when
    /// the column is missing or its type is not one of those ColumnDefinition writes.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool GetColumnDefinition(CDatabase pDatabase, string sTable, string sColumn, ref Type pType, ref ValueType iSize, ref ValueType iAuxSize, Type pSuggestedType, TGetColumnDefinitionCache pCache)
    {
        try {
            if (pCache == null) {
                // Without a cache from the caller, a fresh one is used for this call only, so
                // nothing is reused between calls.
                pCache = new TGetColumnDefinitionCache();
            }

            string sKey = sTable + "." + sColumn;

            // On a miss, every column of the table is fetched and cached in one query, so later
            // columns of the same table are answered from the cache. A column still absent after
            // filling causes a new query on the next call.
            if (pCache[sKey] == null) {
                string sQuery = null;

                // Only these engines are supported; all others return false without querying.
                switch (pDatabase.m_iType) {
                    case Database.MySQL:
                        sQuery = "SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, COLUMN_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = " + ParameterMarker(pDatabase, "@Table");
                        break;
                    case Database.MicrosoftSQL:
                    case Database.SQLCompactEdition:
                        sQuery = "SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = " + ParameterMarker(pDatabase, "@Table");
                        break;
                    case Database.PostgreSQL:
                        sQuery = "SELECT column_name, data_type, character_maximum_length, numeric_precision, numeric_scale FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = " + ParameterMarker(pDatabase, "@Table");
                        break;
                    case Database.OracleXE:
                        // The Oracle columns are aliased and put in the same order, so the
                        // row-reading code below works unchanged.
                        sQuery = "SELECT COLUMN_NAME, DATA_TYPE, CHAR_LENGTH AS CHARACTER_MAXIMUM_LENGTH, DATA_PRECISION AS NUMERIC_PRECISION, DATA_SCALE AS NUMERIC_SCALE FROM USER_TAB_COLUMNS WHERE TABLE_NAME = " + ParameterMarker(pDatabase, "@Table");
                        break;
                    default:
                        return false;
                }

                CDbQuery pQuery = new CDbQuery(pDatabase);
                pQuery.AddParameter("@Table", sTable);

                if (!pQuery.Query(sQuery, Alert.Never)) {
                    return false;
                }

                while (pQuery.Fetch()) {
                    object[] aValues = pQuery.Values();
                    Hashtable r = new Hashtable();
                    // Type names are lowercased because engines differ in case, for example
                    // Oracle's VARCHAR2, and the switch below uses lowercase labels.
                    r["DATA_TYPE"] = (Convert.ToString(aValues[1]) ?? "").ToLowerInvariant();
                    r["CHARACTER_MAXIMUM_LENGTH"] = aValues[2] is DBNull ? null : aValues[2];
                    r["NUMERIC_PRECISION"] = aValues[3] is DBNull ? null : aValues[3];
                    r["NUMERIC_SCALE"] = aValues[4] is DBNull ? null : aValues[4];
                    // Only the MySQL query has a sixth column; other engines store an empty
                    // string, which never equals tinyint(1).
                    r["COLUMN_TYPE"] = aValues.Length > 5 ? (Convert.ToString(aValues[5]) ?? "").ToLowerInvariant() : "";
                    // The cache key uses the trimmed column name, so padded names from the
                    // catalogue match the caller's plain name.
                    pCache[sTable + "." + Convert.ToString(aValues[0]).Trim()] = r;
                }

                pQuery.Close();
                pQuery.ClearParameters();
            }

            Hashtable pValues = pCache[sKey] as Hashtable;

            if (pValues == null) {
                return false;
            }

            string sDataType = pValues["DATA_TYPE"] as string;
            object pLength = pValues["CHARACTER_MAXIMUM_LENGTH"];
            object pPrecision = pValues["NUMERIC_PRECISION"];
            object pScale = pValues["NUMERIC_SCALE"];
            string sColumnType = pValues["COLUMN_TYPE"] as string;

            // The outputs are reset, so types without a size return null sizes instead of values
            // left over from the caller.
            pType = null;
            iSize = null;
            iAuxSize = null;

            switch (sDataType) {
                case "char": case "varchar": case "nchar": case "nvarchar": case "varchar2": case "nvarchar2":
                case "character varying": case "character":
                    pType = typeof(string);
                    // SQL Server reports -1 for (MAX).
                    iSize = pLength == null || Convert.ToInt64(pLength) < 0 || Convert.ToInt64(pLength) > Size4G ? Size4G : Convert.ToInt32(pLength);
                    break;
                case "text": case "ntext": case "tinytext": case "mediumtext": case "longtext": case "clob": case "memo":
                    pType = typeof(string);
                    // Text types usually report no length or 0, which becomes Size4G.
                    iSize = pLength == null || Convert.ToInt64(pLength) <= 0 || Convert.ToInt64(pLength) > Size4G ? Size4G : Convert.ToInt32(pLength);
                    break;
                case "decimal": case "numeric": case "number": case "money":
                    // Example: Oracle NUMBER(10,0) with Int32 suggested gives Int32 and no sizes,
                    // while NUMBER(10,2) gives decimal, 10, 2. A number with no precision gives
                    // decimal with precision 38 and scale 0.
                    if (pScale != null && Convert.ToInt32(pScale) == 0 && pPrecision != null && (pSuggestedType == typeof(Int16) || pSuggestedType == typeof(Int32) || pSuggestedType == typeof(Int64) || pSuggestedType == typeof(Boolean))) {
                        pType = pSuggestedType;
                    } else {
                        pType = typeof(decimal);
                        iSize = pPrecision == null ? 38 : Convert.ToInt32(pPrecision);
                        iAuxSize = pScale == null ? 0 : Convert.ToInt32(pScale);
                    }
                    break;
                case "datetime": case "datetime2": case "smalldatetime": case "date": case "timestamp": case "timestamp without time zone":
                    pType = typeof(DateTime);
                    break;
                case "bit": case "boolean":
                    pType = typeof(Boolean);
                    break;
                case "tinyint":
                    // MySQL's tinyint(1) is read as Boolean whatever is suggested; other tinyint
                    // columns give Int16 unless Boolean is suggested.
                    pType = (sColumnType == "tinyint(1)" || pSuggestedType == typeof(Boolean)) ? typeof(Boolean) : typeof(Int16);
                    break;
                case "smallint":
                    pType = pSuggestedType == typeof(Boolean) ? typeof(Boolean) : typeof(Int16);
                    break;
                case "int": case "integer": case "mediumint":
                    pType = typeof(Int32);
                    break;
                case "bigint":
                    pType = typeof(Int64);
                    break;
                // Long binary types take their reported length, capped at Size4G; the three MySQL
                // blob types below get fixed sizes instead.
                case "blob": case "tinyblob": case "mediumblob": case "longblob": case "image": case "varbinary": case "binary": case "bytea": case "longbinary":
                    pType = typeof(byte[]);
                    iSize = pLength == null || Convert.ToInt64(pLength) <= 0 || Convert.ToInt64(pLength) > Size4G ? Size4G : Convert.ToInt32(pLength);
                    if (sDataType == "tinyblob") iSize = Size255B;
                    if (sDataType == "blob") iSize = Size64K;
                    if (sDataType == "mediumblob") iSize = Size16M;
                    break;
                default:
                    // Type names not listed, such as float, end the lookup with false.
                    return false;
            }

            return true;
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Number of rows in sTable, optionally restricted by the sWhere condition (without the WHERE
    /// keyword), run inside pDbTransaction when given. Returns -1 when the query fails.
    /// </summary>
    public static long Count(CDatabase pDatabase, string sTable, string sWhere, Alert iAlert, CDbTransaction pDbTransaction)
    {
        try {
            CDbQuery pQuery = new CDbQuery(pDatabase);
            // sWhere is appended as raw SQL, so any values in it must already be quoted, for
            // example with Quote.
            string sQuery = "SELECT COUNT(*) FROM " + QuoteTable(pDatabase, sTable);

            if (!(sWhere == null || sWhere.Equals(""))) {
                sQuery += " WHERE " + sWhere;
            }

            // iAlert is passed on to the query, unlike the catalogue helpers, which always stay
            // silent.
            if (!pQuery.Query(sQuery, iAlert, pDbTransaction)) {
                return -1;
            }

            long lCount = -1;

            // If no row comes back, lCount stays -1, the same value as a failed query.
            if (pQuery.Fetch()) {
                object[] aValues = pQuery.Values();
                // Convert.ToInt64 accepts whatever CLR numeric type the engine returns for COUNT.
                lCount = Convert.ToInt64(aValues[0], CultureInfo.InvariantCulture);
            }

            pQuery.Close();
            return lCount;
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return -1;
    }

    /// <summary>
    /// MAX(sColumn) of sTable (restricted by sWhere when given), or null for an empty table.
    /// Throws on a failed query so the callers can tell "no rows" from "error".
    /// </summary>
    private static object GetMaxId(CDatabase pDatabase, string sTable, string sColumn, string sWhere)
    {
        CDbQuery pQuery = new CDbQuery(pDatabase);
        string sQuery = "SELECT MAX(" + QuoteColumn(pDatabase, sColumn) + ") FROM " + QuoteTable(pDatabase, sTable);

        if (!(sWhere == null || sWhere.Equals(""))) {
            sQuery += " WHERE " + sWhere;
        }

        // GetMaxId throws with the database's last error, which the GetNextId callers catch and
        // turn into null.
        if (!pQuery.Query(sQuery)) {
            throw new Exception(pDatabase.m_sLastError);
        }

        object pMax = null;

        if (pQuery.Fetch()) {
            object[] aValues = pQuery.Values();
            // MAX over no rows returns one row holding NULL, which becomes null here and is
            // treated by callers as an empty table.
            if (aValues[0] != null && !(aValues[0] is DBNull)) {
                pMax = aValues[0];
            }
        }

        pQuery.Close();
        return pMax;
    }

    /// <summary>
    /// Next free id in sColumn: one above the largest (among rows matching sWhere), or
    /// iDefaultFirstId for no rows. Null when the query fails.
    /// </summary>
    public static ValueType GetNextIdInt16(CDatabase pDatabase, string sTable, string sColumn, Int16 iDefaultFirstId, string sWhere)
    {
        try {
            object pMax = GetMaxId(pDatabase, sTable, sColumn, sWhere);

            if (pMax == null) {
                return iDefaultFirstId;
            }

            // Example: a largest id of 41 gives 42, and an empty table gives iDefaultFirstId.
            return (Int16)(Convert.ToInt16(pMax, CultureInfo.InvariantCulture) + 1);
        } catch (Exception ex) {
            // Failures of the GetNextId methods are only logged, with no mail or dialog, and give
            // null.
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
        }
        return null;
    }

    /// <summary>
    /// As GetNextIdInt16, for Int32. With bUniqueId the id is also at least GetUniqueIdInt32()
    /// (seconds since 1970), so ids keep growing even after the highest rows were deleted.
    /// </summary>
    public static ValueType GetNextIdInt32(CDatabase pDatabase, string sTable, string sColumn, Int32 iDefaultFirstId, string sWhere, [MarshalAs(UnmanagedType.U1)] bool bUniqueId)
    {
        try {
            object pMax = GetMaxId(pDatabase, sTable, sColumn, sWhere);
            // Example: a largest id of 100 gives 101. If GetUniqueIdInt32 returns 5000 and
            // bUniqueId is set, the result is 5000.
            Int32 iNext = pMax == null ? iDefaultFirstId : Convert.ToInt32(pMax, CultureInfo.InvariantCulture) + 1;

            if (bUniqueId) {
                Int32 iUnique = GetUniqueIdInt32();
                if (iUnique > iNext) {
                    iNext = iUnique;
                }
            }

            return iNext;
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
        }
        return null;
    }

    /// <summary>
    /// Same as GetNextIdInt16 for Int64, without the unique-id floor.
    /// </summary>
    public static ValueType GetNextIdInt64(CDatabase pDatabase, string sTable, string sColumn, Int64 iDefaultFirstId, string sWhere)
    {
        try {
            object pMax = GetMaxId(pDatabase, sTable, sColumn, sWhere);

            if (pMax == null) {
                return iDefaultFirstId;
            }

            return Convert.ToInt64(pMax, CultureInfo.InvariantCulture) + 1;
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
        }
        return null;
    }

    /// <summary>
    /// Converts a value read from a data reader to pType (string, bool, the integer types,
    /// decimal, double, DateTime, byte[], Guid). Engines hand the same column back as different CLR
    /// types (a bool as 0/1 or "t", a decimal as double or string, char columns padded with
    /// blanks), so this evens them out. DBNull and null give null; a null pType returns the value
    /// as read.
    /// </summary>
    public static object ConvertType(CDatabase pDatabase, Type pType, object pValue)
    {
        if (pValue == null || pValue is DBNull) {
            return null;
        }

        // A value already of the wanted type is returned as is, except strings, which continue so
        // their padding is trimmed.
        if (pType == null || pType == typeof(object) || pType.IsInstanceOfType(pValue) && pType != typeof(string)) {
            return pValue;
        }

        if (pType == typeof(string)) {
            if (pValue is string) {
                // Fixed-width CHAR columns come back padded with blanks on SQL Server and Firebird.
                return (pValue as string).TrimEnd(' ');
            }
            if (pValue is byte[]) {
                // Binary columns read as text are decoded as UTF-8; the byte[] branch below
                // encodes the reverse way.
                return Encoding.UTF8.GetString(pValue as byte[]);
            }
            if (pValue is DateTime) {
                // Dates become invariant text without fractional seconds.
                return ((DateTime)pValue).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(pValue, CultureInfo.InvariantCulture);
        }

        if (pType == typeof(Boolean)) {
            if (pValue is string) {
                string sValue = (pValue as string).Trim().ToLowerInvariant();
                // Only these spellings count as true; any other text, such as "no" or "on", gives
                // false. Example: "T " trims to "t" and gives true.
                return sValue == "1" || sValue == "t" || sValue == "true" || sValue == "y" || sValue == "yes";
            }
            // Numeric values are true when nonzero, so 2 gives true and 0 gives false.
            return Convert.ToInt64(pValue, CultureInfo.InvariantCulture) != 0;
        }

        if (pType == typeof(DateTime)) {
            if (pValue is string) {
                // Parsing uses the invariant culture, matching dates that were stored as text, as
                // on SQLite.
                return DateTime.Parse(pValue as string, CultureInfo.InvariantCulture);
            }
            if (pValue is DateTimeOffset) {
                // The offset is dropped and the clock time is kept.
                return ((DateTimeOffset)pValue).DateTime;
            }
            if (pValue is TimeSpan) {
                // A time of day is placed on the first day of year 1, so 13:30 gives 0001-01-01
                // 13:30.
                return new DateTime(1, 1, 1).Add((TimeSpan)pValue);
            }
            return Convert.ToDateTime(pValue, CultureInfo.InvariantCulture);
        }

        if (pType == typeof(byte[])) {
            if (pValue is string) {
                return Encoding.UTF8.GetBytes(pValue as string);
            }
            return pValue;
        }

        if (pType == typeof(Guid)) {
            // The Guid is built from the value's text form, so its text must be in a format the
            // Guid constructor accepts.
            return new Guid(Convert.ToString(pValue, CultureInfo.InvariantCulture));
        }

        if (pValue is Boolean && (pType == typeof(Int16) || pType == typeof(Int32) || pType == typeof(Int64) || pType == typeof(decimal))) {
            // A Boolean read for a numeric column becomes 1 or 0 before the general conversion.
            pValue = ((Boolean)pValue) ? 1 : 0;
        }

        if (pValue is string) {
            // Padded numeric text is trimmed before the invariant conversion below.
            pValue = (pValue as string).Trim();
        }

        // A failed conversion throws to the caller because ConvertType has no catch. Double to
        // integer rounds to even, so 2.5 gives 2 and 3.5 gives 4.
        return Convert.ChangeType(pValue, pType, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Writes one line in the form "[3:17] &lt;start&gt; [12 ms] &lt;query&gt; ERROR:
    /// &lt;text&gt;". A missing number shows as "-", and a missing start or stop time shows
    /// "[running]" instead of the duration.
    /// </summary>
    private static void AppendQueryLogEntry(StringBuilder pOutput, TQueryLog pEntry)
    {
        pOutput.Append("[" + (pEntry.m_iConnectionNumber == null ? "-" : pEntry.m_iConnectionNumber.ToString()) + ":" + (pEntry.m_iQueryNumber == null ? "-" : pEntry.m_iQueryNumber.ToString()) + "] ");
        pOutput.Append(pEntry.m_pStarted == null ? "-" : ((DateTime)pEntry.m_pStarted).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));

        if (pEntry.m_pStarted != null && pEntry.m_pStopped != null) {
            // The duration is truncated to whole milliseconds, so 12.9 ms is shown as 12.
            pOutput.Append(" [" + (int)((DateTime)pEntry.m_pStopped - (DateTime)pEntry.m_pStarted).TotalMilliseconds + " ms]");
        } else {
            pOutput.Append(" [running]");
        }

        pOutput.Append(" " + pEntry.m_sQuery);

        if (pEntry.m_sError != null) {
            pOutput.Append(" ERROR: " + pEntry.m_sError);
        }

        pOutput.Append("\r\n");
    }

    /// <summary>
    /// The finished-query log (oldest first) as text, one query a line, for the error reports.
    /// </summary>
    public static string QueryLog()
    {
        try {
            StringBuilder pOutput = new StringBuilder();
            List<TQueryLog> aLog = GetQueryLog();

            // A null log gives an empty string rather than an exception.
            if (aLog != null) {
                foreach (TQueryLog pEntry in aLog) {
                    AppendQueryLogEntry(pOutput, pEntry);
                }
            }

            return pOutput.ToString();
        } catch (Exception ex) {
            // Failures are only logged, and an empty string is returned so the report that embeds
            // this text can still be built.
            CDebug.Debug(ex.Message);
        }
        return "";
    }

    /// <summary>
    /// The queries still running, as text, one a line with their index.
    /// </summary>
    public static string QueryIndex()
    {
        try {
            StringBuilder pOutput = new StringBuilder();
            Dictionary<uint, TQueryLog> pIndex = GetQueryIndex();

            if (pIndex != null) {
                foreach (KeyValuePair<uint, TQueryLog> p in pIndex) {
                    // Each line starts with its uint key in the index, followed by the same entry
                    // format as QueryLog.
                    pOutput.Append(p.Key + ": ");
                    AppendQueryLogEntry(pOutput, p.Value);
                }
            }

            return pOutput.ToString();
        } catch (Exception ex) {
            CDebug.Debug(ex.Message);
        }
        return "";
    }
}
