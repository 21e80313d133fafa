using System;
using System.Data.Common;

/// <summary>
/// Column lookup and query parameters of CDbQuery.
/// </summary>
internal partial class CDbQuery
{
	/// <summary>
	/// Position of sColumn in the current result (names compared without regard to case), or -1
	/// when there is no result or no such column.
	/// </summary>
	public int GetColumnIndex(string sColumn)
	{
		try
		{
			if (m_pColumnIndexes == null || sColumn == null)
				return -1;

			object pIndex = m_pColumnIndexes[sColumn];

			if (pIndex == null)
				return -1;

			return (int)pIndex;
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}

		return -1;
	}

	/// <summary>
	/// Binds a value to the next parameter of the query run next. ODBC parameters are positional
	/// ("?" in the SQL, bound in the order added); the ADO providers bind by sName ("@name"). The
	/// parameters stay on the command until ClearParameters.
	/// </summary>
	public void AddParameter(string sName, object pValue)
	{
		try
		{
			if (m_pCommand == null)
				return;

			object pParameterValue = pValue == null ? (object)DBNull.Value : pValue;

			if (m_pDatabase.m_iConnector == CDatabase.Connector.ODBC)
			{
				System.Data.Odbc.OdbcParameter pParameter = new System.Data.Odbc.OdbcParameter(sName, pParameterValue);

				// Strings are bound as wide text, so non-ASCII characters reach the server unchanged.
				if (pValue is string)
				{
					pParameter.OdbcType = System.Data.Odbc.OdbcType.NVarChar;
					pParameter.Size = Math.Max(1, (pValue as string).Length);
				}

				m_pCommand.Parameters.Add(pParameter);
			}
			else if (m_pDatabase.m_iType == CDatabase.Database.MySQL)
			{
				m_pCommand.Parameters.Add(CDatabase.CThirdParities.MySQLParameter(sName, pParameterValue));
			}
			else if (m_pDatabase.m_iType == CDatabase.Database.SQLCompactEdition)
			{
				m_pCommand.Parameters.Add(CDatabase.CThirdParities.SqlCeParameter(sName, pParameterValue));
			}
			else
			{
				DbParameter pParameter = m_pCommand.CreateParameter();
				pParameter.ParameterName = sName;
				pParameter.Value = pParameterValue;
				m_pCommand.Parameters.Add(pParameter);
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void ClearParameters()
	{
		try
		{
			if (m_pCommand != null)
				m_pCommand.Parameters.Clear();
		}
		catch (Exception e)
		{
			CDebug.Debug("CDbQuery::ClearParameters: " + e.Message);
		}
	}
}
