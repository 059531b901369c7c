/*
 * Runs SQL Server work (DataSet fills, non-query and scalar commands, and IDBAccess or delegate
 * callbacks) on an IOCPThreadPool through Begin/End pairs and blocking wrappers. Each Begin method
 * packs a DBAccessorAsyncResult and its arguments into an object array and enqueues it with a
 * cached WorkerFunction. The matching pool callback unpacks the array in the same index order,
 * runs the Invoke method, stores the result or exception and calls WorkDone. End methods wait on
 * the result's event and rethrow any stored exception. Each Invoke opens its own connection and
 * leaves cleanup to RollbackAndClose.
 */
using System;
using System.Diagnostics;
using System.Data;

using FenvaLio.Threading;

namespace FenvaLio.VelroRen.WinService
{
	// This class acts as a callback consumer.
	// Any data to/from the callback function can be passed via the AsyncResult
	// object. Fill in the AsyncResult object with data you want to pass to the
	// callback function
	public sealed class DBAccessorAsyncResult : IAsyncResult
	{
		/// <summary>
		/// Read and written only under lock(this) through IsCompleted; WorkDone sets it to true
		/// before it signals the wait handle.
		/// </summary>
		private bool _isCompleted;
		private object _callerState;
		/// <summary>
		/// Manual-reset and created unsignalled; once WorkDone sets it, it stays signalled, so any
		/// number of waiters, including ones that arrive late, return at once.
		/// </summary>
		private System.Threading.ManualResetEvent _asyncWaitHandle;
		/// <summary>
		/// Filled by a pool callback before WorkDone; End methods read it back, casting to int for
		/// fills and non-queries.
		/// </summary>
		private object _returnValue;
		private object[] _outParameters;
		private AsyncCallback _callerDelegate;
		/// <summary>
		/// Captured on the pool thread by a callback's catch block and rethrown on the caller's
		/// thread by the End methods.
		/// </summary>
		private Exception _thrownException;
		private IDBAccess		_itemToAccessDB;

		/// <summary>
		/// Completion callback and state come from the Begin caller; either may be null, as the
		/// blocking wrappers pass for both.
		/// </summary>
		public DBAccessorAsyncResult(object callerState, 
			AsyncCallback callerDelegate)
		{
			_callerState = callerState;
			_callerDelegate = callerDelegate;
			_asyncWaitHandle = new System.Threading.ManualResetEvent(false);
			_returnValue = null;
			_outParameters = null;
			_isCompleted = false;
			_thrownException = null;
		}

		public DBAccessorAsyncResult(IDBAccess itemToAccessDB, object callerState, 
			AsyncCallback callerDelegate)
			:	this(callerState, callerDelegate)
		{
			_itemToAccessDB = itemToAccessDB;
		}

		/// <summary>
		/// The order matters: the flag is set and the event signalled before the caller's
		/// AsyncCallback runs, so a callback that calls an End method sees IsCompleted true and
		/// does not block.
		/// </summary>
		public void WorkDone()
		{
			IsCompleted = true;

			// signals the caller to stop waiting
			_asyncWaitHandle.Set();

			if (_callerDelegate != null)
				_callerDelegate(this);
		}

		public AsyncCallback CallerDelegate
		{
			get { return _callerDelegate; }
		}

		public object ReturnValue
		{
			set { _returnValue = value; }
			get { return _returnValue; }
		}

		public object[] OutParameters
		{
			set { _outParameters = value; }
			get { return _outParameters; }
		}

		public object AsyncState
		{
			get { return _callerState; }
		}

		public bool CompletedSynchronously
		{
			// Always false, whichever thread calls WorkDone.
			get { return false; }
		}

		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get { return _asyncWaitHandle; }
		}

		/// <summary>
		/// Locked on the instance so the flag read in the End methods and the write in WorkDone do
		/// not race.
		/// </summary>
		public bool IsCompleted
		{
			get 
			{ 
				lock (this) 
				{ 
					return _isCompleted; 
				}
			}
			set 
			{ 
				lock (this) 
				{ 
					_isCompleted = value; 
				}
			}
		}

		public Exception ThrownException
		{
			get { return _thrownException; }
			set { _thrownException = value; }
		}

