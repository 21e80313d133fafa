/*
 * Runs one SQL statement at a time on a CDatabase connection through a provider-specific
 * DbCommand, then lets the caller step through the result rows. The constructor picks the command
 * class from the connector and database type. Query numbers each call with a static counter,
 * registers it in CDatabase's running-query index, and executes it. It retries on lost connections
 * and on some provider errors, and records the outcome in the query log. For statements starting
 * with SELECT, SHOW or CHECK, Query keeps the reader open and maps column names to indexes for
 * GotResult, Fetch, Value, Values and IsNull until Close. Failures return false or null and store
 * a message rather than throwing.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.CSharp;
using System;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Data.Common;

/// <summary>
/// Starts a transaction on the database's underlying connection when constructed; passing it to
/// Query attaches it to that query's command.
/// </summary>
internal class CDbTransaction
{
	public CDbTransaction(CDatabase pDatabase)
	{
		m_pDbTransaction = pDatabase.m_pDatabase.BeginTransaction();
	}

	public DbTransaction m_pDbTransaction;
}

internal partial class CDbQuery
{
	/// <summary>
	/// Builds the command object for the given database; if this fails, m_pCommand stays null and
	/// the error is stored on both this query and the database.
	/// </summary>
	public CDbQuery(CDatabase pDatabase)
	{
		try
		{
			m_pDatabase = pDatabase;

			// The counter mutex is static and shared by all instances; the counter is reset to
			// zero only when the mutex is first created.
			if(m_pQueryCounterMutex == null)
			{
				m_pQueryCounterMutex = new System.Threading.Mutex();
				m_iQueryCounter = 0;
			}

            try
            {
                // A connector or database type not matched below leaves m_pCommand null without
                // recording an error.
                if (pDatabase.m_iConnector == CDatabase.Connector.ODBC)
                {
                    m_pCommand = new System.Data.Odbc.OdbcCommand();

                    if (pDatabase.m_iType == CDatabase.Database.OracleXE)
                    {
                        // Only Oracle XE over ODBC and MySQL over ADO get a 240-second timeout;
                        // other combinations keep the provider default.
                        m_pCommand.CommandTimeout = 240;
                    }
                }
                else if (pDatabase.m_iConnector == CDatabase.Connector.ADO)
                {
                    if (pDatabase.m_iType == CDatabase.Database.MySQL)
                    {
                        m_pCommand = CDatabase.CThirdParities.MySQLCommand();
                        m_pCommand.CommandTimeout = 240;
                    }
                    else if (pDatabase.m_iType == CDatabase.Database.SQLCompactEdition)
                    {
                        m_pCommand = CDatabase.CThirdParities.SqlCeCommand();
                    }
                    else if (pDatabase.m_iType == CDatabase.Database.FirebirdEmbedded)
                    {
                        m_pCommand = CDatabase.CThirdParities.FbCommand();
                    }
                }
            }
            catch(Exception e)
            {
                m_pCommand = null;
                m_pException = e;
                string sError =  "Error creating database object. [" + e.Message + "]";
                m_sErrorMessage = sError;
                pDatabase.m_sLastError = sError;
            }
		}
		catch(Exception e)
		{
			// Reports an unexpected error through every CDebug channel: debug output, written log,
			// mail and an on-screen error.
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);

			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

    /// <summary>
    /// Executes sQuery and returns true on success. After a row-returning statement the reader
    /// stays open for Fetch; otherwise it is closed before returning. On failure the message goes
    /// to m_sErrorMessage and m_pDatabase.m_sLastError, and iAlert decides whether a full report is
    /// sent.
    /// </summary>
    public bool Query(string sQuery, CDatabase.Alert iAlert, CDbTransaction pDbTransaction)
    {
        object pQueryLogIndex = null;

        try
        {
            m_pStarted = DateTime.Now;

            // Each call takes the next number under the mutex, so the first query after the
            // counter is created gets 0, the next gets 1, and so on.
            m_pQueryCounterMutex.WaitOne();
            m_iQueryNumber = m_iQueryCounter;
            m_iQueryCounter++;
            m_pQueryCounterMutex.ReleaseMutex();

            CDatabase.TQueryLog pQueryLog = new CDatabase.TQueryLog();
            pQueryLog.m_pStarted = m_pStarted;
            pQueryLog.m_sQuery = sQuery;
            pQueryLog.m_iQueryNumber = m_iQueryNumber;

            // The entry added to the running-query index is removed before every return below, so
            // the index lists only queries still executing.
            pQueryLogIndex = CDatabase.AddQueryIndex(pQueryLog);

            // An unusable connection fails the query before execution; the log entry carries the
            // database's last error instead of a SQL error.
            if (!m_pDatabase.VerifyConnection())
            {
                m_pStopped = DateTime.Now;

                pQueryLog.m_iConnectionNumber = m_pDatabase.m_iConnectionNumber;
                pQueryLog.m_sError = m_pDatabase.m_sLastError;
                pQueryLog.m_pStopped = m_pStopped;

                CDatabase.AppendQueryLog(pQueryLog);

                if (pQueryLogIndex != null)
                {
                    CDatabase.RemoveQueryIndex((uint)pQueryLogIndex);
                }
                return false;
            }

            pQueryLog.m_iConnectionNumber = m_pDatabase.m_iConnectionNumber;

            {
                // iTrial counts attempts. Each error branch below either continues for another
                // attempt or falls through to the common failure handling after the branches.
                for (int iTrial = 0; ; iTrial++)
                {
                    try
                    {
                        // The connection is set again on every attempt because the MySQL branch
                        // can replace m_pDatabase with a new connection before retrying.
                        m_pCommand.Connection = m_pDatabase.m_pDatabase;

                        // With a null transaction the command's Transaction property is left as it
                        // is.
                        if(pDbTransaction != null)
                        {
                            m_pCommand.Transaction = pDbTransaction.m_pDbTransaction;
                        }

                        m_sLastQuery = sQuery;
                        m_pCommand.CommandText = sQuery;
                        m_pDataReader = m_pCommand.ExecuteReader();

                        m_pStopped = DateTime.Now;

                        break;
                    }
                    catch (Exception e)
                    {
                        m_pStopped = DateTime.Now;

                        // A dropped connection that can be re-established is retried up to five
                        // times. The delays are iTrial * 500 ms, that is 0, 500, 1000, 1500 and
                        // 2000 ms. On the sixth failure the code falls through to the checks
                        // below.
                        if (!m_pDatabase.IsConnected())
                        {
                            if (!m_pDatabase.VerifyConnection())
                            {
                                pQueryLog.m_sError = m_pDatabase.m_sLastError;
                                pQueryLog.m_pStopped = m_pStopped;

                                CDatabase.AppendQueryLog(pQueryLog);

                                if (pQueryLogIndex != null)
                                {
                                    CDatabase.RemoveQueryIndex((uint)pQueryLogIndex);
                                }

                                return false;
                            }

                            Close();

                            if(iTrial < 5)
                            {
                                System.Threading.Thread.Sleep(iTrial * 500);
                                continue;
                            }
                        }

                        // A SQL Server deadlock is recognised only by the message prefix and text.
                        // Attempts 0 to 9 retry with a linear back-off totalling 22500 ms; at
                        // attempt 10 it logs and gives up.
                        if (m_pDatabase.m_iType == CDatabase.Database.MicrosoftSQL && e.Message.StartsWith("ERROR [40001]") && e.Message.Contains("Rerun the transaction."))
                        {
                            if (iTrial < 10)
                            {
                                CDebug.Write("Got deadlock error [40001] when executing query. Retrying in " + iTrial * 500 + "ms." + "\r\n" + sQuery);
                                System.Threading.Thread.Sleep(iTrial * 500);
                                continue;
                            }
                            else
                            {
                                CDebug.Write("Got deadlock error [40001] when executing query. Stop retrying." + "\r\n" + sQuery);
                            }
                        }
                        else if(m_pDatabase.m_iType == CDatabase.Database.MySQL && m_pDatabase.m_iConnector == CDatabase.Connector.ADO && e.Message.StartsWith("There is already an open DataReader associated with this Connection"))
                        {
                            string sDebug = "CDatabase::Query: Got MySql error [There is already an open DataReader associated with this Connection]. Creating new local connection, which may never release and cause memory leak !" + "\r\n" + "LAST QUERY: " + m_pDatabase.m_sLastQuery + "\r\n" + "CURRENT QUERY: " + sQuery + "\r\n" + "STACK TRACE: " + System.Environment.StackTrace;

                            CDebug.Debug(sDebug);
                            CDebug.Write(sDebug);
                            CDebug.SendMail("Debug report", sDebug);
                            m_pDatabase = new CDatabase(m_pDatabase.m_pDatabaseInfo);

                            if(m_pDatabase.Connect())
                            {
                                continue;
                            }
                        }
                        else if (m_pDatabase.m_iType == CDatabase.Database.OracleXE && e.Message.StartsWith("ERROR [HY000]") && e.Message.Contains("maximum open cursors exceeded"))
                        {
                            // Garbage collection is forced on every attempt in this branch,
                            // including the last, before the same 10-attempt schedule as the
                            // deadlock case.
                            System.GC.Collect();

                            if (iTrial < 10)
                            {
                                CDebug.Write("Got maximum open cursors error [HY000] when executing query. Retrying in " + iTrial * 500 + "ms." + "\r\n" + sQuery);
                                System.Threading.Thread.Sleep(iTrial * 500);
                                continue;
                            }
                            else
                            {
                                CDebug.Write("Got maximum open cursors error [HY000] when executing query. Stop retrying." + "\r\n" + sQuery);
                            }
                        }

                        // The message is a translated text looked up by key with a fallback,
                        // followed by the exception text in brackets.
                        string sError = CTranslator.Translate("AODatabase" + "_" + "4D09EB39","Napaka pri izvajanju SQL ukaza.") + " [" + e.Message + "]";

                        pQueryLog.m_sError = sError;
                        pQueryLog.m_pStopped = m_pStopped;

                        CDatabase.AppendQueryLog(pQueryLog);

                        if (pQueryLogIndex != null)
                        {
                            CDatabase.RemoveQueryIndex((uint)pQueryLogIndex);
                        }

                        // Alerting needs all bits of Allways in iAlert. A duplicate-index error is
                        // not reported when ExceptDuplicateIndex is also set.
                        if ((iAlert & CDatabase.Alert.Allways) == CDatabase.Alert.Allways)
                        {
                            CDatabase.Error iErr = CDatabase.GetError(m_pDatabase, e);

                            if (!(iErr == CDatabase.Error.DuplicateIndex && (iAlert & CDatabase.Alert.ExceptDuplicateIndex) == CDatabase.Alert.ExceptDuplicateIndex))
                            {
                                StringBuilder pMessage = new StringBuilder();
                                pMessage.Append("CDatabase:\tError executing SQL query." + "\r\n" + "\r\n" + "QUERY: " + m_pCommand.CommandText + "\r\n" + "\r\n" + "EXECUTION TIME: " + (DateTime.Now - m_pStarted).TotalMilliseconds + "ms" + "\r\n" + "\r\n" + "CONNECTION NUMBER: " + m_pDatabase.m_iConnectionNumber + "\r\n" + "\r\n" + "QUERY NUMBER: " + m_iQueryNumber + "\r\n" + "\r\n" + "EXCEPTION MESSAGE: " + e.Message + "\r\n" + "\r\n" + "STACK TRACE: " + System.Environment.StackTrace + "\r\n" + "\r\n" + "PREVIOUS QUERY: " + m_pDatabase.m_sLastQuery + "\r\n" + "\r\n" + "PREVIOUS LAST ERROR: " + m_pDatabase.m_sLastError + "\r\n" + "\r\n" + "QUERY LOG: " + "\r\n" + CDatabase.QueryLog() + "\r\n" + "\r\n" + "RUNNING QUERY INDEX: " + "\r\n" + CDatabase.QueryIndex() + "\r\n" + "\r\n");

                                string sDebug = pMessage.ToString();

                                CDebug.Debug(sDebug);
                                CDebug.Write(sDebug);
                                CDebug.SendMail("Debug report", sDebug);
                                CDebug.Show(sDebug, CDebug.Error);
                            }
                        }

                        // The database's last query is updated only after the report, so its
                        // PREVIOUS QUERY field shows the statement before this one.
                        m_pDatabase.m_sLastQuery = sQuery;
                        m_pException = e;
                        m_sErrorMessage = sError;
                        m_pDatabase.m_sLastError = sError;

                        return false;
                    }
                }
            }

            // The duration runs from the first attempt to success, so it includes retries and
            // their sleeps. A negative m_iSlowLog disables the slow log; with 0, any query taking
            // more than 0 ms is logged.
            if (CDatabase.m_bDebug || CDatabase.m_iSlowLog >= 0)
            {
                int iMillisecondDuration = (int)(m_pStopped - m_pStarted).TotalMilliseconds;

                if (CDatabase.m_bDebug)
                {
                    string sDebug = "CDatabase: Query [" + iMillisecondDuration + " ms] ";

                    // Debug output keeps at most the first 8192 characters of the query.
                    if (sQuery.Length > 8192)
                        sDebug += sQuery.Substring(0, 8192);
                    else
                        sDebug += sQuery;

                    CDebug.Debug(sDebug);
                }

                if(CDatabase.m_iSlowLog >= 0 && iMillisecondDuration > CDatabase.m_iSlowLog)
                {
                    StringBuilder pMessage = new StringBuilder();
                    pMessage.Append("CDatabase: Slow query [" + iMillisecondDuration + " ms]" + "\r\n" + "\r\n" + "QUERY: " + m_pCommand.CommandText + "\r\n" + "\r\n" + "EXECUTION TIME: " + iMillisecondDuration + "ms" + "\r\n" + "\r\n" + "CONNECTION NUMBER: " + m_pDatabase.m_iConnectionNumber + "\r\n" + "\r\n" + "QUERY NUMBER: " + m_iQueryNumber + "\r\n" + "\r\n" + "STACK TRACE: " + System.Environment.StackTrace + "\r\n" + "\r\n" + "PREVIOUS QUERY: " + m_pDatabase.m_sLastQuery + "\r\n" + "\r\n" + "PREVIOUS LAST ERROR: " + m_pDatabase.m_sLastError + "\r\n" + "\r\n" + "QUERY LOG: " + "\r\n" + CDatabase.QueryLog() + "\r\n" + "\r\n" + "RUNNING QUERY INDEX: " + "\r\n" + CDatabase.QueryIndex() + "\r\n" + "\r\n");

                    string sDebug = pMessage.ToString();

                    CDebug.Write(sDebug);
                }
            }

            try
            {
                // The test is case-insensitive but literal: " SELECT" with a leading space, or a
                // statement starting with WITH, has its reader closed and yields no rows to Fetch.
                if (sQuery.StartsWith("SELECT ", StringComparison.CurrentCultureIgnoreCase) || sQuery.StartsWith("SHOW ", StringComparison.CurrentCultureIgnoreCase) || sQuery.StartsWith("CHECK ", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The schema table has one row per result column, and the first field of each
                    // row is taken as the column name. A duplicated name maps to its last index in
                    // the hashtable, while the array keeps every position.
                    m_pDataTable = m_pDataReader.GetSchemaTable();

                    if (m_pDataTable != null)
                    {
                        m_pColumnIndexes = new System.Collections.Hashtable(StringComparer.InvariantCultureIgnoreCase);
                        m_aColumnIndexes = new string[m_pDataTable.Rows.Count];

                        for (int iColumn = 0; iColumn < m_pDataTable.Rows.Count; iColumn++)
                        {
                            string sColumn = m_pDataTable.Rows[iColumn][0] as string;

                            m_pColumnIndexes[sColumn] = iColumn;
                            m_aColumnIndexes[iColumn] = sColumn;
                        }
                    }
                }
                else
                {
                    Close();
                }
            }
            catch (Exception mySQLError)
            {
                m_pStopped = DateTime.Now;

                string sError = CTranslator.Translate("AODatabase" + "_" + "4D09EB39","Napaka pri izvajanju SQL ukaza.") + " [" + mySQLError.Message + "]";

                pQueryLog.m_sError = sError;
                pQueryLog.m_pStopped = m_pStopped;

                CDatabase.AppendQueryLog(pQueryLog);

                if (pQueryLogIndex != null)
                {
                    CDatabase.RemoveQueryIndex((uint)pQueryLogIndex);
                }

                if ((iAlert & CDatabase.Alert.Allways) == CDatabase.Alert.Allways)
                {
                    StringBuilder pMessage = new StringBuilder();
                    pMessage.Append("CDatabase: Error executing SQL query." + "\r\n" + "\r\n" + "QUERY: " + m_pCommand.CommandText + "\r\n" + "\r\n" + "EXECUTION TIME: " + (DateTime.Now - m_pStarted).TotalMilliseconds + "ms" + "\r\n" + "\r\n" + "CONNECTION NUMBER: " + m_pDatabase.m_iConnectionNumber + "\r\n" + "\r\n" + "QUERY NUMBER: " + m_iQueryNumber + "\r\n" + "\r\n" + "EXCEPTION MESSAGE: " + mySQLError.Message + "\r\n" + "\r\n" + "STACK TRACE: " + System.Environment.StackTrace + "\r\n" + "\r\n" + "PREVIOUS QUERY: " + m_pDatabase.m_sLastQuery + "\r\n" + "\r\n" + "PREVIOUS LAST ERROR: " + m_pDatabase.m_sLastError + "\r\n" + "\r\n" + "QUERY LOG: " + "\r\n" + CDatabase.QueryLog() + "\r\n" + "\r\n" + "RUNNING QUERY INDEX: " + "\r\n" + CDatabase.QueryIndex() + "\r\n" + "\r\n");

                    string sDebug = pMessage.ToString();

                    CDebug.Debug(sDebug);
                    CDebug.Write(sDebug);
                    CDebug.SendMail("Debug report", sDebug);
                    CDebug.Show(sDebug, CDebug.Error);
                }

                m_pDatabase.m_sLastQuery = sQuery;
                m_pException = mySQLError;
                m_sErrorMessage = sError;
                m_pDatabase.m_sLastError = sError;
                return false;
            }

            // Success path: record the statement as the database's last query, close the log entry
            // and leave the running index.
            m_pDatabase.m_sLastQuery = sQuery;
            pQueryLog.m_pStopped = DateTime.Now;

            CDatabase.AppendQueryLog(pQueryLog);

            if (pQueryLogIndex != null)
            {
                CDatabase.RemoveQueryIndex((uint)pQueryLogIndex);
            }

            return true;
        }
        catch (Exception e)
        {
            string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);

            if (pQueryLogIndex != null)
            {
                CDatabase.RemoveQueryIndex((uint)pQueryLogIndex);
            }

            return false;
        }
    }

    /// <summary>
    /// Runs the query without a transaction.
    /// </summary>
    public bool Query(string sQuery, CDatabase.Alert iAlert)
    {
        return Query(sQuery, iAlert, null);
    }

    /// <summary>
    /// Runs the query with full alerting and no transaction.
    /// </summary>
    public bool Query(string sQuery)
    {
        return Query(sQuery, CDatabase.Alert.Allways, null);
    }

	/// <summary>
	/// True only while a reader is open and has rows. After Close, or after a statement whose
	/// reader Query closed, it returns false.
	/// </summary>
	public bool GotResult()
	{
		try
		{
			bool bResult = false;

			if(m_pDataReader == null || m_pDataReader.IsClosed)
				return false;
			else
				bResult = m_pDataReader.HasRows;

			return bResult;
		}
		catch(Exception e)
		{
	        string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}

		return false;
	}

	/// <summary>
	/// Advances to the next row and returns false at the end of the rows or on a read error, which
	/// is stored in m_sErrorMessage. Only successful reads are timed: in debug mode reads over 1000
	/// ms are logged, and the slow-log threshold applies separately.
	/// </summary>
	public bool Fetch()
	{
		try
		{
            System.Diagnostics.Stopwatch fetchStopwatch = new System.Diagnostics.Stopwatch();

            if (CDatabase.m_bDebug || CDatabase.m_iSlowLog >= 0)
            {
                fetchStopwatch.Start();
            }

            try
            {
                if (m_pDataReader.Read())
                {
                    if (CDatabase.m_bDebug || CDatabase.m_iSlowLog >= 0)
                    {
                        fetchStopwatch.Stop();
                        int iMillisecondDuration = (int)fetchStopwatch.ElapsedMilliseconds;
                        if(CDatabase.m_bDebug && iMillisecondDuration > 1000 || CDatabase.m_iSlowLog >= 0 && iMillisecondDuration > CDatabase.m_iSlowLog)
                        {
                            string sDebug = "CDatabase: SLOW Fetch CALL [" + iMillisecondDuration + " ms] " + m_pCommand.CommandText;
                            CDebug.Debug(sDebug);
                            CDebug.Write(sDebug + "\r\n" + "STACK TRACE: " + System.Environment.StackTrace);
                        }
                    }

				    return true;
                }
			}
			catch(Exception e)
			{
				m_pException = e;

				string sError =  "Error fetching data from database. [" + e.Message + "]";

				m_sErrorMessage = sError;
				m_pDatabase.m_sLastError = sError;
				return false;
			}
		}
		catch(Exception e)
		{
	        string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}

		return false;
	}

	/// <summary>
	/// Closes the current reader if there is one; a close error goes only to debug output. The
	/// schema table and column maps are kept. Query also calls this before retrying and after
	/// statements that return no rows.
	/// </summary>
	public void Close()
	{
		try
		{
			if(m_pDataReader != null)
			{
			    try
				{
                    m_pDataReader.Close();
				}
				catch(Exception e)
				{
                    CDebug.Debug("CDbQuery::Close: " + e.Message + " " + e.StackTrace);
				}
			}
		}
		catch(Exception e)
		{
	        string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Returns the number of columns from the last schema Query built, -1 if none was built, and 0
	/// only when an exception is caught. Query does not reset m_pDataTable for statements that
	/// return no rows.
	/// </summary>
	public int NumColumns()
	{
		try
		{
			if(m_pDataTable == null)
				return -1;
			else
				return m_pDataTable.Rows.Count;
		}
		catch(Exception e)
		{
	        string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
			
		return 0;
	}

    /// <summary>
    /// Returns the named column of the current row converted to pType by CDatabase.ConvertType. It
    /// returns null for a negative index from GetColumnIndex, for a database null, or on an
    /// exception.
    /// </summary>
    public object Value(string sColumn, Type pType)
	{
		try
		{
			int iColumnIndex = GetColumnIndex(sColumn);

			if(iColumnIndex >= 0)
			{
				Type pDataType = m_pDataReader.GetFieldType(iColumnIndex);

				if(IsNull(iColumnIndex))
					return null;
				else
				{
					return CDatabase.ConvertType(m_pDatabase, pType, m_pDataReader.GetValue(iColumnIndex));
				}
			}
		}
		catch(Exception e)
		{
	        string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}

		return null;
	}

    /// <summary>
    /// Copies the current row into an array sized by the column-name array from the last schema. It
    /// returns null if that array could not be allocated, for example when no schema was built.
    /// </summary>
    public Object[] Values()
	{
		Object[] aValues = null;

		try
		{
            aValues = new Object[m_aColumnIndexes.Length];

            System.Diagnostics.Stopwatch fetchStopwatch = new System.Diagnostics.Stopwatch();

            if (CDatabase.m_bDebug || CDatabase.m_iSlowLog >= 0)
            {
                fetchStopwatch.Start();
            }

		    m_pDataReader.GetValues(aValues);

            if (CDatabase.m_bDebug || CDatabase.m_iSlowLog >= 0)
            {
                fetchStopwatch.Stop();
                int iMillisecondDuration = (int)fetchStopwatch.ElapsedMilliseconds;
                if(CDatabase.m_bDebug && iMillisecondDuration > 1000 || CDatabase.m_iSlowLog >= 0 && iMillisecondDuration > CDatabase.m_iSlowLog)
                {
                    string sDebug = "CDatabase: SLOW Values CALL [" + iMillisecondDuration + " ms] " + m_pCommand.CommandText;
                    CDebug.Debug(sDebug);
                    CDebug.Write(sDebug + "\r\n" + "STACK TRACE: " + System.Environment.StackTrace);
                }
            }
		}
		catch(Exception e)
		{
	        string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}

		return aValues;
	}

	/// <summary>
	/// A negative index counts as null, so a column index below zero reads as null. An exception is
	/// reported and gives false.
	/// </summary>
	public bool IsNull(int iColumnIndex)
	{
		try
		{
			if(iColumnIndex < 0)
				return true;

			if(m_pDataReader.IsDBNull(iColumnIndex))
				return true;
		}
		catch(Exception e)
		{
	        string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
			
		return false;
	}

	/// <summary>
	/// Looks up the column index by name and applies the index overload.
	/// </summary>
	public bool IsNull(string sColumn)
	{
		int iColumnIndex = GetColumnIndex(sColumn);

		return IsNull(iColumnIndex);
	}

    /// <summary>
    /// Null when the constructor could not create a command for the configured database.
    /// </summary>
    public System.Data.Common.DbCommand m_pCommand;
    /// <summary>
    /// Open from a successful row-returning Query until Close.
    /// </summary>
    public System.Data.Common.DbDataReader m_pDataReader;
	public DataTable m_pDataTable;
	/// <summary>
	/// Column name to index, compared case-insensitively with the invariant culture.
	/// </summary>
	public System.Collections.Hashtable m_pColumnIndexes;
	/// <summary>
	/// Index to column name, in result order.
	/// </summary>
	public string[] m_aColumnIndexes;
	/// <summary>
	/// Hold the last failure; no shown code clears them on success.
	/// </summary>
	public Exception m_pException;
	public string m_sErrorMessage;
	public uint m_iQueryNumber;
	public DateTime m_pStarted;
	public DateTime m_pStopped;
    /// <summary>
    /// Set before every execution attempt, including retries.
    /// </summary>
    public string m_sLastQuery;

	/// <summary>
	/// Static, so numbering is shared by all instances and guarded by the mutex below.
	/// </summary>
	private static uint m_iQueryCounter;
	private static System.Threading.Mutex m_pQueryCounterMutex;

	/// <summary>
	/// Query can replace this with a new connection in its MySQL retry branch.
	/// </summary>
	public CDatabase m_pDatabase;
}
