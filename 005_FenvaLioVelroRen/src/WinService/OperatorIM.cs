/*
 * Gathers the chat segments of one instant-message session between two client GUIs and writes them
 * to the database. AddSegment keeps each segment in arrival order and passes it to both GUIs; a
 * Stop segment then calls Persist. Persist inserts a session row through one stored procedure,
 * reads back a database-assigned ID, and inserts every segment under that ID through a second
 * procedure. An error message from either procedure, or a missing ID, ends the write early, and
 * every exception inside Persist is only traced, so Persist does not throw.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Diagnostics;

namespace FenvaLio.VelroRen.WinService
{
	/// <summary>
	/// Class to handle the collection of the chat manager info that is
	/// to be persisted to the database.
	/// </summary>
	public class OperatorIM
	{
		/// <summary>
		/// In-memory session ID given by the caller, distinct from the database ID that Persist
		/// gets back; it only appears in the trace and the IMID property.
		/// </summary>
		int m_nIMID;
		ClientGui m_guiFrom;
		ClientGui m_guiTo;
		/// <summary>
		/// Arrival order matters: Persist uses the first and last entries as the session's start
		/// and end times.
		/// </summary>
		ArrayList m_arSegments = new ArrayList();

		/// <summary>
		/// CTOR
		/// </summary>
		public OperatorIM(int nIMID, ClientGui guiFrom, ClientGui guiTo)
		{
			m_nIMID = nIMID;
			m_guiFrom = guiFrom;
			m_guiTo = guiTo;
		}

		/// <summary>
		/// Called to add an IM segment to the IM Session
		/// </summary>
		public void AddSegment(ChatSegment seg)
		{
			m_arSegments.Add(seg); 
			// Both GUIs receive the segment before any persistence happens.
			From.AddIMSegment(seg);
			To.AddIMSegment(seg);

			// The Stop segment is already in the list, so it is written too and its timestamp
			// becomes the session end time.
			if (SegmentAction.Stop == seg.SegmentAction)
				Persist();
		}

		/// <summary>
		/// Called to persist the segments of the IM session to the database
		/// </summary>
		public void Persist()
		{
			// An empty session writes nothing; without this check, reading index 0 below would
			// fail.
			if (0 < m_arSegments.Count)
			{
                try
                {
                    SqlCommand cmd = new SqlCommand("sp_add_operator_im");
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlParameterCollection paramCollection = cmd.Parameters;
                    SqlParameter paramOpFrom = paramCollection.Add("@OpFromID",SqlDbType.Int);
                    SqlParameter paramOpTo = paramCollection.Add("@OpToID",SqlDbType.Int);
                    SqlParameter paramStartTime = paramCollection.Add("@StartTime",SqlDbType.DateTime);
                    SqlParameter paramEndTime = paramCollection.Add("@EndTime",SqlDbType.DateTime);
                    SqlParameter paramTypeOfChat = paramCollection.Add("@TypeOfChat",SqlDbType.Int);
                    SqlParameter paramIMID = paramCollection.Add("@IMID",SqlDbType.Int);
                    SqlParameter paramErrMsg = paramCollection.Add("@ErrMsg",SqlDbType.VarChar,256);
                    // Both GUIs must have a logged-in operator here, or the catch below traces the
                    // failure and nothing is written.
                    paramOpFrom.Value = m_guiFrom.LoggedInOperator.OperatorID;
                    paramOpTo.Value = m_guiTo.LoggedInOperator.OperatorID;
                    paramTypeOfChat.Value = (int)ChatType.IM;

                    // get begin & end time of session from first and last IM segments
                    ChatSegment segStart = m_arSegments[0] as ChatSegment;
                    ChatSegment segEnd = m_arSegments[m_arSegments.Count-1] as ChatSegment;
                    paramStartTime.Value = segStart.Timestamp;
                    paramEndTime.Value = segEnd.Timestamp;
                    paramIMID.Direction = ParameterDirection.Output;
                    paramErrMsg.Direction = ParameterDirection.Output;

                    Svc.DataBaseAccessor.ExecuteNonQuery(cmd, true, IsolationLevel.RepeatableRead);

                    // error 
                    object paramVal = paramErrMsg.Value;
                    // The procedure reports failure through a non-null @ErrMsg; throwing here
                    // skips the segment inserts and lands in the catch.
                    if (System.DBNull.Value != paramVal)
                    {
                        throw new Exception((string)paramVal);
                    }

                    // retrieve the db unique IMID
                    object imID = paramIMID.Value;
                    // Without a database ID the segments have no session row to reference, so the
                    // write stops.
                    if (System.DBNull.Value == imID)
                    {
                        throw new Exception("ERROR: Unable to persist IM Session");
                    }

                    // insert each segment of the IM
                    cmd = new SqlCommand("sp_add_operator_im_segment");
                    cmd.CommandType = CommandType.StoredProcedure;
                    paramCollection = cmd.Parameters;
                    paramIMID = paramCollection.Add("@IMID",SqlDbType.Int);
                    paramOpFrom = paramCollection.Add("@OpFromID",SqlDbType.Int);
                    paramOpTo = paramCollection.Add("@OpToID",SqlDbType.Int);
                    SqlParameter paramTime = paramCollection.Add("@Timestamp",SqlDbType.DateTime);
                    SqlParameter paramChatAction = paramCollection.Add("@ChatAction",SqlDbType.Int);
                    SqlParameter paramText = paramCollection.Add("@Text",SqlDbType.VarChar,1024);
                    paramErrMsg = paramCollection.Add("@ErrMsg",SqlDbType.VarChar,256);

                    // The parameters are created once, and their values are overwritten for each
                    // segment; the session ID stays the same for all of them.
                    paramIMID.Value = (int)imID;
                    paramErrMsg.Direction = ParameterDirection.Output;

                    IEnumerator enumerator = m_arSegments.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        ChatSegment seg = enumerator.Current as ChatSegment;
                        // copy segment params to command
                        paramOpFrom.Value = seg.OperatorID;
                        paramOpTo.Value = seg.TargetOperatorID;
                        paramTime.Value = seg.Timestamp;
                        paramChatAction.Value = (int)seg.SegmentAction;
                        paramText.Value = seg.HtmlText;

                        Svc.DataBaseAccessor.ExecuteNonQuery(cmd, true, IsolationLevel.RepeatableRead);

                        // error 
                        paramVal = paramErrMsg.Value;
                        // An error on one segment skips all remaining segments.
                        if (System.DBNull.Value != paramVal)
                        {
                            throw new Exception((string)paramVal);
                        }
                    }
                    Trace.WriteLine("OperatorIM.Persist() - Persisted IM session (ID: " + m_nIMID + ") on db ID: " + (int)imID);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.ToString());
                }
			}
		}

		/// <summary>
		/// Accessor for the IMId property
		/// </summary>
		public int IMID
		{
			get { return m_nIMID; }
		}

		/// <summary>
		/// Accessor for the operator from
		/// </summary>
		public ClientGui From
		{
			get { return m_guiFrom; }
		}

		/// <summary>
		/// Accessor for the operator to
		/// </summary>
		public ClientGui To
		{
			get { return m_guiTo; }
		}

		/// <summary>
		/// Accessor for the Segments
		/// </summary>
		public ArrayList Segments
		{
			// Returns the live list, so changes made through it alter what Persist writes.
			get { return m_arSegments; }
		}
	}  // End class OperatorIM
}
