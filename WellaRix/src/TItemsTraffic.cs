/*
 * Stores a tree of elements keyed by any object, each element holding a hashtable of values and
 * optionally a nested TItemsTraffic level.
 */
using System;
using System.Collections;
using System.Collections.Generic;

class TItemsTrafficElement { public Hashtable m_pValues; public TItemsTraffic m_pChildNode; }
class TItemsTraffic
{
	public enum PrintType { Printer = 2, ExportCSV = 3, ExportTXT = 4, DataGrid = 1 }

	public readonly Dictionary<object, TItemsTrafficElement> m_pElements = new Dictionary<object, TItemsTrafficElement>();
	public Object m_pNullElement;
	public String[] m_aColumns;
	public Int32 m_iColumn;

	public TItemsTraffic(string[] aColumns, int iColumn)
	{
		m_aColumns = aColumns;
		m_iColumn = iColumn;
		// A fresh object compares equal only to itself under default equality.
		m_pNullElement = new Object();
	}
}
