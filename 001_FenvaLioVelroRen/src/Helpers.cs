/*
 * Static helpers for the client: placing tree-view nodes, naming HTTP status codes, reverse lookup
 * in a Hashtable, resolving hosts through DNS, and selecting list-view rows that carry
 * GuiSiteSession tags. HoldOnThere switches the mouse cursor for a long operation and puts the
 * earlier one back in Dispose.
 */
namespace FenvaLio.VelroRen
{
	using System;
	using System.Collections;
	using System.Net;
	using System.Net.Sockets;
	using System.Diagnostics;
	using System.Windows.Forms;

	internal class Helpers
	{
		public static void InsertSiteInOperatorTVNode(TreeNode tnTop, TreeNode tnSub)
		{

		}
		/// <summary>
		/// Adds tnSub under tnTop only when tnTop has no child nodes yet; otherwise the tree is
		/// left as it is.
		/// </summary>
		public static void InsertOperatorInOperatorTVNode(TreeNode tnTop, TreeNode tnSub)
		{
			if (0 == tnTop.Nodes.Count)
				tnTop.Nodes.Add(tnSub);
			else if (null == tnTop.Parent)
			{
			}
		}

		public static void InsertSiteInChatTVNode(TreeNode tnTop, TreeNode tnSub)
		{
			
		}
		
		public static void InsertQueueInChatTVNode(TreeNode tnTop, TreeNode tnSub)
		{
		}

		public static void InsertChatInChatTVNode(TreeNode tnTop, TreeNode tnSub)
		{
			
		}

		public static void InsertOperatorInChatTVNode(TreeNode tnTop, TreeNode tnSub)
		{
		}

		/// <summary>
		/// Maps an HTTP/1.1 status code to its reason phrase; codes not listed, such as 306 or 418,
		/// return "".
		/// </summary>
		public static string GetHttpStatus(uint nHttpStatus)
		{
			string sHttpStatus = "";
			switch(nHttpStatus)
			{
				case 100:
					sHttpStatus = "Continue";
					break;
				case 101:
					sHttpStatus = "Switching Protocols";
					break;
				case 200:
					sHttpStatus = "OK";
					break;
				case 201:
					sHttpStatus = "Created";
					break;
				case 202:
					sHttpStatus = "Accepted";
					break;
				case 203:
					sHttpStatus = "Non-Authoritative Information";
					break;
				case 204:
					sHttpStatus = "No Content";
					break;
				case 205:
					sHttpStatus = "Reset Content";
					break;
				case 206:
					sHttpStatus = "Partial Content";
					break;
				case 300:
					sHttpStatus = "Multiple Choices";
					break;
				case 301:
					sHttpStatus = "Moved Permanently";
					break;
				case 302:
					sHttpStatus = "Found";
					break;
				case 303:
					sHttpStatus = "See Other";
					break;
				case 304:
					sHttpStatus = "Not Modified";
					break;
				case 305:
					sHttpStatus = "Use Proxy";
					break;
				case 307:
					sHttpStatus = "Temporary Redirect";
					break;
				case 400:
					sHttpStatus = "Bad Request";
					break;
				case 401:
					sHttpStatus = "Unauthorized";
					break;
				case 402:
					sHttpStatus = "Payment Required";
					break;
				case 403:
					sHttpStatus = "Forbidden";
					break;
				case 404:
					sHttpStatus = "Not Found";
					break;
				case 405:
					sHttpStatus = "Method Not Allowed";
					break;
				case 406:
					sHttpStatus = "Not Acceptable";
					break;
				case 407:
					sHttpStatus = "Proxy Authentication Required";
					break;
				case 408:
					sHttpStatus = "Request Timeout";
					break;
				case 409:
					sHttpStatus = "Conflict";
					break;
				case 410:
					sHttpStatus = "Gone";
					break;
				case 411:
					sHttpStatus = "Length Required";
					break;
				case 412:
					sHttpStatus = "Precondition Failed";
					break;
				case 413:
					sHttpStatus = "Request Entity Too Large";
					break;
				case 414:
					sHttpStatus = "Request-URI Too Long";
					break;
				case 415:
					sHttpStatus = "Unsupported Media Type";
					break;
				case 416:
					sHttpStatus = "Requested Range Not Suitable";
					break;
				case 417:
					sHttpStatus = "Expectation Failed";
					break;
				case 500:
					sHttpStatus = "Internal Server Error";
					break;
				case 501:
					sHttpStatus = "Not Implemented";
					break;
				case 502:
					sHttpStatus = "Bad Gateway";
					break;
				case 503:
					sHttpStatus = "Service Unavailable";
					break;
				case 504:
					sHttpStatus = "Gateway Timeout";
					break;
				case 505:
					sHttpStatus = "HTTP Version Not Supported";
					break;
				default:
					break;
			}
			return sHttpStatus;
		}

