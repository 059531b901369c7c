using System;
using System.Collections;
using System.Diagnostics;
using System.Data.SqlClient;

namespace FenvaLio.VelroRen.WinService
{
	/// <summary>
	/// This class is in charge of persisting all persistant data emitted by the
	/// LiveDataManager.
	/// </summary>
	public class PersistentDataManager
	{
		private Queue _jobQueue;					// queue holding DB jobs to be done
		private DBAccessor _dbAccessor;		// component in charge of doing sqlserver work
		private AsyncCallback _dbAccessCompletedDelegate;		// delegate for mapping to the end fn of the db accessor

		public PersistentDataManager()
		{
			// The queue is synchronized because callers enqueue, the completion callback
			// re-enqueues and the timer dequeues, on different threads.
			_jobQueue = Queue.Synchronized(new Queue());

			// connect to the DBaccessor completion routine & register our 1sec timer
			_dbAccessCompletedDelegate = new AsyncCallback(this.OnDBAccessCompeted);
			Svc.SvcOneSecondTimerEvent += new Svc.SvcOneSecondTimerEventHandler(OnOneSecondTimer);
			_dbAccessor = Svc.DataBaseAccessor;
		}

		
		/// <summary>
		/// Called by an object to add a persistant data job to the database manager in
		/// order to have it persisted to the db.
		/// </summary>
		/// <param name="item">Persistent item that needs to be saved in the db</param>
		public void AddPersistentItem(IDBAccess item)
		{
			// Rejecting null here means the timer only ever dequeues real jobs.
			if (null == item) 
				throw new ArgumentNullException("item", "Persistent item to be added can not be null.");
			_jobQueue.Enqueue(item);
		}  // End AddPersistentItem

		/// <summary>
		/// Called every 1 sec to hand the queued jobs to the db accessor
		/// </summary>
		/// <param name="sender">unused</param>
		/// <param name="args">informaiton about the timer event</param>
		private void OnOneSecondTimer(object sender, Svc.SvcOneSecondTimerEventArgs args)
		{
			// dump items that need to be reinserted inside the queue after we are done here
			ArrayList reenqueueItems = new ArrayList();
			// Failed items are held back until the loop ends, so one tick never retries the same
			// item. Items enqueued during the loop are drained in this tick.
			while (0 < _jobQueue.Count)
			{
				IDBAccess item = _jobQueue.Dequeue() as IDBAccess;
				try
				{
					// Only a SqlException thrown while starting the job is retried. Any other
					// exception leaves the handler, and the dequeued item is not put back.
					_dbAccessor.BeginDBAccess(item,_dbAccessCompletedDelegate,item);
				}
				catch (SqlException e)
				{
					Trace.WriteLine(e.ToString());
					reenqueueItems.Add(item);
				}
			}

			// re-enqueue all the failed ones
			foreach (IDBAccess item in reenqueueItems)
				_jobQueue.Enqueue(item);

		}  // End OnOneSecondTimer

		/// <summary>
		/// called by the db accessor when a queued job is done with
		/// </summary>
		/// <param name="result">the async result of the db access</param>
		private void OnDBAccessCompeted(IAsyncResult result)
		{
			try
			{
				_dbAccessor.EndDBAccess(result);
			}
			catch (SqlException e)
			{
				Trace.WriteLine(e.ToString());
				// AsyncState is the job itself, passed as state in OnOneSecondTimer, so a failed
				// job returns to the queue for the next tick with no retry limit.
				_jobQueue.Enqueue(result.AsyncState);
			}
		}  // End OnDBAccessCompeted
	}
}
