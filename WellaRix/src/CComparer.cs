/*
 * Orders objects by an ordered list of columns, each with flags for descending order and where
 * nulls go; a tie in one column falls through to the next. The base GetValue compares the objects
 * themselves. CHashtableComparer reads a hashtable entry named by the column, and CXmlComparer
 * reads an attribute converted by CXml.XmlToObj. The two-argument Compare is the IComparer entry
 * point, and CXmlComparer.Sort reorders sibling XML nodes in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Xml;

internal partial class CComparer : IComparer
{
	/// <summary>
	/// Bit flags that are combined with |; Default (0) means ascending with nulls first.
	/// </summary>
	public static int Default = 0;
	public static int Descending = 1;
	public static int NullsAtEnd = 2;
	
	public readonly List<Column> m_aColumns = new List<Column>();

	public class Column
	{
		public string m_sColumn;
		public int m_iFlags;
		public Type m_pType;
	
		public Column(
			string sColumn,
			int iFlags,
			Type pType
			)
		{
			m_sColumn = sColumn;
			m_iFlags = iFlags;
			m_pType = pType;
		}
	
		public Column(
			string sColumn,
			int iFlags
			)
		{
			m_sColumn = sColumn;
			m_iFlags = iFlags;
		}
	}

	public virtual int Compare(
		object pFirstObject,
		object pSecondObject,
		int iColumn
		)
	{
		// An index past the last column counts as equal; this also ends the recursion over
		// columns.
		if (m_aColumns.Count - 1 < iColumn)
		{
			return 0;
		}
		
		Column pColumn = (Column)m_aColumns[iColumn];

		if
		(
			pFirstObject == null &&
			pSecondObject == null
		)
		{
			return 0;
		}
		else if
		(
			pFirstObject == null
		)
		{
			// Null-object rule by flags: none gives -1, NullsAtEnd gives 1, Descending gives 1,
			// and Descending|NullsAtEnd gives -1, so in that last case nulls sort first.
			if ((pColumn.m_iFlags & Descending) == Descending)
			{
				if ((pColumn.m_iFlags & NullsAtEnd) == NullsAtEnd)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}
				
			if ((pColumn.m_iFlags & NullsAtEnd) == NullsAtEnd)
			{
				return 1;
			}

			return -1;
		}
		else if
		(
			pSecondObject == null
		)
		{
			if ((pColumn.m_iFlags & Descending) == Descending)
			{
				if ((pColumn.m_iFlags & NullsAtEnd) == NullsAtEnd)
				{
					return 1;
				}
				else
				{
					return -1;
				}
			}
				
			if ((pColumn.m_iFlags & NullsAtEnd) == NullsAtEnd)
			{
				return -1;
			}

			return 1;
		}
	
		object pFirstValue;
		object pSecondValue;

		pFirstValue = GetValue(pFirstObject, pColumn);
		pSecondValue = GetValue(pSecondObject, pColumn);
		
		if
		(
			pFirstValue == null &&
			pSecondValue == null
		)
		{
			// When both values are null, the tie passes to the next column; past the last column
			// the index check returns 0.
			return Compare(pFirstObject, pSecondObject, iColumn + 1);
		}
		else if
		(
			pFirstValue == null
		)
		{
			if ((pColumn.m_iFlags & Descending) == Descending)
			{
				if ((pColumn.m_iFlags & NullsAtEnd) == NullsAtEnd)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}
				
			if ((pColumn.m_iFlags & NullsAtEnd) == NullsAtEnd)
			{
				return 1;
			}

			return -1;
		}
		else if
		(
			pSecondValue == null
		)
		{
			if ((pColumn.m_iFlags & Descending) == Descending)
			{
				if ((pColumn.m_iFlags & NullsAtEnd) == NullsAtEnd)
				{
					return 1;
				}
				else
				{
					return -1;
				}
			}
				
			if ((pColumn.m_iFlags & NullsAtEnd) == NullsAtEnd)
			{
				return -1;
			}

			return 1;
		}
		else
		{
			int iResult = CompareValue(pFirstValue, pSecondValue, pColumn);
	
			if (iResult == 0)
			{
				if (iColumn == m_aColumns.Count - 1)
				{
					return 0;
				}
	
				return Compare(pFirstObject, pSecondObject, iColumn + 1);
			}
	
			return iResult;
		}
	}

	public virtual int Compare(
		object pFirstObject,
		object pSecondObject
		)
	{
		// This entry point places null objects, and objects equal to the string "NULL", before all
		// others whatever the column flags say; only then is the per-column comparison used.
		if
		(
			pFirstObject == null &&
			pSecondObject == null
		)
		{
			return 0;
		}
		else if
		(
			pFirstObject == null
		)
		{
			return -1;
		}
		else if
		(
			pSecondObject == null
		)
		{
			return 1;
		}
		else if
		(
			pFirstObject.Equals("NULL") &&
			pSecondObject.Equals("NULL")
		)
		{
			return 0;
		}
		else if
		(
			pFirstObject.Equals("NULL")
		)
		{
			return -1;
		}
		else if
		(
			pSecondObject.Equals("NULL")
		)
		{
			return 1;
		}

		return Compare(pFirstObject, pSecondObject, 0);
	}

	public virtual object GetValue(
		object pObject,
		Column pColumn
		)
	{
		object pValue;

		pValue = pObject;
		
		return pValue;
	}

	/// <summary>
	/// Compares two values that are both not null. Strings are compared in the current culture, so
	/// that Slovenian letters (č, š, ž) sort in their place; other values of the same type by their
	/// own ordering; values of different types by their text. Descending reverses the result.
	/// </summary>
	public virtual int CompareValue(
		object pFirstValue,
		object pSecondValue,
		Column pColumn
		)
	{
		int iResult;

		if
		(
			pFirstValue is string &&
			pSecondValue is string
		)
		{
			iResult = String.Compare(pFirstValue as string, pSecondValue as string, StringComparison.CurrentCulture);
		}
		else if
		(
			pFirstValue.GetType() == pSecondValue.GetType() &&
			pFirstValue is IComparable
		)
		{
			// Values of the same type use their own CompareTo; mixed types such as int 5 and
			// double 5.0 fall to text comparison, "5" against "5".
			iResult = (pFirstValue as IComparable).CompareTo(pSecondValue);
		}
		else
		{
			iResult = String.Compare(pFirstValue.ToString(), pSecondValue.ToString(), StringComparison.CurrentCulture);
		}

		if ((pColumn.m_iFlags & Descending) == Descending)
		{
			// Negating the result reverses the order; for example a result of 1 becomes -1.
			iResult = -iResult;
		}

		return iResult;
	}
}

internal class CHashtableComparer : CComparer
{
	public override object GetValue(
		object pObject,
		Column pColumn
		)
	{
		object pValue;

		// A key that is absent from the Hashtable gives null, which then follows the null rules.
		pValue = (pObject as Hashtable)[pColumn.m_sColumn];
		
		return pValue;
	}
}

internal class CXmlComparer : CComparer
{
	/// <summary>
	/// The nodes are copied into a list first, because removing them from the parent changes a live
	/// XmlNodeList. The parent is taken from the first node, so all nodes are treated as its
	/// children. They are re-appended after any other children, and ArrayList.Sort does not keep
	/// the order of equal nodes.
	/// </summary>
	public static void Sort(
		XmlNodeList pXmlNodeList,
		CXmlComparer pXmlComparer
		)
	{
		if (pXmlNodeList == null)
		{
			return;
		}

		int I;

		XmlNode pXmlNodeParent = null;

		ArrayList pArrayList = new ArrayList();

		/*
		** After this we can modify pXmlNodeList:
		*/
		foreach (XmlNode pXmlNode in pXmlNodeList)
		{
			pArrayList.Add(pXmlNode);

			if (pXmlNodeParent == null)
			{
				pXmlNodeParent = pXmlNode.ParentNode;
			}

		}

		for (I = 0; I < pArrayList.Count; I ++)
		{
			pXmlNodeParent.RemoveChild(pArrayList[I] as XmlNode);
		}

		pArrayList.Sort(pXmlComparer);

		for (I = 0; I < pArrayList.Count; I ++)
		{
			pXmlNodeParent.AppendChild(pArrayList[I] as XmlNode);
		}
	}

	public override object GetValue(
		object pObject,
		Column pColumn
		)
	{
		object pValue;

		XmlNode pNode = pObject as XmlNode;

		// A missing attribute gives null and is handled by the null rules; m_pType must be
		// set, using the three argument Column constructor.
		XmlAttribute pXmlAttribute = pNode.Attributes[pColumn.m_sColumn];

		if (pXmlAttribute == null)
		{
			return null;
		}

		pValue = CXml.XmlToObj(
			pColumn.m_pType,
			pXmlAttribute.Value
			);
		
		return pValue;
	}
}
