// Stand-in for the list-view column sorter library: ListViewSortManager sorts a ListView by the
// clicked column with one comparer type per column; ListViewSort and the comparers below do the sorting.
using System;
using System.Collections;
using System.Net;
using System.Windows.Forms;

/// <summary>Sorts a ListView by column: a column click sorts by it, a second click reverses the order.</summary>
public class ListViewSortManager
{
	private ListView m_ListView;
	private Type[] m_Comparers;
	private int m_nColumn = -1;
	private SortOrder m_Order = SortOrder.None;

	/// <summary>comparers[i] is a ListViewSort type with an (int column, bool ascending) constructor.</summary>
	public ListViewSortManager(ListView listView, Type[] comparers)
	{
		m_ListView = listView;
		m_Comparers = comparers;
		m_ListView.ColumnClick += new ColumnClickEventHandler(OnColumnClick);
		m_ListView.HandleCreated += new EventHandler(OnHandleCreated);
	}

	/// <summary>Ascending, or reversed when the list is already sorted ascending by this column.</summary>
	public void Sort(int column)
	{
		Sort(column, (column == m_nColumn && SortOrder.Ascending == m_Order) ? SortOrder.Descending : SortOrder.Ascending);
	}

	public void Sort(int column, SortOrder order)
	{
		m_nColumn = column;
		m_Order = order;
		if (SortOrder.None == order)
			m_ListView.ListViewItemSorter = null;
		else
		{
			m_ListView.ListViewItemSorter = (IComparer) Activator.CreateInstance(m_Comparers[column], column, SortOrder.Ascending == order);
			m_ListView.Sort();
		}
	}

	private void OnColumnClick(object sender, ColumnClickEventArgs e)
	{
		Sort(e.Column);
	}

	/// <summary>Mono sorts no list that has no window yet, so a sort asked for earlier is done now.</summary>
	private void OnHandleCreated(object sender, EventArgs e)
	{
		if (SortOrder.None != m_Order)
			m_ListView.Sort();
	}
}

/// <summary>Compares two ListViewItems by one column; OnCompare gives the ascending order.</summary>
public abstract class ListViewSort : IComparer
{
	protected readonly int SortColumn;
	private readonly bool m_bAscending;

	protected ListViewSort(int sortColumn, bool ascending)
	{
		SortColumn = sortColumn;
		m_bAscending = ascending;
	}

	public int Compare(object x, object y)
	{
		int n = OnCompare((ListViewItem) x, (ListViewItem) y);
		return m_bAscending ? n : -n;
	}

	protected abstract int OnCompare(ListViewItem lvi, ListViewItem rvi);

	/// <summary>The sort column's text ("" when the item has no such subitem).</summary>
	protected string Text(ListViewItem item)
	{
		return (SortColumn < item.SubItems.Count) ? item.SubItems[SortColumn].Text : "";
	}
}

public class ListViewTextCaseInsensitiveSort : ListViewSort
{
	public ListViewTextCaseInsensitiveSort(int sortColumn, bool ascending) : base(sortColumn, ascending) { }

	protected override int OnCompare(ListViewItem lvi, ListViewItem rvi)
	{
		return string.Compare(Text(lvi), Text(rvi), true);
	}
}

/// <summary>Numbers; text that is not a number sorts first.</summary>
public class ListViewInt32Sort : ListViewSort
{
	public ListViewInt32Sort(int sortColumn, bool ascending) : base(sortColumn, ascending) { }

	protected override int OnCompare(ListViewItem lvi, ListViewItem rvi)
	{
		return Value(Text(lvi)).CompareTo(Value(Text(rvi)));
	}

	private static long Value(string s)
	{
		int n;
		return int.TryParse(s, out n) ? n : long.MinValue;
	}
}

/// <summary>Dates and times as shown in the current culture; text that is not a date sorts first.</summary>
public class ListViewTextDateSort : ListViewSort
{
	public ListViewTextDateSort(int sortColumn, bool ascending) : base(sortColumn, ascending) { }

	protected override int OnCompare(ListViewItem lvi, ListViewItem rvi)
	{
		return Value(Text(lvi)).CompareTo(Value(Text(rvi)));
	}

	private static DateTime Value(string s)
	{
		DateTime dt;
		return DateTime.TryParse(s, out dt) ? dt : DateTime.MinValue;
	}
}

/// <summary>Host names by their labels from the right (domain first), ignoring case.</summary>
public class ListViewHostNameSort : ListViewSort
{
	public ListViewHostNameSort(int sortColumn, bool ascending) : base(sortColumn, ascending) { }

	protected override int OnCompare(ListViewItem lvi, ListViewItem rvi)
	{
		return string.Compare(Reversed(Text(lvi)), Reversed(Text(rvi)), true);
	}

	private static string Reversed(string sHost)
	{
		string[] labels = sHost.Split('.');
		Array.Reverse(labels);
		return string.Join(".", labels);
	}
}

/// <summary>IP addresses byte by byte; text that is not an address sorts first.</summary>
public class ListViewIPAddressSort : ListViewSort
{
	public ListViewIPAddressSort(int sortColumn, bool ascending) : base(sortColumn, ascending) { }

	protected override int OnCompare(ListViewItem lvi, ListViewItem rvi)
	{
		byte[] l = Value(Text(lvi));
		byte[] r = Value(Text(rvi));
		if (l.Length != r.Length)
			return l.Length.CompareTo(r.Length);
		for (int i = 0; i < l.Length; i++)
			if (l[i] != r[i])
				return l[i].CompareTo(r[i]);
		return 0;
	}

	private static byte[] Value(string s)
	{
		IPAddress ip;
		return IPAddress.TryParse(s, out ip) ? ip.GetAddressBytes() : new byte[0];
	}
}
