/*
 * Wraps one database connection for several engines and supplies static helpers that build
 * engine-specific SQL to create, drop and inspect databases, tables, columns, keys and indexes.
 * The type and connector in a DatabaseInfo choose the connection class in Connect. Through
 * per-type switches and the Quote methods, they also choose the dialect of every helper. Driver
 * classes for MySQL, Firebird and SQL Server Compact are found by reflection in CThirdParities and
 * cached there. Static state (the bounded query log, the query index map, the connection counter
 * and the unique-id clock) sits behind its own Mutex objects. Most methods report exceptions to
 * CDebug and return false, null or Unknown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;

partial class CDatabase {
    public static int m_iSlowLog = 10000;
    /// <summary>
    /// Maximum number of entries AppendQueryLog keeps in m_aQueryLog; the oldest entries are
    /// dropped from the front to stay within it.
    /// </summary>
    public static int m_iQueryLog = 100;
    /// <summary>
    /// Oldest-first list of query records, read and written only while m_pQueryLogMutex is held;
    /// GetQueryLog hands out copies of its entries, never the stored objects.
    /// </summary>
    static List<TQueryLog> m_aQueryLog = new List<TQueryLog>();
    /// <summary>
    /// Map from the numbers issued by AddQueryIndex to their query records; it shares
    /// m_pQueryLogMutex with the log list, so one lock covers both collections and the index
    /// counter.
    /// </summary>
    static Dictionary<uint, TQueryLog> m_pQueryIndex = new Dictionary<uint, TQueryLog>();
    /// <summary>
    /// Settings this instance connects with; m_iType and m_iConnector read through it and fall back
    /// to Unknown while it is null.
    /// </summary>
    public CDatabase.DatabaseInfo m_pDatabaseInfo;
    /// <summary>
    /// Connection object created by Connect; it stays null until Connect reaches the connector
    /// step, and each later Connect assigns a new object instead of reusing this one.
    /// </summary>
    public DbConnection m_pDatabase;
    /// <summary>
    /// Number taken from the static connection counter each time Connect opens a non-FileDb
    /// connection, so a reconnect gives the same instance a new number.
    /// </summary>
    public uint m_iConnectionNumber;
    /// <summary>
    /// Per-instance lock around p_sLastError and p_sLastQuery, so a thread reading m_sLastError
    /// sees a complete value written by another thread.
    /// </summary>
    public Mutex m_pMutex;
    /// <summary>
    /// Next candidate number for AddQueryIndex; it is only read and advanced while m_pQueryLogMutex
    /// is held.
    /// </summary>
    private static uint m_iQueryIndex;
    /// <summary>
    /// Lock for m_aQueryLog, m_pQueryIndex and m_iQueryIndex. It stays null until the first
    /// CDatabase is constructed, so the static query-log methods depend on that having happened;
    /// before it, WaitOne on null throws and the catch path reports it.
    /// </summary>
    private static Mutex m_pQueryLogMutex;
    /// <summary>
    /// Source of connection numbers, read and incremented under m_pConnectionCounterIndex in
    /// Connect.
    /// </summary>
    private static uint m_iConnectionCounter;
    /// <summary>
    /// Lock for m_iConnectionCounter, created by the first constructor in the same way as
    /// m_pQueryLogMutex.
    /// </summary>
    private static Mutex m_pConnectionCounterIndex;
    private Database p_iType;
    private Connector p_iConnector;
    private string p_sLastError;
    private string p_sLastQuery;
    /// <summary>
    /// Lock for GetUniqueIdInt32, so checking and updating the last issued id happens as one step
    /// across threads.
    /// </summary>
    public static Mutex m_pStaticMutex = new Mutex();
    /// <summary>
    /// Size limits for column definitions: 255, 65535 (2^16 - 1), 16777215 (2^24 - 1) and
    /// 2147483647 (Int32.MaxValue); Size4G is the upper bound VerifyColumnDefinition accepts for a
    /// string size.
    /// </summary>
    public static int Size255B = 255;
    public static int Size64K = 65535;
    public static int Size16M = 16777215;
    public static int Size4G = 2147483647;
    /// <summary>
    /// Number of rounds VerifyConnection makes, with a one-second sleep after each failed round, so
    /// with 6 it gives up after about six seconds plus reconnect time.
    /// </summary>
    public static int m_iVerifyConnectionRetries = 6;
    /// <summary>
    /// Last id issued by GetUniqueIdInt32; starting at -1 means the first call never matches it,
    /// because the seconds count it compares with is positive.
    /// </summary>
    public static int m_iUniqueIdInt32 = -1;
    /// <summary>
    /// Count of past seconds GetUniqueIdInt32 may still borrow: each call subtracts the current
    /// value from the id and then decrements it, which lets several ids be issued within one
    /// second.
    /// </summary>
    public static int m_iFreeUniqueIdInt32Seconds = 0;


    public static bool m_bDebug = false;



    /// <summary>
    /// Consturctor
    /// </summary>
    public CDatabase(CDatabase.DatabaseInfo pDatabaseInfo)
    {
        // Any failure in the constructor is reported through CDebug and swallowed, so construction
        // always completes, possibly with m_pDatabaseInfo still unset.
        try {
            m_pMutex = new Mutex();

            // The two static mutexes are created by the first instance only, and their counters
            // are reset to 0 at that point; later instances find them non-null and leave the
            // counters running.
            if (m_pQueryLogMutex == null) {
                m_pQueryLogMutex = new Mutex();
                m_iQueryIndex = 0;
            }

            if (m_pConnectionCounterIndex == null) {
                m_pConnectionCounterIndex = new Mutex();
                m_iConnectionCounter = 0;
            }

            // The type checks below read m_iType, which goes through m_pDatabaseInfo, so this
            // assignment has to come before them.
            m_pDatabaseInfo = pDatabaseInfo;

            // The driver library path must be set in CThirdParities before any SQL Server Compact
            // or Firebird type is looked up, because the Type is cached after the first lookup and
            // a path set later has no effect.
            if (this.m_iType == Database.SQLCompactEdition) {
                CDatabase.CThirdParities.m_sSqlCeLibraryFile = this.m_pDatabaseInfo.m_sLibraryFile;
            }

            if (this.m_iType == Database.FirebirdEmbedded) {
                CDatabase.CThirdParities.m_sFbLibraryFile = this.m_pDatabaseInfo.m_sLibraryFile;
            }
        } catch(Exception ex) {
            // Failures are reported rather than rethrown: the exception message and its trace,
            // plus the current call stack, go to CDebug's Debug, Write, SendMail and Show. Most
            // methods below repeat this block and then fall through to their default return value.
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }

    /// <summary>
    /// Engine type of this instance read from m_pDatabaseInfo; without settings it is Unknown,
    /// which makes Connect fail and sends every static helper to its default branch.
    /// </summary>
    public Database m_iType {
        get {
            try {
                if (this.m_pDatabaseInfo != null) {
                    return m_pDatabaseInfo.m_iType;
                }
            } catch(Exception ex) {
                string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
            return Database.Unknown;
        }
    }

    /// <summary>
    /// Connector read from m_pDatabaseInfo, or Unknown without settings; for FileDb it is normally
    /// Unknown, which Connect accepts for that type only.
    /// </summary>
    public Connector m_iConnector {
        get {
            try {
                if (this.m_pDatabaseInfo != null) {
                    return m_pDatabaseInfo.m_iConnector;
                }
            } catch(Exception ex) {
                string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
            return Connector.Unknown;
        }
    }

    /// <summary>
    /// Last error text for this instance, written by Connect and by the static helpers when they
    /// fail. Both accessors take m_pMutex, which belongs to the thread that acquired it, so WaitOne
    /// and ReleaseMutex run on the same thread. On failure the getter returns null.
    /// </summary>
    public string m_sLastError {
        get {
            try {
                string ret;

                m_pMutex.WaitOne();
                ret = p_sLastError;
                m_pMutex.ReleaseMutex();
                return ret;
            } catch(Exception ex) {
                string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
            return null;
        }

        set {
            try {
                m_pMutex.WaitOne();
                p_sLastError = value;
                m_pMutex.ReleaseMutex();
            } catch(Exception ex) {
                string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
        }
    }

    /// <summary>
    /// Last query text, guarded by the same m_pMutex as m_sLastError; in this class it is only
    /// stored and returned.
    /// </summary>
    public string m_sLastQuery {
        get {
            try {
                string ret;

                m_pMutex.WaitOne();
                ret = p_sLastQuery;
                m_pMutex.ReleaseMutex();
                return ret;
            } catch(Exception ex) {
                string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
            return null;
        }

        set {
            try {
                m_pMutex.WaitOne();
                p_sLastQuery = value;
                m_pMutex.ReleaseMutex();
            } catch(Exception ex) {
                string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
        }
    }

    /// <summary>
    /// Validates the settings, creates the connection object for the connector and type, opens it
    /// and numbers it. It returns false with m_sLastError set when a check or the open fails, and
    /// returns true for FileDb without opening anything. MarshalAs(U1) marshals the result as a
    /// one-byte value in interop calls.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Connect()
    {
        try {
            // The checks run in a fixed order (settings present, known type, known connector
            // except for FileDb, then MySQL credentials), and the first failing check decides the
            // message.
            if (m_pDatabaseInfo == null) {
                m_sLastError = CTranslator.Translate("AODatabase_4FBF6C6B", "Baza ni nastavljena.");
                return false;
            }

            Database iType = this.m_iType;

            if (iType == Database.Unknown) {
                m_sLastError = CTranslator.Translate("AODatabase_" + "4D08EBA1", "Baza ni nastavljena pravilno. Neznan tip baze.");
                return false;
            }

            // FileDb never opens a connection, so an Unknown connector is allowed for it.
            if (iType != Database.FileDb) {
                if (this.m_iConnector == Connector.Unknown) {
                    m_sLastError = CTranslator.Translate("AODatabase_" + "4D08EB9C", "Baza ni nastavljena pravilno. Neznan konektor.");
                    return false;
                }
            }

#pragma warning disable CA1508
            // Only MySQL requires address, user name and password up front, and an empty password
            // is rejected just like a null one; other engines leave bad settings to fail at Open.
            if (iType == Database.MySQL) {
                if (m_pDatabaseInfo.m_sAddress == null || m_pDatabaseInfo.m_sAddress.Equals("")) {
                    m_sLastError = CTranslator.Translate("AODatabase_" + "4D08EBA8", "Baza ni nastavljena pravilno. Nalov baze ni podan.");
                    return false;
                } else if (m_pDatabaseInfo.m_sUsername == null || m_pDatabaseInfo.m_sUsername.Equals("")) {
                    m_sLastError = CTranslator.Translate("AODatabase_" + "4D08EBAB", "Baza ni nastavljena pravilno. Uporabniško ime ni podano.");
                    return false;
                } else if (m_pDatabaseInfo.m_sPassword == null || m_pDatabaseInfo.m_sPassword.Equals("")) {
                    m_sLastError = CTranslator.Translate("AODatabase_" + "4D08EBAD", "Baza ni nastavljena pravilno. Geslo ni podano.");
                    return false;
                }
            }
#pragma warning restore CA1508

            // From here on, errors (including a failing Open) become the translated connect-error
            // message with the exception text appended in brackets, instead of going to CDebug.
            try {
                // ODBC uses the built-in OdbcConnection for any type; ADO needs a type-specific
                // driver class loaded by reflection, and only MySQL, SQL Server Compact and
                // Firebird have one.
                if (m_iConnector == Connector.ODBC) {
                    m_pDatabase = new OdbcConnection();
                } else if (m_iConnector == Connector.ADO) {
                    if (m_iType == Database.MySQL) {
                        m_pDatabase = CThirdParities.MySQLConnection();
                    } else if (m_iType == Database.SQLCompactEdition) {
                        m_pDatabase = CThirdParities.SqlCeConnection();
                    } else if (m_iType == Database.FirebirdEmbedded) {
                        m_pDatabase = CThirdParities.FbConnection();
                    } else {
                        m_sLastError = CTranslator.Translate("AODatabase_" + "52457EDD", "Konektor ADO ni podprt na izbranem tipu baze.");
                        return false;
                    }
                }

                // FileDb skips opening; if it was configured with the ODBC connector, an
                // OdbcConnection exists but stays closed and gets no number.
                if (m_iType != Database.FileDb) {
                    m_pDatabase.ConnectionString = m_pDatabaseInfo.ConnectionString();
                    m_pDatabase.Open();

                    // Numbers are handed out under their own mutex: with the counter at 7, this
                    // connection gets 7 and the next connection opened by any instance gets 8.
                    m_pConnectionCounterIndex.WaitOne();
                    this.m_iConnectionNumber = m_iConnectionCounter;
                    m_iConnectionCounter++;
                    m_pConnectionCounterIndex.ReleaseMutex();
                }

                // After each MySQL connect the server-wide packet limit is set to 16777216 bytes
                // (16 MiB); Alert.Never is passed and the result is not checked, so a refused
                // statement does not make Connect fail.
                if (m_iType == Database.MySQL) {
                    CDbQuery query = new CDbQuery(this);
                    query.Query("SET GLOBAL max_allowed_packet = 16777216;", CDatabase.Alert.Never);
                }

                return true;
            } catch(Exception ex) {
                m_sLastError = CTranslator.Translate("AODatabase_4D08EBDA", "Napaka pri povezovanju na bazo.") + " [" + ex.Message + "]";
                return false;
            }
        } catch(Exception ex) {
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
    /// Makes sure the connection is usable and reconnects when needed. A null connection first gets
    /// one Connect attempt. After that, each round checks IsConnected, waits while the state is
    /// Connecting, and calls Connect again when the state is Broken or Closed.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool VerifyConnection()
    {
        try {
            if (m_pDatabase == null) {
                // If this first Connect fails before a connection object exists, m_pDatabase is
                // still null, the State access in the loop throws, and the catch reports it and
                // returns false.
                if (Connect()) {
                    return true;
                }
            }

            for (int i = 0; i < m_iVerifyConnectionRetries; i++) {
                if (IsConnected()) {
                    return true;
                }

                // ConnectionState.Closed has the value 0, so it is compared with == here; masking
                // with & and comparing to Closed would match every state.
                if ((m_pDatabase.State & ConnectionState.Connecting) == ConnectionState.Connecting) { }
                else if ((m_pDatabase.State & ConnectionState.Broken) == ConnectionState.Broken || m_pDatabase.State == ConnectionState.Closed) {

                    if (Connect()) {
                        return true;
                    }
                }

                // The sleep also follows a Connecting state or a failed reconnect, so every
                // unsuccessful round costs one second.
                Thread.Sleep(1000);
            }
        } catch(Exception ex) {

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
    /// Any state carrying the Open, Executing or Fetching flag counts as connected; a null
    /// connection object counts as not connected.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsConnected()
    {
        try {
            if (m_pDatabase == null) {
                return false;
            } else if ((m_pDatabase.State & ConnectionState.Open) == ConnectionState.Open ||
                (m_pDatabase.State & ConnectionState.Executing) == ConnectionState.Executing  ||
                (m_pDatabase.State & ConnectionState.Fetching) == ConnectionState.Fetching) {

                return true;
            }
        } catch(Exception ex) {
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
    /// Closes the connection but keeps the object in m_pDatabase, so a later VerifyConnection sees
    /// the Closed state and reconnects. A failing Close is only passed to CDebug.Debug with its
    /// message and never reaches the outer report.
    /// </summary>
    public void Close()
    {
        try {
            if (m_pDatabase != null) {
                try {
                    m_pDatabase.Close();
                } catch (Exception ex) {
                    CDebug.Debug(ex.Message);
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
    }

    /// <summary>
    /// Adds a record to the bounded log. The locked flag is false exactly while the mutex is held,
    /// so the catch releases the mutex only when WaitOne succeeded and ReleaseMutex has not yet
    /// run.
    /// </summary>
    public static void AppendQueryLog(TQueryLog pQueryLog)
    {
        bool locked = true;

        try {
            m_pQueryLogMutex.WaitOne();
            locked = false;

            // Trimming happens before the add, so the list ends at m_iQueryLog entries: with the
            // limit 100 and 100 entries held, the oldest is removed, leaving 99, and the add makes
            // 100. The limit must be at least 1; with 0 or less the loop calls RemoveAt(0) on an
            // empty list, which throws, and the record is not added.
            while (m_aQueryLog.Count > m_iQueryLog - 1) {
                m_aQueryLog.RemoveAt(0);
            }

            m_aQueryLog.Add(pQueryLog);

            m_pQueryLogMutex.ReleaseMutex();
            locked = true;
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n";
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);

            if (locked == false) {
                m_pQueryLogMutex.ReleaseMutex();
            }
        }
    }

    /// <summary>
    /// Returns a snapshot: each record is copied field by field into a new TQueryLog under the
    /// lock, so callers can read the result without the mutex and later appends do not change it.
    /// On failure it returns null.
    /// </summary>
    public static List<TQueryLog> GetQueryLog()
    {
        bool locked = true;

        try {
            m_pQueryLogMutex.WaitOne();
            locked = false;
            List<TQueryLog> res = new List<TQueryLog>();

            foreach (TQueryLog v in m_aQueryLog) {
                TQueryLog o = new TQueryLog();
                o.m_pStarted = v.m_pStarted;
                o.m_pStopped = v.m_pStopped;
                o.m_sQuery = v.m_sQuery;
                o.m_sError = v.m_sError;
                o.m_iConnectionNumber = v.m_iConnectionNumber;
                o.m_iQueryNumber = v.m_iQueryNumber;
                res.Add(o);
            }

            m_pQueryLogMutex.ReleaseMutex();
            locked = true;
            return res;
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n";
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);

            if (locked == false) {
                m_pQueryLogMutex.ReleaseMutex();
            }
        }

        return null;
    }

    /// <summary>
    /// Stores a record under a fresh number and returns that number boxed as uint, or null on
    /// failure. The counter only moves forward; in the default unchecked context it wraps from
    /// uint.MaxValue to 0, and the loop then skips numbers still in use. Example: counter at 5 with
    /// 5 and 6 taken returns 7 and leaves the counter at 8.
    /// </summary>
    public static ValueType AddQueryIndex(TQueryLog pQueryLog)
    {
        bool locked = true;

        try {
            m_pQueryLogMutex.WaitOne();
            locked = false;

            uint index;

            for (;;) {
                index = m_iQueryIndex;
                m_iQueryIndex++;

                if (!m_pQueryIndex.ContainsKey(index)) {
                    break;
                }
            }

            m_pQueryIndex[index] = pQueryLog;

            m_pQueryLogMutex.ReleaseMutex();
            locked = true;
            return index;
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n";
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);

            if (locked == false) {
                m_pQueryLogMutex.ReleaseMutex();
            }
        }

        return null;
    }

    /// <summary>
    /// Frees a number issued by AddQueryIndex, and an unknown number is ignored; a freed number is
    /// not issued again until the counter wraps around to it.
    /// </summary>
    public static void RemoveQueryIndex(uint iQueryIndex)
    {
        bool locked = true;

        try {
            m_pQueryLogMutex.WaitOne();
            locked = false;

            if (m_pQueryIndex.ContainsKey(iQueryIndex)) {
                m_pQueryIndex.Remove(iQueryIndex);
            }

            m_pQueryLogMutex.ReleaseMutex();
            locked = true;
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n";
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);

            if (locked == false) {
                m_pQueryLogMutex.ReleaseMutex();
            }
        }
    }

    /// <summary>
    /// Snapshot of the index map, keyed by the same numbers, with each record copied under the
    /// lock; it returns null on failure.
    /// </summary>
    public static Dictionary<uint, TQueryLog> GetQueryIndex()
    {
        bool locked = true;

        try {
            m_pQueryLogMutex.WaitOne();
            locked = false;

            Dictionary<uint, TQueryLog> res = new Dictionary<uint, TQueryLog>();

            foreach (KeyValuePair<uint, TQueryLog> i in m_pQueryIndex) {
                var iQueryIndex = i.Key;
                var v = i.Value;

                TQueryLog o = new TQueryLog();
                o.m_pStarted = v.m_pStarted;
                o.m_pStopped = v.m_pStopped;
                o.m_sQuery = v.m_sQuery;
                o.m_sError = v.m_sError;
                o.m_iConnectionNumber = v.m_iConnectionNumber;
                o.m_iQueryNumber = v.m_iQueryNumber;
                res[iQueryIndex] = o;
            }

            m_pQueryLogMutex.ReleaseMutex();
            locked = true;
            return res;
        } catch (Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n";
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);

            if (locked == false) {
                m_pQueryLogMutex.ReleaseMutex();
            }
        }

        return null;
    }

    /// <summary>
    /// Function checks, if database exists
    /// </summary>
    /// <returns>True, if database exists</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool DatabaseExists(CDatabase pDatabase)
    {
        try {
            // File-based engines only test whether m_sDbFile exists. Server engines call
            // ListDatabases and look up m_sDatabase in the returned table, whose indexer gives
            // null for a missing key. Any type without a case here (OracleXE, FileDb or Unknown)
            // reports false.
            switch (pDatabase.m_iType) {
                case Database.FirebirdEmbedded: {
                        return File.Exists(pDatabase.m_pDatabaseInfo.m_sDbFile);
                    }
                case Database.SQLite3: {
                        return File.Exists(pDatabase.m_pDatabaseInfo.m_sDbFile);
                    }
                case Database.MicrosoftAccess: {
                        return File.Exists(pDatabase.m_pDatabaseInfo.m_sDbFile);
                    }
                case Database.SQLCompactEdition: {
                        return File.Exists(pDatabase.m_pDatabaseInfo.m_sDbFile);
                    }
                case Database.MySQL: {
                        Hashtable pDatabases = ListDatabases(pDatabase);

                        if (pDatabases[pDatabase.m_pDatabaseInfo.m_sDatabase] != null) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftSQL: {
                        Hashtable pDatabases = ListDatabases(pDatabase);

                        if (pDatabases[pDatabase.m_pDatabaseInfo.m_sDatabase] != null) {
                            return true;
                        }

                        break;
                    }
                case Database.PostgreSQL: {
                        Hashtable pDatabases = ListDatabases(pDatabase);

                        if (pDatabases[pDatabase.m_pDatabaseInfo.m_sDatabase] != null) {
                            return true;
                        }

                        break;
                    }
            }
        } catch(Exception ex) {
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
    /// These convenience overloads forward to the full GetNextId versions with a null where clause;
    /// the Int32 versions also pass false as the last argument.
    /// </summary>
    public static ValueType GetNextIdInt16(CDatabase pDatabase, string sTable, string sColumn, Int16 iDefaultFirstId)
    {
        return GetNextIdInt16(pDatabase, sTable, sColumn, iDefaultFirstId, null);
    }

    public static ValueType GetNextIdInt32(CDatabase pDatabase, string sTable, string sColumn, Int32 iDefaultFirstId, string sWhere)
    {
        return GetNextIdInt32(pDatabase, sTable, sColumn, iDefaultFirstId, sWhere, false);
    }

    public static ValueType GetNextIdInt32(CDatabase pDatabase, string sTable, string sColumn, Int32 iDefaultFirstId)
    {
        return GetNextIdInt32(pDatabase, sTable, sColumn, iDefaultFirstId, null, false);
    }

    public static ValueType GetNextIdInt64(CDatabase pDatabase, string sTable, string sColumn, Int64 iDefaultFirstId)
    {
        return GetNextIdInt64(pDatabase, sTable, sColumn, iDefaultFirstId, null);
    }

    /// <summary>
    /// Function creates database
    /// </summary>
    /// <returns>True in case of success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool CreateDatabase(CDatabase pDatabase)
    {
        try {
            // An existing database counts as success, so repeated calls return true without
            // running any statement.
            if (DatabaseExists(pDatabase)) {
                return true;
            }

            switch (pDatabase.m_iType) {
                // For SQL Server with no folder set, the statement is just CREATE DATABASE with
                // the name and the collation; with a folder, the folder is created if needed and
                // the data and log files are named after the database inside it.
                case Database.MicrosoftSQL: {
                        try {
                            CDbQuery pQuery = new CDbQuery(pDatabase);
                            string sDatabase = pDatabase.m_pDatabaseInfo.m_sDatabase;
                            StringBuilder sb = new StringBuilder();
                            sb.Append(@"CREATE DATABASE " + QuoteDatabase(pDatabase, sDatabase) + " ");
                            Boolean bFilesExist = false;

                            if (!(pDatabase.m_pDatabaseInfo.m_sDbFolder == null || pDatabase.m_pDatabaseInfo.m_sDbFolder.Equals(""))) {
                                if (!Directory.Exists(pDatabase.m_pDatabaseInfo.m_sDbFolder)) {
                                    Directory.CreateDirectory(pDatabase.m_pDatabaseInfo.m_sDbFolder);
                                }

                                string sDbFile, sLogFile;
                                // Example: folder D:\Data and database Sales give
                                // D:\Data\Sales.mdf and D:\Data\Sales.ldf. The database is
                                // attached from these files instead of created only when both
                                // already exist.
                                sDbFile = pDatabase.m_pDatabaseInfo.m_sDbFolder + @"\" + sDatabase + ".mdf";
                                sLogFile = pDatabase.m_pDatabaseInfo.m_sDbFolder + @"\" + sDatabase + ".ldf";
                                if (File.Exists(sDbFile) && File.Exists(sLogFile)) {
                                    bFilesExist = true;
                                }

                                if (!bFilesExist) {
                                    // New files start at 8192 KB. The data file grows in 2048 KB
                                    // steps without limit, and the log grows by 10% up to 2048 GB.
                                    sb.Append("ON PRIMARY ( " +
                                            "NAME = " + QuoteDatabase(pDatabase, sDatabase) + ", " +
                                            "FILENAME = " + Quote(pDatabase, sDbFile) + ", " +
                                            "SIZE = 8192KB , MAXSIZE = UNLIMITED, FILEGROWTH = 2048KB " +
                                        ") LOG ON ( " +
                                            "NAME = " + QuoteDatabase(pDatabase, sDatabase + "_log") + ", " +
                                            "FILENAME = " + Quote(pDatabase, sLogFile) + " " +
                                            ", SIZE = 8192KB , MAXSIZE = 2048GB , FILEGROWTH = 10% " +
                                        ") ");
                                } else {
                                    // Attaching reuses the existing files, so no names or sizes
                                    // are given beyond the two paths.
                                    sb.Append("ON ( " +
                                            "FILENAME = " + Quote(pDatabase, sDbFile) + " " +
                                        "), ( FILENAME = " + Quote(pDatabase, sLogFile) + " " +
                                        ") FOR ATTACH ");
                                }
                            }

                            // The collation clause is added only when the database is created, not
                            // when it is attached from existing files.
                            if (!bFilesExist) {
                                sb.Append(@"COLLATE SQL_Slovenian_Cp1250_CI_AS ");
                            }

                            // If Query returns false, the code breaks out of the switch and the
                            // method's final return gives false.
                            if (pQuery.Query(sb.ToString()) == true) {
                                return true;
                            }
                        } catch (Exception ex) {
                            pDatabase.m_sLastError = ex.Message;
                            return false;
                        }

                        break;
                    }
                // PostgreSQL needs only the bare statement; MySQL below also sets the character
                // set to UTF8.
                case Database.PostgreSQL: {
                        try {
                            CDbQuery pQuery = new CDbQuery(pDatabase);

                            if (pQuery.Query(@"CREATE DATABASE " + QuoteDatabase(pDatabase, pDatabase.m_pDatabaseInfo.m_sDatabase)) == true) {
                                return true;
                            }
                        } catch (Exception ex) {
                            pDatabase.m_sLastError = ex.Message;
                            return false;
                        }

                        break;
                    }
                case Database.MySQL: {
                        try {
                            CDbQuery pQuery = new CDbQuery(pDatabase);

                            if (pQuery.Query(@"CREATE DATABASE " + QuoteDatabase(pDatabase, pDatabase.m_pDatabaseInfo.m_sDatabase) + " CHARACTER SET UTF8") == true) {
                                return true;
                            }
                        } catch (Exception ex) {
                            pDatabase.m_sLastError = ex.Message;
                            return false;
                        }

                        break;
                    }
                // Firebird's CreateDatabase is invoked by reflection on the driver connection type
                // with the connection string. Any exception becomes m_sLastError, with its inner
                // exception text in brackets; otherwise the call counts as success.
                case Database.FirebirdEmbedded: {
                        try {
                            CDynamicInvoke.InvokeMember(CThirdParities.FbConnectionType(), CThirdParities.FbConnection(), "CreateDatabase", new object[] { pDatabase.m_pDatabaseInfo.ConnectionString() });
                            return true;
                        } catch (Exception ex) {
                            pDatabase.m_sLastError = ex.Message + "[" + ex.InnerException + "]";
                            return false;
                        }
                    }
                // For SQL Server Compact, an engine object built from the connection string
                // creates the file, and its CreateDatabase is invoked without arguments.
                case Database.SQLCompactEdition: {
                        try {
                            CDynamicInvoke.InvokeMember(CThirdParities.SqlCeEngineType(), CThirdParities.SqlCeEngine(pDatabase.m_pDatabaseInfo.ConnectionString()), "CreateDatabase", null);

                            return true;
                        } catch (Exception ex) {
                            pDatabase.m_sLastError = ex.Message;
                            return false;
                        }
                    }
                // SQLite3 has no create step here and reports success; Access, Oracle XE and
                // FileDb have no case and fall through to false.
                case Database.SQLite3: {
                        return true;
                    }
            }
        } catch(Exception ex) {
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
    /// Attaches an existing SQL Server database from its .mdf and .ldf files in m_sDbFolder; other
    /// types return false unless the database already exists. Each missing setting or file sets its
    /// own English message in m_sLastError and returns false before any query runs.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool AttachDatabase(CDatabase pDatabase)
    {
        try {
            if (DatabaseExists(pDatabase)) {
                return true;
            }

            switch (pDatabase.m_iType) {
                case Database.MicrosoftSQL: {
                        try {
                            if (pDatabase.m_pDatabaseInfo.m_sDbFolder == null || pDatabase.m_pDatabaseInfo.m_sDbFolder.Equals("")) {
                                pDatabase.m_sLastError = "Database folder not set.";
                                return false;
                            }

                            if (pDatabase.m_pDatabaseInfo.m_sDatabase == null || pDatabase.m_pDatabaseInfo.m_sDatabase.Equals("")) {
                                pDatabase.m_sLastError = "Database name not set.";
                                return false;
                            }

                            // Here the paths are joined with a forward slash: folder /srv/db and
                            // database Sales give /srv/db/Sales.mdf and /srv/db/Sales.ldf.
                            string sDbFile = pDatabase.m_pDatabaseInfo.m_sDbFolder + @"/" + pDatabase.m_pDatabaseInfo.m_sDatabase + ".mdf";
                            string sLogFile = pDatabase.m_pDatabaseInfo.m_sDbFolder + @"/" + pDatabase.m_pDatabaseInfo.m_sDatabase + ".ldf";

                            if (!File.Exists(sDbFile)) {
                                pDatabase.m_sLastError = "Database file not exists. [" + sDbFile + "].";
                                return false;
                            }

                            if (!File.Exists(sLogFile)) {
                                pDatabase.m_sLastError = "Database log file not exists. [" + sLogFile + "].";
                                return false;
                            }

                            CDbQuery pQuery = new CDbQuery(pDatabase);
                            string sDatabase = pDatabase.m_pDatabaseInfo.m_sDatabase;
                            StringBuilder sb = new StringBuilder();
                            sb.Append("CREATE DATABASE " + QuoteDatabase(pDatabase, sDatabase) + " ");
                            sb.Append("ON ( FILENAME = " + Quote(pDatabase, sDbFile) + " ), ( FILENAME = " + Quote(pDatabase, sLogFile) + " ) FOR ATTACH ");

                            if (pQuery.Query(sb.ToString()) == true) {
                                return true;
                            }
                        } catch(Exception ex) {
                            pDatabase.m_sLastError = ex.Message;
                            return false;
                        }

                        break;
                    }
            }
        } catch(Exception ex) {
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
    /// Function returns true, if column exists
    /// </summary>
    /// <param name="sTable">Name of table</param>
    /// <param name="sColumn">Name of column</param>
    /// <returns>True, if column exists</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool ColumnExists(CDatabase pDatabase, string sTable, string sColumn)
    {
        try {
            // FileDb has nothing to inspect here, so every column is reported as present; for
            // other engines the name is looked up in the table returned by ListColumns, where a
            // missing key gives null.
            if (pDatabase.m_iType == Database.FileDb) {
                return true;
            }

            Hashtable pColumns = ListColumns(pDatabase, sTable);

            if (pColumns[sColumn] != null) {
                return true;
            }
        } catch(Exception ex) {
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
    /// Function returns true, if table exists
    /// </summary>
    /// <param name="sTable">Name of table</param>
    /// <returns>True, if table exists</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool TableExists(CDatabase pDatabase, string sTable, TTableExistsCache pCache)
    {
        try {
            // Without a caller cache a temporary one is used and discarded, so every such call
            // lists all tables again.
            if (pCache == null) {
                pCache = new TTableExistsCache();
            }

            Hashtable pTables = null;

            // An empty cache is filled from ListTables, and that same call looks up in the
            // ListTables result, so that table's key comparison applies. Later calls with the
            // cache skip ListTables and look up in the cache, which ignores case. The cache is
            // never refreshed here: after creating or dropping a table, call Recache. A database
            // with no tables leaves the cache empty, so it is listed on every call.
            if (pCache.Count == 0) {
                pTables = ListTables(pDatabase);

                foreach (DictionaryEntry p in pTables) {
                    pCache[p.Key] = p.Value;
                }
            } else {
                pTables = pCache;
            }

            if (pTables[sTable] != null) {
                return true;
            }
        } catch(Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool TableExists(CDatabase pDatabase, string sTable)
    {
        return TableExists(pDatabase, sTable, null);
    }

    /// <summary>
    /// Function returns true, if primary key column exists
    /// </summary>
    /// <param name="sTable">Name of table</param>
    /// <param name="sColumn">Name of column</param>
    /// <returns>True, if column exists</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool PrimaryKeyExists(CDatabase pDatabase, string sTable, string sColumn)
    {
        try {
            // As in ColumnExists, FileDb always reports the key column as present; other engines
            // look the column up in ListPrimaryKeyColumns for the table.
            if (pDatabase.m_iType == Database.FileDb) {
                return true;
            }

            Hashtable pColumns = ListPrimaryKeyColumns(pDatabase, sTable);

            if (pColumns[sColumn] != null) {
                return true;
            }
        } catch(Exception ex) {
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
    /// Function returns true, if index exists
    /// </summary>
    /// <param name="sTable">Name of table</param>
    /// <param name="sName">Name of index</param>
    /// <returns>True, if index exists</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool IndexExists(CDatabase pDatabase, string sTable, string sName)
    {
        try {
            // FileDb always reports the index as present; other engines look up sName among the
            // table's indexes from ListIndexes.
            if (pDatabase.m_iType == Database.FileDb) {
                return true;
            }

            Hashtable pIndexes = ListIndexes(pDatabase, sTable);

            if (pIndexes[sName] != null) {
                return true;
            }
        } catch(Exception ex) {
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
    /// Function returns definition of column
    /// </summary>
    /// <param name="sTable">Name of table</param>
    /// <param name="sColumn">Name of column</param>
    /// <param name="pType">Type cast</param>
    /// <param name="iSize">Size</param>
    /// <param name="iAuxSize">Auxiliary size</param>
    /// <param name="pSuggestedType">Suggested type cast for column (in case that pType is null)</param>
    /// <returns>True in case of success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool GetColumnDefinition(CDatabase pDatabase, string sTable, string sColumn, ref Type pType, ref ValueType iSize, ref ValueType iAuxSize, Type pSuggestedType)
    {
        // Forwards with a null TGetColumnDefinitionCache, so this call shares no cached
        // definitions with other calls.
        return GetColumnDefinition(pDatabase, sTable, sColumn, ref pType, ref iSize, ref iAuxSize, pSuggestedType, (TGetColumnDefinitionCache)null);
    }

    /// <summary>
    /// Function removes database
    /// </summary>
    /// <returns>True, when database is removed if success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool DropDatabase(CDatabase pDatabase)
    {
        try {
            // A database that does not exist counts as already dropped. Only PostgreSQL, MySQL,
            // SQL Server and Firebird are handled; for any other type, an existing database leads
            // to false.
            if (DatabaseExists(pDatabase) == false) {
                return true;
            }

            switch (pDatabase.m_iType) {
                case Database.PostgreSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"DROP DATABASE " + QuoteDatabase(pDatabase, pDatabase.m_pDatabaseInfo.m_sDatabase)) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MySQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"DROP DATABASE " + QuoteDatabase(pDatabase, pDatabase.m_pDatabaseInfo.m_sDatabase)) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"DROP DATABASE " + QuoteDatabase(pDatabase, pDatabase.m_pDatabaseInfo.m_sDatabase)) == true) {
                            return true;
                        }

                        break;
                    }
                // Firebird drops through its driver connection type by reflection; an exception
                // sets m_sLastError and returns false, otherwise the result is true.
                case Database.FirebirdEmbedded: {
                        try {
                            CDynamicInvoke.InvokeMember(CThirdParities.FbConnectionType(), CThirdParities.FbConnection(), "DropDatabase", new object[] { pDatabase.m_pDatabaseInfo.ConnectionString() });
                        } catch (Exception ex) {
                            pDatabase.m_sLastError = ex.Message;
                            return false;
                        }

                        return true;
                    }
            }
        } catch(Exception ex) {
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
    /// Function creates table
    /// </summary>
    /// <param name="sTable">Name of table</param>
    /// <returns>True in case of success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool CreateTable(CDatabase pDatabase, string sTable)
    {
        try {
            // Only PostgreSQL, which accepts an empty column list, and Access create a table here,
            // and in both the table has no columns; every other type returns false.
            switch (pDatabase.m_iType) {
                case Database.PostgreSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"CREATE TABLE " + QuoteTable(pDatabase, sTable) + " ()") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftAccess: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"CREATE TABLE " + QuoteTable(pDatabase, sTable) + " ") == true) {
                            return true;
                        }

                        break;
                    }
            }
        } catch(Exception ex) {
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
    /// Function deletes table
    /// </summary>
    /// <param name="sTable">Name of table</param>
    /// <returns>True in case of success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool DropTable(CDatabase pDatabase, string sTable)
    {
        try {
            // Each server engine uses the same DROP TABLE statement with its own table quoting;
            // SQLite3 has no case and returns false.
            switch (pDatabase.m_iType) {
                case Database.PostgreSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"DROP TABLE " + QuoteTable(pDatabase, sTable) + "") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftAccess: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"DROP TABLE " + QuoteTable(pDatabase, sTable) + @"") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"DROP TABLE " + QuoteTable(pDatabase, sTable) + "") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.SQLCompactEdition: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"DROP TABLE " + QuoteTable(pDatabase, sTable) + "") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MySQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"DROP TABLE " + QuoteTable(pDatabase, sTable) + @"") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.FirebirdEmbedded: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"DROP TABLE " + QuoteTable(pDatabase, sTable) + "") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.OracleXE: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"DROP TABLE " + QuoteTable(pDatabase, sTable) + "") == true) {
                            return true;
                        }

                        break;
                    }
                // FileDb keeps each table as a folder named after it under m_sDbFolder and deletes
                // it with all its contents: folder /srv/filedb and table orders remove
                // /srv/filedb/orders. A failure is stored in m_sLastError and the method returns
                // false.
                case Database.FileDb: {
                        try {
                            Directory.Delete(pDatabase.m_pDatabaseInfo.m_sDbFolder + @"/" + sTable, true);
                            return true;
                        } catch (Exception ex) {
                            pDatabase.m_sLastError = ex.Message;
                        }

                        break;
                    }
            }
        } catch(Exception ex) {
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
    /// Function creates a new column
    /// </summary>
    /// <param name="sTable">Name of table</param>
    /// <param name="sColumn">Name of column</param>
    /// <param name="pType">Type cast</param>
    /// <param name="iSize">Size</param>
    /// <param name="iAuxSize">Auxiliary size</param>
    /// <param name="sAddons">Additional column definition</param>
    /// <returns>True in case of success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool CreateColumn(CDatabase pDatabase, string sTable, string sColumn, Type pType, ValueType iSize, ValueType iAuxSize, string sAddons)
    {
        try {
            // The type part comes from ColumnDefinition for the current engine, and sAddons is
            // appended after it verbatim, so any extra clause in it goes into the statement
            // unchanged.
            string sColumnDefinition = ColumnDefinition(pDatabase, pType, iSize, iAuxSize);

            if (sAddons == null) {
                sAddons = "";
            }

            // Most engines add the column in place with their own syntax. PostgreSQL and Access
            // use ADD COLUMN; SQL Server, SQL Server Compact and Firebird use ADD; Oracle XE wraps
            // the definition in ADD ( ... ).
            switch (pDatabase.m_iType) {
                case Database.PostgreSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" ADD COLUMN " + QuoteColumn(pDatabase, sColumn) + " " + sColumnDefinition + " " + sAddons) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftAccess: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" ADD COLUMN " + QuoteColumn(pDatabase, sColumn) + " " + sColumnDefinition + " " + sAddons) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" ADD " + QuoteColumn(pDatabase, sColumn) + " " + sColumnDefinition + " " + sAddons) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.SQLCompactEdition: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" ADD " + QuoteColumn(pDatabase, sColumn) + " " + sColumnDefinition + " " + sAddons) == true) {
                            return true;
                        }

                        break;
                    }
                // MySQL adds the column by copying the table. It creates new_<suffix> like the
                // original, adds the column, bulk-copies the rows, swaps the names and compares
                // row counts, then drops the old copy. The suffix is eight random characters, so
                // table orders with suffix kqzvbtaw uses new_kqzvbtaw and old_kqzvbtaw. Any
                // failing step returns false at once and leaves tables already made in place.
                case Database.MySQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        string sSuffix = CRandom.GetString(CRandom.SmallChars, 8);
                        string sNewTable = "new_" + sSuffix;
                        string sOldTable = "old_" + sSuffix;

                        // This row count is taken before any change and compared with the count
                        // after the name swap.
                        long lCountBefore = Count(pDatabase, sTable, null, 0, null);

                        // Create new
                        if (pQuery.Query(@"CREATE TABLE " + QuoteTable(pDatabase, sNewTable) + @" LIKE " + QuoteTable(pDatabase, sTable)) == false) {
                            return false;
                        }

                        // Add column
                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sNewTable) + @" ADD COLUMN " +
                            QuoteColumn(pDatabase, sColumn) + " " + sColumnDefinition + " " +
                            sAddons
                            ) == false) {

                            return false;
                        }

                        // DISABLE KEYS and ENABLE KEYS bracket the bulk copy. The INSERT relies on
                        // ADD COLUMN having appended the new column after all existing ones, so
                        // SELECT *, NULL lines the old columns up by position and gives every
                        // copied row NULL in the new column.
                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sNewTable) + @" DISABLE KEYS") == false) {
                            return false;
                        }

                        // Copy from old to new
                        if (pQuery.Query(@"INSERT INTO " + QuoteTable(pDatabase, sNewTable) + " SELECT *, NULL FROM " + QuoteTable(pDatabase, sTable) + " ") == false) {
                            return false;
                        }

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sNewTable) + @" ENABLE KEYS") == false) {
                            return false;
                        }

                        // Rename
                        if (pQuery.Query(@"RENAME TABLE " + QuoteTable(pDatabase, sTable) + " TO " + QuoteTable(pDatabase, sOldTable) + ", " + QuoteTable(pDatabase, sNewTable) + " TO " + QuoteTable(pDatabase, sTable) + " ") == false) {
                            return false;
                        }

                        // By now the original name points at the new table and the previous data
                        // sits in old_<suffix>, because one RENAME TABLE statement swapped both
                        // names. On a count mismatch, the old copy is kept, the panic text goes to
                        // CDebug.Write and SendMail, and false is returned.
                        long lCountAfter = Count(pDatabase, sTable, null, 0, null);
                        if (lCountBefore != lCountAfter) {
                            string sPanicMessage = "CDatabase::CreateColumn: Panic error, rows count mismatch when creating new column !! " +
                                    "Table [" + sTable + "] " +
                                    "OldTable [" + sOldTable + "] " +
                                    "NewTable [" + sNewTable + "] " +
                                    "OldCount [" + lCountBefore + "] " +
                                    "NewCount [" + lCountAfter + "]";

                            CDebug.Write(sPanicMessage);
                            CDebug.SendMail("Panic error", sPanicMessage);
                            return false;
                        }

                        // The old copy is dropped only after the counts matched; if the drop
                        // fails, the column has still been added but false is returned.
                        if (DropTable(pDatabase, sOldTable) == false) {
                            return false;
                        }

                        return true;
                    }
                case Database.FirebirdEmbedded: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" ADD " + QuoteColumn(pDatabase, sColumn) + " " + sColumnDefinition + " " + sAddons) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.OracleXE: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" ADD ( " + QuoteColumn(pDatabase, sColumn) + " " + sColumnDefinition + " " + sAddons + " ) ") == true) {
                            return true;
                        }

                        break;
                    }
                // FileDb reports success without any change; SQLite3 has no case and returns
                // false.
                case Database.FileDb: {
                        return true;
                    }
            }
        } catch(Exception ex) {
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
    /// Function deletes column
    /// </summary>
    /// <param name="sTable">Name of table</param>
    /// <param name="sColumn">Name of column</param>
    /// <returns>True in case of success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool DropColumn(CDatabase pDatabase, string sTable, string sColumn)
    {
        try {
            // Each engine drops the column in place, and Firebird's syntax omits the COLUMN
            // keyword. FileDb reports success without change; Access is handled, and SQLite3
            // returns false.
            switch (pDatabase.m_iType) {
                case Database.PostgreSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" DROP COLUMN " + QuoteColumn(pDatabase, sColumn) + "") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.FirebirdEmbedded: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" DROP " + QuoteColumn(pDatabase, sColumn) + "") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" DROP COLUMN " + QuoteColumn(pDatabase, sColumn) + "") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.SQLCompactEdition: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" DROP COLUMN " + QuoteColumn(pDatabase, sColumn) + "") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftAccess: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" DROP COLUMN " + QuoteColumn(pDatabase, sColumn) + "") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MySQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" DROP COLUMN " + QuoteColumn(pDatabase, sColumn) + @"") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.OracleXE: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" DROP COLUMN " + QuoteColumn(pDatabase, sColumn) + @"") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.FileDb: {
                        return true;
                    }
            }
        } catch(Exception ex) {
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
    /// Function adds primary key
    /// </summary>
    /// <param name="sTable">Name of table</param>
    /// <param name="sPrimaryKeyName">Name of primary key</param>
    /// <param name="aColumns">Columns of primary key</param>
    /// <returns>True in case of success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool AddPrimaryKey(CDatabase pDatabase, string sTable, string sPrimaryKeyName, string[] aColumns)
    {
        try {
            // Column lists are joined with ", ", so columns a and b give "a, b". PostgreSQL and
            // Oracle XE pass each column through QuoteColumn, which leaves it unchanged for those
            // engines; the others insert the names as given. A null aColumns throws and ends in
            // the catch with false, and an empty one yields an empty key list.
            switch (pDatabase.m_iType) {
                case Database.PostgreSQL: {
                        string s = "";

                        for (int i = 0; i < aColumns.Length; i++) {
                            if (s != "") {
                                s += ", ";
                            }

                            s += "" + QuoteColumn(pDatabase, aColumns[i]) + "";
                        }

                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        // The PostgreSQL statement uses sTable as given, without QuoteTable, and
                        // names no constraint, so sPrimaryKeyName is not used and the server
                        // chooses the key name.
                        if (pQuery.Query(@"ALTER TABLE " + sTable + " ADD PRIMARY KEY( " + s + " )") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftAccess: {
                        string s = "";

                        for (int i = 0; i < aColumns.Length; i++) {
                            if (s != "") {
                                s += ", ";
                            }

                            s += "" + aColumns[i] + "";
                        }

                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        // Access, SQL Server and SQL Server Compact name the constraint with
                        // sPrimaryKeyName inside double quotes.
                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" ADD CONSTRAINT """ + sPrimaryKeyName + "\" PRIMARY KEY( " + s + " )") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftSQL: {
                        string s = "";

                        for (int i = 0; i < aColumns.Length; i++) {
                            if (s != "") {
                                s += ", ";
                            }

                            s += "" + aColumns[i] + "";
                        }

                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" ADD CONSTRAINT """ + sPrimaryKeyName + "\" PRIMARY KEY( " + s + " )") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.SQLCompactEdition: {
                        string s = "";

                        for (int i = 0; i < aColumns.Length; i++) {
                            if (s != "") {
                                s += ", ";
                            }

                            s += "" + aColumns[i] + "";
                        }

                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" ADD CONSTRAINT """ + sPrimaryKeyName + "\" PRIMARY KEY( " + s + " )") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MySQL: {
                        string s = "";

                        for (int i = 0; i < aColumns.Length; i++) {
                            if (s != "") {
                                s += ", ";
                            }

                            s += "" + aColumns[i] + "";
                        }

                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        // MySQL takes no constraint name here, so sPrimaryKeyName is ignored for
                        // it.
                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + " ADD PRIMARY KEY( " + s + " )") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.OracleXE: {
                        string s = "";

                        for (int i = 0; i < aColumns.Length; i++) {
                            if (s != "") {
                                s += ", ";
                            }

                            s += "" + QuoteColumn(pDatabase, aColumns[i]) + "";
                        }

                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        // Oracle XE inserts the constraint name without quotes.
                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + " ADD CONSTRAINT " + sPrimaryKeyName + " PRIMARY KEY( " + s + " )") == true) {
                            return true;
                        }

                        break;
                    }
                // FileDb reports success without change; Firebird and SQLite3 have no case and
                // return false.
                case Database.FileDb: {
                        return true;
                    }
            }
        } catch(Exception ex) {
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
    /// Function deletes primary key
    /// </summary>
    /// <param name="sPrimaryKeyName">Name of primary key</param>
    /// <returns>True in case of success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool DropPrimaryKey(CDatabase pDatabase, string sTable, string sPrimaryKeyName)
    {
        try {
            // Constraint-based engines drop the key by sPrimaryKeyName; MySQL drops the table's
            // primary key without a name. FileDb succeeds without change, while Access, Firebird
            // and SQLite3 return false.
            switch (pDatabase.m_iType) {
                case Database.PostgreSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" DROP CONSTRAINT " + sPrimaryKeyName) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" DROP CONSTRAINT " + sPrimaryKeyName) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.SQLCompactEdition: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" DROP CONSTRAINT " + sPrimaryKeyName) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MySQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" DROP PRIMARY KEY") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.OracleXE: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" DROP CONSTRAINT " + sPrimaryKeyName + "") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.FileDb: {
                        return true;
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
        return false;
    }

    /// <summary>
    /// Function adds index
    /// </summary>
    /// <param name="sTable">Name of table</param>
    /// <param name="sIndexName">Name of index</param>
    /// <param name="aColumns">Columns of index</param>
    /// <param name="bUnique">Create unique index</param>
    /// <returns>True in case of success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool AddIndex(CDatabase pDatabase, string sTable, string sIndexName, string[] aColumns, [MarshalAs(UnmanagedType.U1)] bool bUnique)
    {
        try {
            // Each engine builds CREATE [UNIQUE] INDEX, except MySQL, which uses ALTER TABLE ...
            // ADD [UNIQUE] INDEX. Example on MySQL with bUnique true, table t, name ix and columns
            // a and b: ALTER TABLE `t` ADD UNIQUE INDEX `ix` ( `a`, `b` ). Access, SQLite3 and
            // FileDb have no case and return false.
            switch (pDatabase.m_iType) {
                case Database.PostgreSQL: {
                        string s = "";

                        for (int i = 0; i < aColumns.Length; i++) {
                            if (s != "") {
                                s += ", ";
                            }

                            s += "" + QuoteColumn(pDatabase, aColumns[i]) + "";
                        }

                        string sq = "CREATE ";

                        if (bUnique == true) { sq += "UNIQUE "; }

                        // PostgreSQL quotes the index name with QuoteColumn, which returns it
                        // unchanged for this engine, and requests a B-tree index.
                        sq += "INDEX " + QuoteColumn(pDatabase, sIndexName) + " ON " + QuoteTable(pDatabase, sTable) + " USING BTREE ( " + s + " )";

                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(sq) == true) {
                            return true;
                        }

                        break;
                    }
                // SQL Server, SQL Server Compact and Firebird insert the columns as given, while
                // PostgreSQL, MySQL and Oracle XE pass each through QuoteColumn. SQL Server, SQL
                // Server Compact and Oracle XE put the index name in double quotes; Firebird uses
                // it bare.
                case Database.MicrosoftSQL: {
                        string s = "";

                        for (int i = 0; i < aColumns.Length; i++) {
                            if (s != "") {
                                s += ", ";
                            }

                            s += aColumns[i];
                        }

                        string sq = "CREATE ";

                        if (bUnique == true) {
                            sq += "UNIQUE ";
                        }

                        sq += "INDEX \"" + sIndexName + "\" ON " + QuoteTable(pDatabase, sTable) + " ( " + s + " )";

                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(sq) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.SQLCompactEdition: {
                        string s = "";

                        for (int i = 0; i < aColumns.Length; i++) {
                            if (s != "") {
                                s += ", ";
                            }

                            s += "" + aColumns[i] + "";
                        }

                        string sq = "CREATE ";

                        if (bUnique == true) {
                            sq += "UNIQUE ";
                        }

                        sq += "INDEX \"" + sIndexName + "\" ON " + QuoteTable(pDatabase, sTable) + " ( " + s + " )";

                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(sq) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.FirebirdEmbedded: {
                        string s = "";

                        for (int i = 0; i < aColumns.Length; i++) {
                            if (s != "") {
                                s += ", ";
                            }

                            s += "" + aColumns[i] + "";
                        }

                        string sq = "CREATE ";

                        if (bUnique == true) {
                            sq += "UNIQUE ";
                        }

                        sq += "INDEX " + sIndexName + " ON " + QuoteTable(pDatabase, sTable) + " ( " + s + " )";

                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(sq) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MySQL: {
                        string s = "";

                        for (int i = 0; i < aColumns.Length; i++) {
                            if (s != "") {
                                s += ", ";
                            }

                            s += "" + QuoteColumn(pDatabase, aColumns[i]) + "";
                        }

                        string sq = "ALTER TABLE " + QuoteTable(pDatabase, sTable) + " ADD ";

                        if (bUnique == true) { sq += "UNIQUE "; }

                        sq += "INDEX `" + sIndexName + "` ( " + s + " )";

                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(sq) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.OracleXE: {
                        string s = "";

                        for (int i = 0; i < aColumns.Length; i++) {
                            if (s != "") {
                                s += ", ";
                            }

                            s += "" + QuoteColumn(pDatabase, aColumns[i]) + "";
                        }

                        string sq = "CREATE ";

                        if (bUnique == true) {
                            sq += "UNIQUE ";
                        }

                        sq += "INDEX \"" + sIndexName + "\" ON " + QuoteTable(pDatabase, sTable) + " ( " + s + " )";

                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(sq) == true) {
                            return true;
                        }

                        break;
                    }
            }
        } catch(Exception ex) {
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
    /// Function deletes index
    /// </summary>
    /// <param name="sIndexName">Name of index</param>
    /// <returns>True in case of success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool DropIndex(CDatabase pDatabase, string sTable, string sIndexName)
    {
        try {
            // PostgreSQL and Oracle XE drop by index name alone. SQL Server and SQL Server Compact
            // use table.index with only the table quoted, and MySQL drops through ALTER TABLE.
            // Firebird, Access, SQLite3 and FileDb return false.
            switch (pDatabase.m_iType) {
                case Database.PostgreSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"DROP INDEX " + QuoteColumn(pDatabase, sIndexName) + "") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.SQLCompactEdition: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"DROP INDEX " + QuoteTable(pDatabase, sTable) + "." + sIndexName + "") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);
                        if (pQuery.Query(@"DROP INDEX " + QuoteTable(pDatabase, sTable) + "." + sIndexName + "") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MySQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + " DROP INDEX `" + sIndexName + "`") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.OracleXE: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"DROP INDEX " + "\"" + sIndexName + "\"" + "") == true) {
                            return true;
                        }

                        break;
                    }
            }
        } catch(Exception ex) {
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
    /// Function quotes string to be used as table name
    /// </summary>
    /// <param name="sTable">Table name</param>
    /// <returns>Quoted string for table name</returns>
    public static string QuoteTable(CDatabase pDatabase, string sTable)
    {
        string sRet = null;

        try {
            // The name is placed between the engine's quote characters verbatim, so it must not
            // contain that character itself. For example, orders becomes `orders` on MySQL and
            // "orders" on SQL Server. Firebird, PostgreSQL, SQLite3 and Oracle XE get the name
            // unchanged. Types without a case, such as FileDb, return null, which string
            // concatenation in the callers turns into an empty string.
            switch (pDatabase.m_iType) {
                case Database.MySQL: {
                        sRet = "`" + sTable + "`";
                        break;
                    }
                case Database.FirebirdEmbedded: {
                        sRet = "" + sTable + "";
                        break;
                    }
                case Database.MicrosoftAccess: {
                        sRet = "\"" + sTable + "\"";
                        break;
                    }
                case Database.SQLCompactEdition: {
                        sRet = "\"" + sTable + "\"";
                        break;
                    }
                case Database.MicrosoftSQL: {
                        sRet = "\"" + sTable + "\"";
                        break;
                    }
                case Database.PostgreSQL: {
                        sRet = sTable;
                        break;
                    }
                case Database.SQLite3: {
                        sRet = sTable;
                        break;
                    }
                case Database.OracleXE: {
                        sRet = sTable;
                        break;
                    }
            }
        } catch(Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return sRet;
    }

    /// <summary>
    /// Function quotes string to be used as database name
    /// </summary>
    /// <param name="sDatabase">Database name</param>
    /// <returns>Quoted string for database name</returns>
    public static string QuoteDatabase(CDatabase pDatabase, string sDatabase)
    {
        string sRet = null;

        try {
            // Database names use the same scheme as QuoteTable, but only MySQL, Access, SQL Server
            // Compact, SQL Server and PostgreSQL are listed; any other type returns null.
            switch (pDatabase.m_iType) {
                case Database.MySQL: {
                        sRet = "`" + sDatabase + "`";
                        break;
                    }
                case Database.MicrosoftAccess: {
                        sRet = "\"" + sDatabase + "\"";
                        break;
                    }
                case Database.SQLCompactEdition: {
                        sRet = "\"" + sDatabase + "\"";
                        break;
                    }
                case Database.MicrosoftSQL: {
                        sRet = "\"" + sDatabase + "\"";
                        break;
                    }
                case Database.PostgreSQL: {
                        sRet = sDatabase;
                        break;
                    }
            }
        } catch(Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return sRet;
    }

    /// <summary>
    /// Function quotes string to be used as column name
    /// </summary>
    /// <param name="sColumn">Column name</param>
    /// <returns>Quoted string for column name</returns>
    public static string QuoteColumn(CDatabase pDatabase, string sColumn)
    {
        string sRet = null;

        try {
            // Column names follow exactly the same per-engine quoting as QuoteTable; PostgreSQL
            // code in this class also passes index names through it.
            switch (pDatabase.m_iType) {
                case Database.MySQL: {
                        sRet = "`" + sColumn + "`";
                        break;
                    }
                case Database.FirebirdEmbedded: {
                        sRet = "" + sColumn + "";
                        break;
                    }
                case Database.MicrosoftAccess: {
                        sRet = "\"" + sColumn + "\"";
                        break;
                    }
                case Database.SQLCompactEdition: {
                        sRet = "\"" + sColumn + "\"";
                        break;
                    }
                case Database.MicrosoftSQL: {
                        sRet = "\"" + sColumn + "\"";
                        break;
                    }
                case Database.PostgreSQL: {
                        sRet = sColumn;
                        break;
                    }
                case Database.SQLite3: {
                        sRet = sColumn;
                        break;
                    }
                case Database.OracleXE: {
                        sRet = sColumn;
                        break;
                    }
            }
        } catch(Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return sRet;
    }

    /// <summary>
    /// Returns database error
    /// </summary>
    /// <param name="pException">Exception to parse</param>
    /// <returns>Error or Unknown</returns>
    public static Error GetError(CDatabase pDatabase, Exception pException)
    {
        try {
            // Classification is by message prefix only and recognizes one case, a duplicate key.
            // The ODBC messages carry the SQLSTATE in brackets: 23000 is the integrity-constraint
            // class and 23505 is PostgreSQL's unique violation. MySQL over ADO and SQL Server
            // Compact are matched on their message text. Anything else, or a null exception, gives
            // Unknown.
            if (pException == null) {
                return Error.Unknown;
            }

            switch (pDatabase.m_iType) {
                case Database.MySQL: {
                        if (pDatabase.m_iConnector == Connector.ODBC) {
                            if (pException.Message.StartsWith("ERROR [23000]")) {
                                return Error.DuplicateIndex;
                            }
                        } else if (pDatabase.m_iConnector == Connector.ADO) {
                            if (pException.Message.StartsWith("Duplicate entry ")) {
                                return Error.DuplicateIndex;
                            }
                        }

                        break;
                    }
                case Database.MicrosoftSQL: {
                        if (pException.Message.StartsWith("ERROR [23000]")) {
                            return Error.DuplicateIndex;
                        }

                        break;
                    }
                case Database.PostgreSQL: {
                        if (pException.Message.StartsWith("ERROR [23505]")) {
                            return Error.DuplicateIndex;
                        }

                        break;
                    }
                case Database.OracleXE: {
                        if (pException.Message.StartsWith("ERROR [23000]")) {
                            return Error.DuplicateIndex;
                        }

                        break;
                    }
                case Database.SQLCompactEdition: {
                        if (pException.Message.StartsWith("A duplicate value cannot be inserted into a unique index.")) {
                            return Error.DuplicateIndex;
                        }

                        break;
                    }
            }
        } catch(Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return Error.Unknown;
    }

    /// <summary>
    /// Function modifies column definition
    /// </summary>
    /// <param name="sTable">Name of table</param>
    /// <param name="sColumn">Name of column</param>
    /// <param name="pType">Type cast</param>
    /// <param name="iSize">Size</param>
    /// <param name="iAuxSize">Auxiliary size</param>
    /// <returns>True in case of success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool ModifyColumnDefinition(CDatabase pDatabase, string sTable, string sColumn, Type pType, ValueType iSize, ValueType iAuxSize)
    {
        try {
            // The new definition comes from ColumnDefinition, and the clause differs by engine.
            // MySQL uses MODIFY COLUMN; SQL Server and SQL Server Compact use ALTER COLUMN;
            // PostgreSQL uses ALTER COLUMN ... TYPE; Oracle XE uses MODIFY ( ... ). FileDb
            // succeeds without change; Access, Firebird and SQLite3 return false.
            switch (pDatabase.m_iType) {
                case Database.MySQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" MODIFY COLUMN " + QuoteColumn(pDatabase, sColumn) + " " + ColumnDefinition(pDatabase, pType, iSize, iAuxSize)) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.MicrosoftSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" ALTER COLUMN " + QuoteColumn(pDatabase, sColumn) + " " + ColumnDefinition(pDatabase, pType, iSize, iAuxSize)) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.SQLCompactEdition: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" ALTER COLUMN " + QuoteColumn(pDatabase, sColumn) + " " + ColumnDefinition(pDatabase, pType, iSize, iAuxSize)) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.PostgreSQL: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" ALTER COLUMN " + QuoteColumn(pDatabase, sColumn) + " TYPE " + ColumnDefinition(pDatabase, pType, iSize, iAuxSize)) == true) {
                            return true;
                        }

                        break;
                    }
                case Database.OracleXE: {
                        CDbQuery pQuery = new CDbQuery(pDatabase);

                        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" MODIFY ( " + QuoteColumn(pDatabase, sColumn) + " " + ColumnDefinition(pDatabase, pType, iSize, iAuxSize) + " ) ") == true) {
                            return true;
                        }

                        break;
                    }
                case Database.FileDb: {
                        return true;
                    }
            }
        } catch(Exception ex) {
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
    /// Reads a table's storage engine from SHOW TABLE STATUS. Without a cache, the query is limited
    /// with LIKE to this table and the result is discarded after the call. With a cache, the query
    /// has no filter, so one call records the engine of every table under its upper-cased name.
    /// There is no catch block, so exceptions from the query or from reading values reach the
    /// caller.
    /// </summary>
    public static MySQLEngine MySQLGetEngine(CDatabase pDatabase, string sTable, TMySQLGetEngineCache pCache)
    {
        if (pDatabase.m_iType != Database.MySQL) {
            return MySQLEngine.Unknown;
        }

        CDbQuery pQuery = new CDbQuery(pDatabase);

        StringBuilder sq = new StringBuilder();
        sq.Append("SHOW TABLE STATUS ");

        if (pCache == null) {
            sq.Append("LIKE " + Quote(pDatabase, sTable) + " ");
        }

        if (pCache == null) {
            pCache = new TMySQLGetEngineCache();
        }

        // A table still absent from a supplied cache (for example, one created after the cache was
        // filled) runs the full query again on every call until it appears.
        if (pCache[sTable.ToUpper()] == null) {
            // A failed query returns Unknown and leaves the cache unchanged.
            if (pQuery.Query(sq.ToString()) == true) {
                while (pQuery.Fetch()) {
                    string sName = pQuery.Value("Name", typeof(string)) as string;
                    Hashtable r = new Hashtable();
                    r["Engine"] = pQuery.Value("Engine", typeof(string));
                    pCache[sName.ToUpper()] = r;
                }

                pQuery.Close();
            } else {
                return MySQLEngine.Unknown;
            }
        }

        Hashtable pValues = pCache[sTable.ToUpper()] as Hashtable;

        if (pValues == null) {
            return MySQLEngine.Unknown;
        }

        // The engine text is compared in lower case: InnoDB becomes innodb and maps to
        // MySQLEngine.InnoDB, while other engines such as MEMORY map to Unknown.
        string sEngine = (pValues["Engine"] as string).ToLower();

        if (sEngine.ToLower() == "myisam") {
            return MySQLEngine.MyISAM;
        } else if (sEngine.ToLower() == "innodb") {
            return MySQLEngine.InnoDB;
        } else {
            return MySQLEngine.Unknown;
        }
    }

    /// <summary>
    /// Function gets engine of table
    /// </summary>
    /// <returns>engince</returns>
    public static MySQLEngine MySQLGetEngine(CDatabase pDatabase, string sTable)
    {
        return MySQLGetEngine(pDatabase, sTable, null);
    }

    /// <summary>
    /// Function sets engine of table
    /// </summary>
    /// <returns>True in case of success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool MySQLSetEngine(CDatabase pDatabase, string sTable, MySQLEngine iMySQLEngine)
    {
        // Only MySQL tables and the two named engines are accepted; anything else returns false
        // without running a query.
        if (pDatabase.m_iType != Database.MySQL) {
            return false;
        }

        string sEngine = null;

        if (iMySQLEngine == MySQLEngine.InnoDB) {
            sEngine = "InnoDB";
        } else if (iMySQLEngine == MySQLEngine.MyISAM) {
            sEngine = "MyISAM";
        } else {
            return false;
        }

        CDbQuery pQuery = new CDbQuery(pDatabase);

        if (pQuery.Query(@"ALTER TABLE " + QuoteTable(pDatabase, sTable) + @" ENGINE = " + sEngine + "") == true) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Function verifies column definition
    /// </summary>
    /// <param name="pType">Type cast</param>
    /// <param name="iSize">Size</param>
    /// <param name="iAuxSize">Auxiliary size</param>
    /// <returns>True in case of success, else false</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool VerifyColumnDefinition(Type pType, ValueType iSize, ValueType iAuxSize)
    {
        try {
            // The rules depend on the type. A string needs a size from 1 to Size4G and no
            // auxiliary size; a decimal needs both sizes. DateTime, Boolean, Int16, Int32 and
            // Int64 need neither, and byte[] needs a size only. Any other type fails. Example: a
            // string with size 255 and null aux passes, but with size 0 it fails.
            if (pType == typeof(string)) {
                // The (int) casts unbox, so a size boxed as another type, such as a long, throws
                // InvalidCastException, which the catch reports before returning false.
                if (iSize != null && ((int)iSize) > 0 && ((int)iSize) <= Size4G && iAuxSize == null) {
                    return true;
                }
            } else if (pType == typeof(decimal)) {
                if (iSize != null && iAuxSize != null) {
                    return true;
                }
            } else if (pType == typeof(DateTime)) {
                if (iSize == null && iAuxSize == null) {
                    return true;
                }
            } else if (pType == typeof(Boolean)) {
                if (iSize == null && iAuxSize == null) {
                    return true;
                }
            } else if (pType == typeof(Int16)) {
                if (iSize == null && iAuxSize == null) {
                    return true;
                }
            } else if (pType == typeof(Int32)) {
                if (iSize == null && iAuxSize == null) {
                    return true;
                }
            } else if (pType == typeof(Int64)) {
                if (iSize == null && iAuxSize == null) {
                    return true;
                }
            } else if (pType == typeof(byte[])) {
                if (iSize != null && iAuxSize == null) {
                    return true;
                }
            }
        } catch(Exception ex) {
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
    /// Function returns unique id based on current time in seconds
    /// </summary>
    /// <returns>Unique id</returns>
    public static int GetUniqueIdInt32()
    {
        int iId = 0;

        // The static mutex makes reading, waiting and updating m_iUniqueIdInt32 one step across
        // threads; it is released after the catch, so an exception inside the loop still frees it.
        m_pStaticMutex.WaitOne();

        try {
            // The id is the whole number of seconds since the epoch built on the next line, minus
            // any borrowed seconds. Example: with the clock at 5000 and a bank of 2, calls within
            // that second give 4998, 4999, then 5000. Only the previous id is compared; a call
            // that lands on it sleeps 200 ms and tries again, so without a bank at most one id per
            // second is issued.
            do {
                DateTime pEpoch = new DateTime(1970, 1, 1, 0, 0, 0);
                iId = (int)(DateTime.UtcNow - pEpoch).TotalSeconds;

                if (m_iFreeUniqueIdInt32Seconds > 0) {
                    iId -= m_iFreeUniqueIdInt32Seconds;
                    m_iFreeUniqueIdInt32Seconds--;
                }

                if (iId == m_iUniqueIdInt32) {
                    Thread.Sleep(200);
                }
            } while (iId == m_iUniqueIdInt32);

            m_iUniqueIdInt32 = iId;
        } catch(Exception ex) {
            string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }

        m_pStaticMutex.ReleaseMutex();
        return iId;
    }

    /// <summary>
    /// Function checks, if object is of numeric type
    /// </summary>
    /// <returns>True, if object is numeric</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool IsNumeric(object pObject)
    {
        try {
            // Int16, Int32, Int64, decimal and double count as numeric, and no other type does, so
            // float, byte and the unsigned types return false. A null argument throws at GetType,
            // which the catch reports before returning false.
            Type pType = pObject.GetType();

            if (pType == typeof(Int16) || pType == typeof(Int32) || pType == typeof(Int64) || pType == typeof(decimal) || pType == typeof(double)) {
                return true;
            }
        } catch(Exception ex) {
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
    /// Holds the connection settings for one database, filled either from an XML element's
    /// attributes or field by field. The type and connector are linked: setting the type picks a
    /// default connector while none has been chosen.
    /// </summary>
    public class DatabaseInfo {
        private Database p_iType;
        private Connector p_iConnector;
        public string m_sDsn;
        public string m_sDriver;
        public string m_sUsername;
        public string m_sPassword;
        public string m_sDbFile;
        public string m_sAddress;
        public string m_sDatabase;
        /// <summary>
        /// m_sExtensions is not read from XML; it reaches the ODBC connection string only when set
        /// in code.
        /// </summary>
        public string m_sExtensions;
        public string m_sLibraryFile;
        public string m_sDbFolder;

        /// <summary>
        /// Attributes are read by name, and XmlElement.GetAttribute returns an empty string for a
        /// missing one; a null element leaves every setting unset, with type and connector Unknown.
        /// </summary>
        public DatabaseInfo(XmlElement pXmlOptions)
        {
            try {
                // Both fields start at Unknown explicitly, because the zero value of Database is
                // PostgreSQL and Connector has no zero member.
                p_iType = Database.Unknown;
                p_iConnector = Connector.Unknown;

                if (pXmlOptions == null) {
                    return;
                }

                // sType must be applied before sConnector. The type setter fills in a default
                // connector, which an explicit sConnector then overrides, while an empty
                // sConnector asks for the type's default again.
                this.m_sType = CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sType")) as string;
                this.m_sConnector = CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sConnector")) as string;
                this.m_sDsn = CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sDsn")) as string;
                this.m_sDbFile = CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sFile")) as string;
                this.m_sLibraryFile = CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sLibraryFile")) as string;
                this.m_sDriver = CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sDriver")) as string;
                this.m_sAddress = CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sAddress")) as string;
                this.m_sDatabase = CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sDatabase")) as string;
                this.m_sUsername = CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sUsername")) as string;
                this.m_sPassword = CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sPassword")) as string;
                this.m_sDbFolder = CXml.XmlToObj(typeof(string), pXmlOptions.GetAttribute("sDbFolder")) as string;
            } catch (Exception ex) {
                string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
        }

        public DatabaseInfo()
        {
            try {
                p_iType = Database.Unknown;
                p_iConnector = Connector.Unknown;
            } catch (Exception ex) {
                string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
        }

        /// <summary>
        /// Setting the type also sets the type's default connector while the connector is still
        /// Unknown, and a connector chosen earlier is kept. For example, a fresh object set to
        /// MySQL gets ODBC.
        /// </summary>
        public Database m_iType {
            get {
                try {
                } catch (Exception ex) {
                    string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return p_iType;
            }

            set {
                try {
                    p_iType = value;

                    if (m_iConnector == Connector.Unknown) {
                        SetDefaultConnector();
                    }
                } catch (Exception ex) {
                    string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }
            }
        }

        /// <summary>
        /// Read-only; the connector changes only through m_sConnector or through the default chosen
        /// when the type is set.
        /// </summary>
        public Connector m_iConnector {
            get {
                try {
                } catch (Exception ex) {
                    string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                        "STACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }

                return p_iConnector;
            }
        }

        /// <summary>
        /// Maps configuration names to Database values, with several names mapping to the same
        /// engine; anything unrecognized, including an empty string, gives Unknown. It has no
        /// getter.
        /// </summary>
        public string m_sType {
            set {
                try {
                    if (value == "MYSQLCON3" || value == "MYSQLCON5") {
                        m_iType = Database.MySQL;
                    } else if (value == "MSACCESS") {
                        m_iType = Database.MicrosoftAccess;
                    } else if (value == "POSTGRESQL") {
                        m_iType = Database.PostgreSQL;
                    } else if (value == "MSSQL" || value == "MSSQL8" || value == "MSSQL12") {
                        m_iType = Database.MicrosoftSQL;
                    } else if (value == "SQLCE") {
                        m_iType = Database.SQLCompactEdition;
                    } else if (value == "FIREBIRDEMB") {
                        m_iType = Database.FirebirdEmbedded;
                    } else if (value == "ORACLEXE") {
                        m_iType = Database.OracleXE;
                    } else if (value == "FILEDB") {
                        m_iType = Database.FileDb;
                    } else {
                        m_iType = Database.Unknown;
                    }
                } catch(Exception ex) {
                    string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                    CDebug.Debug(s);
                    CDebug.Write(s);
                    CDebug.SendMail("Debug report", s);
                    CDebug.Show(s, CDebug.Error);
                }
            }
        }

        /// <summary>
        /// ODBC and ADO are matched exactly and case-sensitively, and null or empty picks the
        /// type's default. Any other text gives Unknown, which Connect rejects for every type
        /// except FileDb.
        /// </summary>
        public string m_sConnector {
            set {
                if (value == "ODBC") {
                    p_iConnector = Connector.ODBC;
                } else if (value == "ADO") {
                    p_iConnector = Connector.ADO;
                } else if (value == null || value.Equals("")) {
                    SetDefaultConnector();
                } else {
                    p_iConnector = Connector.Unknown;
                }
            }
        }

        /// <summary>
        /// Builds the driver connection string for the current connector and type. It starts as
        /// null and is appended to, and C# concatenation treats null as empty. A connector with
        /// nothing to add therefore returns null, as does ADO for any type other than MySQL, SQL
        /// Server Compact or Firebird.
        /// </summary>
        public string ConnectionString()
        {
            string res = null;

            try {
                // ODBC keys are added only for non-empty settings, in a fixed order. Example for
                // SQL Server with driver D, user u, password p, address srv:1433 and database
                // shop:
                // DRIVER={D};UID=u;PWD=p;SERVER=srv;PORT=1433;DATABASE=shop;MARS_Connection=yes;
                if (this.m_iConnector == Connector.ODBC) {
                    if (!(m_sDsn == null || m_sDsn.Equals(""))) {
                        res += "DSN=" + m_sDsn + ";";
                    }

                    if (!(m_sDriver == null || m_sDriver.Equals(""))) {
                        res += "DRIVER={" + m_sDriver + "};";
                    }

                    if (!(m_sUsername == null || m_sUsername.Equals(""))) {
                        res += "UID=" + m_sUsername + ";";
                    }

                    if (!(m_sPassword == null || m_sPassword.Equals(""))) {
                        res += "PWD=" + m_sPassword + ";";
                    }

                    if (!(m_sAddress == null || m_sAddress.Equals(""))) {
                        // Oracle XE passes the whole address as DBQ. Other engines split host:port
                        // on ':' and add PORT only when exactly two parts result, so an address
                        // with more colons yields SERVER only. A non-numeric port makes int.Parse
                        // throw, and the catch then returns the string built so far.
                        if (m_iType == Database.OracleXE) {
                            res += "DBQ=" + m_sAddress + ";";
                        } else {
                            string[] aAddressSplit = m_sAddress.Split(':');
                            string sServer = aAddressSplit[0];
                            res += "SERVER=" + sServer + ";";

                            if (aAddressSplit.Length == 2) {
                                int iPort = int.Parse(aAddressSplit[1]);
                                res += "PORT=" + iPort + ";";
                            }
                        }
                    }

                    if (!(m_sDatabase == null || m_sDatabase.Equals(""))) {
                        res += "DATABASE=" + m_sDatabase + ";";
                    }

                    if (!(m_sDbFile == null || m_sDbFile.Equals(""))) {
                        res += "DBQ=" + m_sDbFile + ";";
                    }

                    if (!(m_sExtensions == null || m_sExtensions.Equals(""))) {
                        res += "EXTENSIONS=" + m_sExtensions + ";";
                    }

                    // Per-engine ODBC options are appended last, each ending in a semicolon and a
                    // space.
                    if (m_iType == Database.MicrosoftSQL) {
                        res += "MARS_Connection=yes; ";
                    }

                    if (m_iType == Database.PostgreSQL) {
                        res += "ByteaAsLongVarBinary=1; ";
                    }

                    if (m_iType == Database.OracleXE) {
                        res += "LOB=T; SPPrmsLOB=True; ";
                        res += "NUM=US; ";
                    }

                    if (m_iType == Database.MySQL) {
                        res += "Pooling=False; ";
                    }
                } else if (this.m_iConnector == Connector.ADO) {
                    // ADO MySQL uses port 3306 when the address has no port, and db:3310 gives
                    // server=db; port=3310. A null address throws at Contains and leaves the
                    // result null; Connect checks the MySQL address before this is reached.
                    if (m_iType == Database.MySQL) {
                        string sServer = m_sAddress;
                        int iPort = 3306;

                        if (sServer.Contains(":")) {
                            var aSocket = sServer.Split(':');
                            sServer = aSocket[0];
                            iPort = int.Parse(aSocket[1]);
                        }

                        res = $"server={sServer}; port={iPort}; user id={m_sUsername}; password={m_sPassword}; database={m_sDatabase}; pooling=false";
                    } else if (m_iType == Database.SQLCompactEdition) {
                        if (!(m_sDbFile == null || m_sDbFile.Equals(""))) {
                            res += "Data Source=" + m_sDbFile + ";";
                        }

                        // SQL Server Compact wraps the password in single quotes.
                        if (!(m_sPassword == null || m_sPassword.Equals(""))) {
                            res += "Password='" + m_sPassword + "';";
                        }
                    }

                    // The Firebird string points the client library at fbembed.dll in the
                    // application base directory and passes the fixed ServerType value shown.
                    if (m_iType == Database.FirebirdEmbedded) {
                        res =
                            $"Database={m_sDbFile}; " +
                            $"Client Library={AppDomain.CurrentDomain.BaseDirectory}\\fbembed.dll; " +
                            $"User={m_sUsername}; " +
                            $"Password={m_sPassword}; " +
                            $"ServerType=1;";
                    }
                }
            } catch(Exception ex) {
                string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                        "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
            return res;
        }

        /// <summary>
        /// ODBC is the default for MySQL, Access, PostgreSQL, SQL Server and Oracle XE, and ADO for
        /// SQL Server Compact and Firebird. FileDb and every other type, SQLite3 included, get
        /// Unknown.
        /// </summary>
        private void SetDefaultConnector()
        {
            try {
                switch (m_iType) {
                    case Database.MySQL: {
                            p_iConnector = Connector.ODBC;
                            break;
                        }
                    case Database.MicrosoftAccess: {
                            p_iConnector = Connector.ODBC;
                            break;
                        }
                    case Database.PostgreSQL: {
                            p_iConnector = Connector.ODBC;
                            break;
                        }
                    case Database.MicrosoftSQL: {
                            p_iConnector = Connector.ODBC;
                            break;
                        }
                    case Database.OracleXE: {
                            p_iConnector = Connector.ODBC;
                            break;
                        }
                    case Database.SQLCompactEdition: {
                            p_iConnector = Connector.ADO;
                            break;
                        }
                    case Database.FirebirdEmbedded: {
                            p_iConnector = Connector.ADO;
                            break;
                        }
                    case Database.FileDb: {
                            p_iConnector = Connector.Unknown;
                            break;
                        }
                    default: {
                            p_iConnector = Connector.Unknown;
                            break;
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
        }
    }

    /// <summary>
    /// Finds driver classes in library files by path through CDynamicInvoke and creates instances
    /// of them. Each Type is looked up once and cached in its static field, so changing a library
    /// path afterwards has no effect on a Type already cached.
    /// </summary>
    public class CThirdParities {
        /// <summary>
        /// Default library paths under the application base directory; the CDatabase constructor
        /// overwrites the Firebird and SQL Server Compact paths with the settings' library file for
        /// those types.
        /// </summary>
        public static string m_sMySQLLibraryFile = $"{AppDomain.CurrentDomain.BaseDirectory}/mysql.data.dll";
        public static string m_sFbLibraryFile = $"{AppDomain.CurrentDomain.BaseDirectory}\\FirebirdSql.Data.FirebirdClient.dll";
        public static string m_sSqlCeLibraryFile = $"{AppDomain.CurrentDomain.BaseDirectory}\\System.Data.SqlServerCe.dll";

        public static Type m_pMySQLConnectionType;
        public static Type m_pMySQLCommandType;
        public static Type m_pMySQLParameterType;

        public static Type m_pFbConnectionType;
        public static Type m_pFbCommandType;

        public static Type m_pSqlCeConnectionType;
        public static Type m_pSqlCeCommandType;
        public static Type m_pSqlCeEngineType;
        public static Type m_pSqlCeParameterType;

        public static DbConnection MySQLConnection()
        {
            // The new MySQL connection is created without constructor arguments and is not opened;
            // Connect sets its connection string and opens it.
            DbConnection p = CDynamicInvoke.CreateInstance(MySQLConnectionType(), null) as DbConnection;
            return p;
        }

        public static Type MySQLConnectionType()
        {
            if (m_pMySQLConnectionType == null) {
                m_pMySQLConnectionType = CDynamicInvoke.GetType(m_sMySQLLibraryFile, "MySqlConnection");
            }

            return m_pMySQLConnectionType;
        }

        public static DbCommand MySQLCommand()
        {
            DbCommand p = CDynamicInvoke.CreateInstance(MySQLCommandType(), null) as DbCommand;
            return p;
        }

        public static Type MySQLCommandType()
        {
            if (m_pMySQLCommandType == null) {
                m_pMySQLCommandType = CDynamicInvoke.GetType(m_sMySQLLibraryFile, "MySqlCommand");
            }

            return m_pMySQLCommandType;
        }

        public static object MySQLParameter(string sName, object pValue)
        {
            // The parameter is built through the driver constructor that takes a name and a value,
            // in that order.
            object p = CDynamicInvoke.CreateInstance(MySQLParameterType(), new object[] { sName, pValue });
            return p;
        }

        public static Type MySQLParameterType()
        {
            if (m_pMySQLParameterType == null) {
                m_pMySQLParameterType = CDynamicInvoke.GetType(m_sMySQLLibraryFile, "MySqlParameter");
            }

            return m_pMySQLParameterType;
        }

        public static DbConnection FbConnection()
        {
            DbConnection p = CDynamicInvoke.CreateInstance(FbConnectionType(), null) as DbConnection;
            return p;
        }

        public static Type FbConnectionType()
        {
            if (m_pFbConnectionType == null) {
                m_pFbConnectionType = CDynamicInvoke.GetType(m_sFbLibraryFile, "FbConnection");
            }

            return m_pFbConnectionType;
        }

        public static DbCommand FbCommand()
        {
            DbCommand p = CDynamicInvoke.CreateInstance(FbCommandType(), null) as DbCommand;
            return p;
        }

        public static Type FbCommandType()
        {
            if (m_pFbCommandType == null) {
                m_pFbCommandType = CDynamicInvoke.GetType(m_sFbLibraryFile, "FbCommand");
            }

            return m_pFbCommandType;
        }

        public static DbConnection SqlCeConnection()
        {
            DbConnection p = CDynamicInvoke.CreateInstance(SqlCeConnectionType(), null) as DbConnection;
            return p;
        }

        public static Type SqlCeConnectionType()
        {
            if (m_pSqlCeConnectionType == null) {
                m_pSqlCeConnectionType = CDynamicInvoke.GetType(m_sSqlCeLibraryFile, "SqlCeConnection");
            }

            return m_pSqlCeConnectionType;
        }

        public static DbCommand SqlCeCommand()
        {
            DbCommand p = CDynamicInvoke.CreateInstance(SqlCeCommandType(), null) as DbCommand;
            return p;
        }

        public static Type SqlCeCommandType()
        {
            if (m_pSqlCeCommandType == null) {
                m_pSqlCeCommandType = CDynamicInvoke.GetType(m_sSqlCeLibraryFile, "SqlCeCommand");
            }

            return m_pSqlCeCommandType;
        }

        public static object SqlCeEngine(string sConnectionString)
        {
            // The engine object is bound to a connection string; CreateDatabase invokes its
            // CreateDatabase method by reflection.
            object p = CDynamicInvoke.CreateInstance(SqlCeEngineType(), new object[] { sConnectionString });
            return p;
        }

        public static Type SqlCeEngineType()
        {
            if (m_pSqlCeEngineType == null) {
                m_pSqlCeEngineType = CDynamicInvoke.GetType(m_sSqlCeLibraryFile, "SqlCeEngine");
            }

            return m_pSqlCeEngineType;
        }

        public static object SqlCeParameter(string sName, object pValue)
        {
            object p = CDynamicInvoke.CreateInstance(SqlCeParameterType(), new object[] { sName, pValue });
            return p;
        }

        public static Type SqlCeParameterType()
        {
            if (m_pSqlCeParameterType == null) {
                m_pSqlCeParameterType = CDynamicInvoke.GetType(m_sSqlCeLibraryFile, "SqlCeParameter");
            }

            return m_pSqlCeParameterType;
        }
    }

    /// <summary>
    /// One query record holding the text, error, start and stop values, and the connection and
    /// query numbers, each number stored as a possibly null ValueType. GetQueryLog and
    /// GetQueryIndex copy these six fields one by one, so a new field has to be added to both
    /// copies.
    /// </summary>
    public class TQueryLog {
        public string m_sQuery;
        public string m_sError;
        public ValueType m_pStarted, m_pStopped;
        public ValueType m_iConnectionNumber;
        public ValueType m_iQueryNumber;
    }

    /// <summary>
    /// A Hashtable whose string keys compare case-insensitively with the invariant culture, so
    /// ORDERS and orders are one entry. TableExists fills it once and never refreshes it; Recache
    /// empties it so the next TableExists lists the tables again.
    /// </summary>
    [DefaultMember("Item")]
    public class TTableExistsCache : System.Collections.Hashtable {
        public TTableExistsCache() : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        public void Recache()
        {
            try {
                Clear();
            } catch (Exception ex) {
                string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
        }
    }

    /// <summary>
    /// The same case-insensitive Hashtable, passed to the full GetColumnDefinition; Recache empties
    /// it.
    /// </summary>
    [DefaultMember("Item")]
    public class TGetColumnDefinitionCache : System.Collections.Hashtable {
        public TGetColumnDefinitionCache() : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        public void Recache()
        {
            try {
                Clear();
            } catch (Exception ex) {
                string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
        }
    }

    /// <summary>
    /// Case-insensitive cache for MySQLGetEngine that maps a table name to a Hashtable holding its
    /// Engine value; Recache empties it so the next lookup queries the server again.
    /// </summary>
    [DefaultMember("Item")]
    public class TMySQLGetEngineCache : System.Collections.Hashtable {
        public TMySQLGetEngineCache() : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        public void Recache()
        {
            try {
                Clear();
            } catch (Exception ex) {
                string s = $"{ex.Message}(" + ex.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
        }
    }

    /// <summary>
    /// Result of GetError; no member is 0, so default(Error) matches no named value.
    /// </summary>
    public enum Error {
        Unknown = 1,
        DuplicateIndex = 2
    }

    /// <summary>
    /// Alert level passed to CDbQuery.Query, and Connect uses Never; ExceptDuplicateIndex has no
    /// explicit value and so follows Allways as 2.
    /// </summary>
    public enum Alert {
        Never = 0,
        Allways = 1,
        ExceptDuplicateIndex
    }

    /// <summary>
    /// MyISAM is 0, so default(MySQLEngine) is MyISAM, not Unknown.
    /// </summary>
    public enum MySQLEngine {
        InnoDB = 1,
        MyISAM = 0,
        Unknown = -1
    }

    /// <summary>
    /// No member is 0, so an uninitialized Connector matches none; both DatabaseInfo constructors
    /// set Unknown explicitly.
    /// </summary>
    public enum Connector {
        ODBC = 1,
        ADO = 2,
        Unknown = -1
    }

    /// <summary>
    /// PostgreSQL is 0 and therefore the default value; FileDb (20) and Unknown (-1) lie outside
    /// the 0 to 9 range used by the other engines.
    /// </summary>
    public enum Database {
        PostgreSQL = 0,
        MicrosoftAccess = 1,
        MySQL = 2,
        MicrosoftSQL = 4,
        SQLCompactEdition = 6,
        FirebirdEmbedded = 7,
        SQLite3 = 8,
        OracleXE = 9,
        FileDb = 20,
        Unknown = -1
    }
}
