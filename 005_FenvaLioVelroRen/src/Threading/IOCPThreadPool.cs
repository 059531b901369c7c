// Worker thread pool for DBAccessor: a few managed background threads serving one job queue
// (stands in for the Win32 I/O completion port pool of the same name).
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;

namespace FenvaLio.Threading
{
	/// <summary>
	/// Runs queued jobs on a fixed set of worker threads. Callers that must wait for a job wait on
	/// their own handle (DBAccessor's async result); a worker thread that needs the pool runs the
	/// work inline instead (TryPromoteToMemeberOfPool), so it never waits on its own queue.
	/// </summary>
	public sealed class IOCPThreadPool
	{
		public delegate void WorkerFunction(object state);

		private sealed class Job
		{
			public WorkerFunction Function;
			public object State;
		}

		// Time Close gives the workers to finish the jobs already queued.
		private static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(10);

		// The pool the current thread works for (null on any other thread).
		[ThreadStatic]
		private static IOCPThreadPool _memberOf;

		private readonly Queue		_jobs;
		private readonly Thread[]	_workers;
		private bool				_closed;

		public IOCPThreadPool()
		{
			_jobs = new Queue();
			_workers = new Thread[Math.Max(4, 2 * Environment.ProcessorCount)];
			for (int i = 0; i < _workers.Length; i++)
			{
				_workers[i] = new Thread(new ThreadStart(WorkerLoop));
				_workers[i].Name = "IOCPThreadPool worker " + i;
				// Background threads do not keep the process alive after the service stops.
				_workers[i].IsBackground = true;
				_workers[i].Start();
			}
		}

		/// <summary>
		/// Queues a job; one of the worker threads calls function(state).
		/// </summary>
		/// <exception cref="System.InvalidOperationException">After Close</exception>
		public void EnqueueJob(WorkerFunction function, object state)
		{
			if (null == function)
				throw new ArgumentNullException("function");

			Job job = new Job();
			job.Function = function;
			job.State = state;

			lock (_jobs)
			{
				if (_closed)
					throw new InvalidOperationException("The thread pool is closed.");
				_jobs.Enqueue(job);
				Monitor.Pulse(_jobs);
			}
		}

		/// <summary>
		/// True when the calling thread is one of this pool's workers; the caller then runs its
		/// work inline and calls DemoteMemberShipFromPool when done.
		/// </summary>
		public bool TryPromoteToMemeberOfPool()
		{
			return (this == _memberOf);
		}

		/// <summary>
		/// Ends a successful TryPromoteToMemeberOfPool. A worker stays a member of its pool, so
		/// there is nothing to undo.
		/// </summary>
		public void DemoteMemberShipFromPool()
		{
		}

		/// <summary>
		/// Refuses new jobs, lets the workers finish the queued ones and waits (a limited time)
		/// for them to end.
		/// </summary>
		public void Close()
		{
			lock (_jobs)
			{
				_closed = true;
				Monitor.PulseAll(_jobs);
			}

			// A worker closing its own pool cannot wait for itself.
			if (this == _memberOf)
				return;

			DateTime deadline = DateTime.UtcNow + CloseTimeout;
			foreach (Thread worker in _workers)
			{
				TimeSpan left = deadline - DateTime.UtcNow;
				if (left < TimeSpan.Zero)
					left = TimeSpan.Zero;
				if (!worker.Join(left))
					Trace.WriteLine("IOCPThreadPool.Close() - " + worker.Name + " did not end in time");
			}
		}

		private void WorkerLoop()
		{
			_memberOf = this;

			while (true)
			{
				Job job;
				lock (_jobs)
				{
					while (0 == _jobs.Count && !_closed)
						Monitor.Wait(_jobs);
					if (0 == _jobs.Count)
						return;		// closed and drained
					job = (Job)_jobs.Dequeue();
				}

				// An exception leaving a job would end the process, so it is only traced.
				try
				{
					job.Function(job.State);
				}
				catch (Exception e)
				{
					Trace.WriteLine("IOCPThreadPool - job failed: " + e.ToString());
				}
			}
		}
	}
}
