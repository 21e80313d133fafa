/*
 * Bare data holder of public lists, a hashtable and strings, with no logic.
 */
using System.Xml.Serialization;
using System.Collections;

public class TItemsTree
{
    /// <summary>
    /// Every field stays null until a caller assigns it.
    /// </summary>
    public TItemsTree()
	{
	}

    public ArrayList m_aItems;
    public Hashtable m_pItemsHash;
    public string m_sHash;

    public ArrayList m_aKeys;

    public string m_sInsideHash;
}