		public IDBAccess ItemToAccessDB
		{
			get { return _itemToAccessDB; }
		}
	}

	public sealed class DBAccessor
	{
		/// <summary>
		/// One pool per DBAccessor; CloseThreadPool closes it.
		/// </summary>
		private IOCPThreadPool	_threadPool;
		private IOCPThreadPool.WorkerFunction	_yourMethodNameDelegate;
		/// <summary>
		/// These delegates are built once in the constructor and reused for every EnqueueJob call
		/// instead of allocating one per request.
		/// </summary>
		private IOCPThreadPool.WorkerFunction	_fillDatasetDelegate;
		private IOCPThreadPool.WorkerFunction	_executeNonQueryDelegate;
		private IOCPThreadPool.WorkerFunction	_executeScalarDelegate;
		private IOCPThreadPool.WorkerFunction	_dbAccessDelegate;

		public DBAccessor()
		{
			try
			{
				_threadPool				= new IOCPThreadPool();

				_yourMethodNameDelegate = new IOCPThreadPool.WorkerFunction(this.YourMethodNameCallback);
				_dbAccessDelegate	    = new IOCPThreadPool.WorkerFunction(this.DBAccessCallback);
				_fillDatasetDelegate	= new IOCPThreadPool.WorkerFunction(this.DataAdapterFillCallback);
				_executeNonQueryDelegate = new IOCPThreadPool.WorkerFunction(this.ExecuteNonQueryCallback);
				_executeScalarDelegate = new IOCPThreadPool.WorkerFunction(this.ExecuteScalarCallback);
			}
			catch (Exception exc)
			{
				// The failure is traced and then rethrown unchanged, so no half-built DBAccessor
				// is returned.
				Trace.WriteLine("DBAccessor ctor failed: " + exc.ToString());
				throw;
			}
		}

		public IAsyncResult BeginYourMethodName(AsyncCallback callback, 
			object state)
		{
			DBAccessorAsyncResult ar = new DBAccessorAsyncResult(state, callback);
			return ar;
		}

		private void YourMethodNameCallback(object state)
		{
		}

		private void InvokeYourMethodName()
		{
			return;
		}

		public void EndYourMethodName(IAsyncResult ar)
		{
			DBAccessorAsyncResult result = (DBAccessorAsyncResult) ar;

			// Wait if data project isn't done
			if (!result.IsCompleted)
				result.AsyncWaitHandle.WaitOne();

			return;
		}

		/// <summary>
		/// Both arguments are checked before anything is queued, so a null throws on the caller's
		/// thread instead of failing inside the pool.
		/// </summary>
		public IAsyncResult BeginDataAdapterFill(System.Data.SqlClient.SqlDataAdapter adapter, System.Data.DataSet dataSet, bool useTransaction, System.Data.IsolationLevel isolationLevel, AsyncCallback callback, object state)
		{
			if (adapter == null)
				throw new ArgumentNullException("adapter", 
					"SqlDataAdapter object must be a valid instance.");

			if (dataSet == null)
				throw new ArgumentNullException("dataSet", 
					"DataSet object must be a valid instance.");

			// Create an object whose "identity" we can return
			DBAccessorAsyncResult ar = new DBAccessorAsyncResult(state, 
				callback);

			// Index layout (0 result, 1 adapter, 2 dataSet, 3 useTransaction, 4 isolationLevel)
			// must match the unpacking in DataAdapterFillCallback.
			object[] requestData = new object[5] 
				{ 
				ar, 
				adapter, 
				dataSet, 
				useTransaction, 
				isolationLevel
				};

			// Returns without waiting; completion is reported only through WorkDone on the
			// returned object.
			_threadPool.EnqueueJob(_fillDatasetDelegate, requestData);

			// Return the result
			return ar;
		}

		public int DataAdapterFill(System.Data.SqlClient.SqlDataAdapter adapter, System.Data.DataSet dataSet, bool useTransaction, System.Data.IsolationLevel isolationLevel)
		{
			int iReturn = 0;

			// When the calling thread can be promoted into the pool, the fill runs inline here and
			// the finally always demotes it, even if the fill throws.
			bool bPromoted = _threadPool.TryPromoteToMemeberOfPool();
			if (bPromoted)
			{
				try
				{
					iReturn = InvokeDataAdapterFill(adapter, dataSet, useTransaction, isolationLevel);
				}
				finally
				{
					_threadPool.DemoteMemberShipFromPool();
				}
			}
			else
			{
				// Not coming from a thread pool thread
				// Assume coming from a main thread or a non-pool thread
				IAsyncResult iar = BeginDataAdapterFill(adapter, dataSet, useTransaction, isolationLevel, null, null);
				// Blocks until the queued fill is done; EndDataAdapterFill rethrows a stored
				// exception, so callers see failures on either path.
				iReturn = EndDataAdapterFill(iar);
			}
			return iReturn;
		}

		private void DataAdapterFillCallback(object state)
		{
			DBAccessorAsyncResult ar = null;

			try
			{
				// Unpacked in the same order BeginDataAdapterFill packed it; the bool and
				// IsolationLevel are unboxed with direct casts.
				object[] requestData = state as object[];

				// Retrieve data and data request from args
				ar				= requestData[0] as DBAccessorAsyncResult;
				System.Data.SqlClient.SqlDataAdapter adapter	= requestData[1] as System.Data.SqlClient.SqlDataAdapter;
				System.Data.DataSet dataSet	= requestData[2] as System.Data.DataSet;
				bool useTransaction			= (bool)requestData[3];
				IsolationLevel isolationLevel = (IsolationLevel)requestData[4];

				int iRowsFilled = InvokeDataAdapterFill(adapter, dataSet, useTransaction, isolationLevel);

				// Stored as a boxed int, which EndDataAdapterFill unboxes with (int).
				ar.ReturnValue = iRowsFilled;
				ar.OutParameters = null;
			}
			catch (Exception exc)
			{
				Trace.WriteLine(exc.ToString());
				ar.ThrownException = exc;
			}
			finally
			{
				// In finally so WorkDone runs on success and failure alike; otherwise the End
				// caller would wait on the event forever.
				ar.WorkDone();
			}
		}

		/// <summary>
		/// Only the SelectCommand is given the connection. With useTransaction false no transaction
		/// is started, bCommitted stays false and RollbackAndClose just closes the connection.
		/// </summary>
		private int InvokeDataAdapterFill(System.Data.SqlClient.SqlDataAdapter adapter, System.Data.DataSet dataSet, bool useTransaction, System.Data.IsolationLevel isolationLevel)
		{
			System.Data.SqlClient.SqlConnection	connection = null;
			System.Data.SqlClient.SqlTransaction transaction = null;
			int							iRowsFilled	= 0;

			bool bCommitted = false;

			try
			{
				connection = new System.Data.SqlClient.SqlConnection(Svc.ServerSettings.SqlConnectionString);
				adapter.SelectCommand.Connection = connection;
				connection.Open();

				// Filling the selecting command.
				transaction = null;
				if (useTransaction)
				{
					// SqlClient requires a command on a connection with a pending local
					// transaction to carry that transaction, hence the assignment to
					// SelectCommand.
					transaction = connection.BeginTransaction(isolationLevel);
					adapter.SelectCommand.Transaction = transaction;
				}

				iRowsFilled = adapter.Fill(dataSet);

				if (useTransaction)
				{
					transaction.Commit();
					// Set only after Commit returns; if Commit throws it stays false and
					// RollbackAndClose attempts a rollback.
					bCommitted = true;
				}
			}
			finally
			{
				// Runs on every path, so the connection opened above is closed even when Open,
				// Fill or Commit throws.
				RollbackAndClose(connection, transaction, bCommitted);
			}

			return iRowsFilled;
		}

		/// <summary>
		/// Ends the Invoke methods' work on the connection: rolls back a transaction that was not
		/// committed, resets the connection's transaction context, and closes the connection.
		/// </summary>
		private static void RollbackAndClose(System.Data.SqlClient.SqlConnection connection, System.Data.SqlClient.SqlTransaction transaction, bool bCommitted)
		{
			// Null only if the SqlConnection constructor threw, in which case there is nothing to
			// roll back or close.
			if (connection != null)
			{
				// ROLLBACK
				try
				{
					if (transaction != null)
					{
						// This means an exception was thrown after the call to BeginTransaction
						if (!bCommitted)
						{
							transaction.Rollback();
						}

						// Reset the transaction context on the 
						// connection to not mess up connection pooling
						transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
						transaction.Commit();
					}
				}
				catch
				{
					// Without a commit an earlier error is already propagating; keep that one
					if (bCommitted)
						throw;
				}
				finally
				{
					// Closes the connection whether or not the rollback or reset succeeded.
					connection.Close();
				}
			}
		}

		/// <summary>
		/// The cast throws InvalidCastException for an IAsyncResult not created by this class.
		/// </summary>
		public int EndDataAdapterFill(IAsyncResult ar)
		{
			DBAccessorAsyncResult result = (DBAccessorAsyncResult) ar;

			// Wait if data request isn't done
			if (!result.IsCompleted)
				result.AsyncWaitHandle.WaitOne();

			// Rethrowing the stored object replaces its stack trace; the pool-thread trace is
			// still in the Trace output written by the callback.
			if (result.ThrownException != null)
				throw result.ThrownException;

			return (int)result.ReturnValue;
		}

		/// <summary>
		/// Same pattern as BeginDataAdapterFill with a four-element request array.
		/// </summary>
		public IAsyncResult BeginExecuteNonQuery(System.Data.SqlClient.SqlCommand command, bool useTransaction, System.Data.IsolationLevel isolationLevel, AsyncCallback callback, object state)
		{
			if (command == null)
				throw new ArgumentNullException("command", 
					"SqlCommand object must be a valid instance.");

			// Create an object whose "identity" we can return
			DBAccessorAsyncResult ar = new DBAccessorAsyncResult(state, callback);

			// Layout (0 result, 1 command, 2 useTransaction, 3 isolationLevel) must match
			// ExecuteNonQueryCallback and, for the scalar pair, ExecuteScalarCallback.
			object[] requestData = new object[4] { ar, command, useTransaction, isolationLevel };
			_threadPool.EnqueueJob(_executeNonQueryDelegate, requestData);

			// Return the result
			return ar;
		}

		/// <summary>
		/// Inline when the thread can be promoted into the pool, otherwise queued and waited on, as
		/// in DataAdapterFill.
		/// </summary>
		public int ExecuteNonQuery(System.Data.SqlClient.SqlCommand command, bool useTransaction, System.Data.IsolationLevel isolationLevel)
		{
			int iReturn = 0;

			bool bPromoted = _threadPool.TryPromoteToMemeberOfPool();
			if (bPromoted)
			{
				try
				{
					iReturn = InvokeExecuteNonQuery(command, useTransaction, isolationLevel);
				}
				finally
				{
					_threadPool.DemoteMemberShipFromPool();
				}
			}
			else
			{
				// Not coming from a thread pool thread
				// Assume coming from a main thread or a non-pool thread
				IAsyncResult iar = BeginExecuteNonQuery(command, useTransaction, isolationLevel, null, null);
				iReturn = EndExecuteNonQuery(iar);
			}
			return iReturn;
		}

		private void ExecuteNonQueryCallback(object state)
		{
			DBAccessorAsyncResult ar = null;

			try
			{
				object[] requestData = state as object[];

				// Retrieve data and data request from args
				ar				= requestData[0] as DBAccessorAsyncResult;
				System.Data.SqlClient.SqlCommand		command			= requestData[1] as System.Data.SqlClient.SqlCommand;
				bool						useTransaction	= (bool)requestData[2];
				IsolationLevel				isolationLevel	= (IsolationLevel)requestData[3];

				int iRowsAffected = InvokeExecuteNonQuery(command, useTransaction, isolationLevel);

				// Boxed int, unboxed by EndExecuteNonQuery.
				ar.ReturnValue = iRowsAffected;
				ar.OutParameters = null;
			}
			catch (Exception exc)
			{
				Trace.WriteLine(exc.ToString());
				ar.ThrownException = exc;
			}
			finally
			{
				ar.WorkDone();
			}
		}

		/// <summary>
		/// The passed command's Connection and, when useTransaction is true, its Transaction are
		/// overwritten for this call.
		/// </summary>
		private int InvokeExecuteNonQuery(System.Data.SqlClient.SqlCommand command, bool useTransaction, System.Data.IsolationLevel isolationLevel)
		{
			System.Data.SqlClient.SqlConnection	connection = null;
			System.Data.SqlClient.SqlTransaction transaction = null;
			int							iRowsAffected	= 0;
			bool						bCommitted		= false;

			try
			{
				connection = new System.Data.SqlClient.SqlConnection(Svc.ServerSettings.SqlConnectionString);
				command.Connection = connection;
				connection.Open();

				transaction = null;
				if (useTransaction)
				{
					transaction = connection.BeginTransaction(isolationLevel);
					command.Transaction = transaction;
				}

				// SqlClient returns the affected row count for INSERT, UPDATE and DELETE and -1
				// for other statements.
				iRowsAffected = command.ExecuteNonQuery();

				if (useTransaction)
				{
					transaction.Commit();
					bCommitted = true;
				}
			}
			finally
			{
				RollbackAndClose(connection, transaction, bCommitted);
			}

			return iRowsAffected;
		}

		public int EndExecuteNonQuery(IAsyncResult ar)
		{
			DBAccessorAsyncResult result = (DBAccessorAsyncResult) ar;

			// Wait if data request isn't done
			if (!result.IsCompleted)
			result.AsyncWaitHandle.WaitOne();

			if (result.ThrownException != null)
			throw result.ThrownException;

			return (int)result.ReturnValue;
		}

		public IAsyncResult BeginExecuteScalar(System.Data.SqlClient.SqlCommand command, bool useTransaction, System.Data.IsolationLevel isolationLevel, AsyncCallback callback, object state)
		{
			if (command == null)
				throw new ArgumentNullException("command", 
					"SqlCommand object must be a valid instance.");

			// Create an object whose "identity" we can return
			DBAccessorAsyncResult ar = new DBAccessorAsyncResult(state, callback);

			object[] requestData = new object[4] { ar, command, useTransaction, isolationLevel };
			_threadPool.EnqueueJob(_executeScalarDelegate, requestData);

			// Return the result
			return ar;
		}

		/// <summary>
		/// Returns the scalar as object; the inline and queued paths yield the same value.
		/// </summary>
		public object ExecuteScalar(System.Data.SqlClient.SqlCommand command, bool useTransaction, System.Data.IsolationLevel isolationLevel)
		{
			object oReturn = null;

			bool bPromoted = _threadPool.TryPromoteToMemeberOfPool();
			if (bPromoted)
			{
				try
				{
					oReturn = InvokeExecuteScalar(command, useTransaction, isolationLevel);
				}
				finally
				{
					_threadPool.DemoteMemberShipFromPool();
				}
			}
			else
			{
				// Not coming from a thread pool thread
				// Assume coming from a main thread or a non-pool thread
				IAsyncResult iar = BeginExecuteScalar(command, useTransaction, isolationLevel, null, null);
				oReturn = EndExecuteScalar(iar);
			}
			return oReturn;
		}

		private void ExecuteScalarCallback(object state)
		{
			DBAccessorAsyncResult ar = null;

			try
			{
				object[] requestData = state as object[];

				// Retrieve data and data request from args
				ar				= requestData[0] as DBAccessorAsyncResult;
				System.Data.SqlClient.SqlCommand		command			= requestData[1] as System.Data.SqlClient.SqlCommand;
				bool						useTransaction	= (bool)requestData[2];
				IsolationLevel				isolationLevel	= (IsolationLevel)requestData[3];

				object oScalar = InvokeExecuteScalar(command, useTransaction, isolationLevel);

				ar.ReturnValue = oScalar;
				ar.OutParameters = null;
			}
			catch (Exception exc)
			{
				Trace.WriteLine(exc.ToString());
				ar.ThrownException = exc;
			}
			finally
			{
				ar.WorkDone();
			}
		}

		/// <summary>
		/// The initial boxed 0 is always replaced once ExecuteScalar runs; if an earlier step
		/// throws, the exception propagates instead.
		/// </summary>
		private object InvokeExecuteScalar(System.Data.SqlClient.SqlCommand command, bool useTransaction, System.Data.IsolationLevel isolationLevel)
		{
			System.Data.SqlClient.SqlConnection	connection = null;
			System.Data.SqlClient.SqlTransaction transaction = null;
			object				oReturn	 = 0;
			bool				bCommitted = false;

			try
			{
				connection = new System.Data.SqlClient.SqlConnection(Svc.ServerSettings.SqlConnectionString);
				command.Connection = connection;
				connection.Open();

				transaction = null;
				if (useTransaction)
				{
					transaction = connection.BeginTransaction(isolationLevel);
					command.Transaction = transaction;
				}

				// SqlClient returns null for an empty result set and DBNull.Value when the first
				// column of the first row is NULL.
				oReturn = command.ExecuteScalar();

				if (useTransaction)
				{
					transaction.Commit();
					bCommitted = true;
				}
			}
			finally
			{
				RollbackAndClose(connection, transaction, bCommitted);
			}

			return oReturn;
		}

		public object EndExecuteScalar(IAsyncResult ar)
		{
			DBAccessorAsyncResult result = (DBAccessorAsyncResult) ar;

			// Wait if data request isn't done
			if (!result.IsCompleted)
				result.AsyncWaitHandle.WaitOne();

			if (result.ThrownException != null)
				throw result.ThrownException;

			// No cast here, unlike the other End methods, so null and DBNull reach the caller as
			// they are.
			return result.ReturnValue;
		}
		
		/// <summary>
		/// Parameterless void work item; any database access it needs is up to the delegate.
		/// </summary>
		public delegate void DBAccessDelegate();

		// Executed in client on a no pool thread
		public IAsyncResult BeginDBAccess(IDBAccess item, AsyncCallback callback, object state)
		{
			if (item == null)
				throw new ArgumentNullException("item", 
					"Must pass a valid instance of a IDBAccess");
			// Only wraps item.OnDBAccess; the item is not called until a pool thread runs the job.
			DBAccessDelegate del = new DBAccessDelegate(item.OnDBAccess);
			return BeginDBAccess(del, callback, state);
		}

		public IAsyncResult BeginDBAccess(DBAccessDelegate workCallback, AsyncCallback completedCallback, object state)
		{
			if (workCallback == null)
				throw new ArgumentNullException("workCallback", 
					"Must pass a valid instance of a DBAccessDelegate");

			// Create an object whose "identity" we can return
			DBAccessorAsyncResult ar = new DBAccessorAsyncResult(state, completedCallback);

			object[] requestData = new object[2];
			requestData[0] = ar;
			requestData[1] = workCallback;

			// Queued with a two-element array: 0 result, 1 delegate, matching DBAccessCallback.
			_threadPool.EnqueueJob(_dbAccessDelegate, requestData);

			// Return the result
			return ar;
		}

		// Queued up in a pool thread
		private void DBAccessCallback(object state)
		{
			DBAccessorAsyncResult ar = null;

			try
			{
				object[] requestData = state as object[];

				// Retrieve data and data request from args
				ar				= requestData[0] as DBAccessorAsyncResult;
				DBAccessDelegate del	= requestData[1] as DBAccessDelegate;

				// The delegate runs on the pool thread; any exception it throws is caught below
				// and rethrown from EndDBAccess.
				InvokeDBAccess(del);

				// No value is produced, so ReturnValue is left null.
				ar.ReturnValue = null;
				ar.OutParameters = null;
			}
			catch (Exception exc)
			{
				Trace.WriteLine(exc.ToString());
				ar.ThrownException = exc;
			}
			finally
			{
				ar.WorkDone();
			}
		}

		// Executed in the client
		public void DBAccess(IDBAccess item)
		{
			// Unlike the other blocking wrappers, there is no promotion check: the work is always
			// queued and this thread blocks until a pool thread finishes it.
			IAsyncResult result = BeginDBAccess(item, null, null);
			EndDBAccess(result);
		}

		// Executed in the client
		public void DBAccess(DBAccessDelegate methodToInvoke)
		{
			IAsyncResult result = BeginDBAccess(methodToInvoke, null, null);
			EndDBAccess(result);
		}

		// Invoked in a threadpool thread
		private void InvokeDBAccess(DBAccessDelegate methodToInvoke)
		{
			// Invoked directly; a null delegate was already rejected in BeginDBAccess.
			methodToInvoke();
		}

		// Executed in the client
		public void EndDBAccess(IAsyncResult ar)
		{
			DBAccessorAsyncResult result = (DBAccessorAsyncResult) ar;

			// Wait if data project isn't done
			if (!result.IsCompleted)
				result.AsyncWaitHandle.WaitOne();

			if (result.ThrownException != null)
				throw result.ThrownException;
		}

		/// <summary>
		/// Only closes the pool; results already handed out are not completed by this call.
		/// </summary>
		public void CloseThreadPool()
		{
			_threadPool.Close();
		}
	}
}