		/// <summary>
		/// Linear search for the first key whose value Equals oValue, or null when none matches.
		/// Hashtable enumeration order is not defined, so with duplicate values the key returned is
		/// not fixed. Stored values must be non-null because Equals is called on them.
		/// </summary>
		public static object GetHashtableKey(Hashtable ht, Object oValue)
		{
			object oKey = null;
			foreach (DictionaryEntry entry in ht)
			{
				if (entry.Value.Equals(oValue))
				{
					oKey = entry.Key;
					break;
				}
			}
			return oKey;
		}
		
		/// <summary>
		/// sURL must be non-null, because the Replace calls run before the try block.
		/// </summary>
		public static IPAddress GetIPFromURL(string sURL)
		{
			IPAddress ipRtn = null;
			sURL = sURL.Replace("http:", "");
			sURL = sURL.Replace("https:", "");
			sURL = sURL.Replace("ftp:", "");
			sURL = sURL.Replace("//", "");
			string[] arHost = sURL.Split('/');
			// Any failure in DNS resolution is traced and turns into a null result, so callers
			// must check for null.
			try
			{
				if (0 < arHost.Length)
					ipRtn = Dns.Resolve(arHost[0]).AddressList[0];
			}
			catch (SocketException se)
			{
				Trace.WriteLine("GetIPFromURL() - SocketException on URL:\r\n" + sURL + "\r\n" + se.ToString());
			}
			catch (ArgumentNullException ane)
			{
				Trace.WriteLine("GetIPFromURL() - ArgumentNullException on URL:\r\n" + sURL + "\r\n" + ane.ToString());
			}
			catch (NullReferenceException nre)
			{
				Trace.WriteLine("GetIPFromURL() - NullReferenceException on URL:\r\n" + sURL + "\r\n" + nre.ToString());
			}
			catch (System.Security.SecurityException se)
			{
				Trace.WriteLine("GetIPFromURL() - SecurityException on URL:\r\n" + sURL + "\r\n" + se.ToString());
			}
			catch (Exception e)
			{
				Trace.WriteLine("GetIPFromURL() - Exception on URL:\r\n" + sURL + "\r\n" + e.ToString());
			}

			return ipRtn;
		}

		/// <summary>
		/// Text forms of every address DNS returns for this machine's host name, or null when that
		/// list is empty.
		/// </summary>
		public static string[] FindIPAddresses()
		{
			string hostName = Dns.GetHostName();
			IPHostEntry ipEntry = Dns.GetHostByName(hostName);
			IPAddress[] ipAddresses = ipEntry.AddressList;
			if (0 < ipAddresses.Length)
			{
				string[] addresses = new string[ipAddresses.Length];
				for(int i = 0; i < ipAddresses.Length; i++)
				{
					addresses[i] = ipAddresses[i].ToString();
				}
				return addresses;
			}
			return null;
		}

		public static void ClearListViewSelections(ListView lv)
		{
			foreach (ListViewItem item in lv.Items)
			{
				item.Selected = false;
			}
		}

		/// <summary>
		/// Selects the first item whose session has the same SessionGuid as sess and leaves other
		/// selections alone; each Tag must be a GuiSiteSession, or the cast throws.
		/// </summary>
		public static void SelectSessionLV(ListView lv, GuiSiteSession sess)
		{
			for (int i = 0; i < lv.Items.Count; i++)
			{
				ListViewItem item = lv.Items[i];
				if(((GuiSiteSession)item.Tag).SessionGuid == sess.SessionGuid)
				{
					if ( ! lv.Items[i].Selected)
						lv.Items[i].Selected = true;
					break;
				}
			}
		}
	}

	public class HoldOnThere
	{
		/// <summary>
		/// Field initializers run before the constructor body, so this captures the cursor that was
		/// current before either constructor changes it.
		/// </summary>
		private Cursor m_curOrig = Cursor.Current;
		public HoldOnThere()
		{
			Cursor.Current = Cursors.WaitCursor;
		}
		public HoldOnThere(Cursor cur)
		{
			Cursor.Current = cur;
		}
		/// <summary>
		/// Dispose is protected, so only a derived type can restore the cursor.
		/// </summary>
		protected void Dispose()
		{
			Cursor.Current = m_curOrig;
		}
	}
}
