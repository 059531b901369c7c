// FullLock: takes the monitors of several objects all at once (or none), waiting at most a timeout.
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;

namespace FenvaLio.VelroRen
{
	public class FullLock
	{
		private ArrayList m_Taken = new ArrayList();
		private bool m_bLocked = false;

		/// <summary>
		/// Locks every non-null lockee (re-entrant on one thread; a lockee may appear twice) within
		/// nTimeoutMs in all. When one cannot be had in time, those already taken are released and
		/// IsLocked stays false. The three flags (smart locking, hard lock after a soft failure, use
		/// the timeout) are the callers' hints; the timeout always applies here.
		/// </summary>
		public FullLock(string sName, bool bSmartLocking, bool bHardLockAfterSoftFail, bool bUseTimeout, int nTimeoutMs, params object[] lockees)
		{
			DateTime dtEnd = DateTime.UtcNow.AddMilliseconds(nTimeoutMs);
			foreach (object o in lockees)
			{
				if (null == o)
					continue;
				int nLeft = Math.Max(0, (int) (dtEnd - DateTime.UtcNow).TotalMilliseconds);
				if (!Monitor.TryEnter(o, nLeft))
				{
					Trace.WriteLine("FullLock: " + sName + " timed out after " + nTimeoutMs + " ms");
					Unlock();
					return;
				}
				m_Taken.Add(o);
			}
			m_bLocked = true;
		}

		public bool IsLocked
		{
			get { return m_bLocked; }
		}

		/// <summary>Releases what was taken, in reverse order; safe to call when nothing was.</summary>
		public void Unlock()
		{
			for (int i = m_Taken.Count - 1; i >= 0; i--)
				Monitor.Exit(m_Taken[i]);
			m_Taken.Clear();
			m_bLocked = false;
		}
	}
}
