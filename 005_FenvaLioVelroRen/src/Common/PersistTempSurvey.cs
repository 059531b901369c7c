// Saves a queue's temporary (editor preview) survey as the queue's live survey of the matching
// type, in one database transaction, then makes the queue use the saved survey.
using System;
using System.Data;
using System.Data.SqlClient;

namespace FenvaLio.VelroRen
{
	public class PersistTempSurvey
	{
		private ChatQueue		m_queue;
		private ChatSurveyType	m_liveType;
		private SurveyForm		m_form;
		private string			m_sConnectionString;

		/// <summary>
		/// Only stores its arguments; nothing touches the database until PersistCallback runs.
		/// </summary>
		internal PersistTempSurvey(ChatQueue queue, ChatSurveyType liveType, SurveyForm form, string sConnectionString)
		{
			m_queue = queue;
			m_liveType = liveType;
			m_form = form;
			m_sConnectionString = sConnectionString;
		}

		/// <summary>
		/// Writes the survey (sp_add_queue_survey, which disables the queue's current survey of the
		/// type, then one sp_add_queue_survey_item per item and one sp_add_queue_survey_choice per
		/// check box or radio button of a group, in the form's order), reads the new survey back
		/// with sp_get_queue_survey and commits; the queue then uses it as its live survey.
		/// Nothing is saved if any step fails; the exception goes to the caller.
		/// </summary>
		public void PersistCallback()
		{
			// Declared outside the using block so the read-back tables outlive the connection and
			// can be handed to the queue after the commit.
			DataSet dsLive = new DataSet();

			using (SqlConnection conn = new SqlConnection(m_sConnectionString))
			{
				conn.Open();
				// Every command below sets Transaction = tx, because SqlClient refuses to run a
				// command on a connection with a pending local transaction unless the command is
				// enlisted in it. RepeatableRead keeps the rows this transaction reads locked
				// until it ends.
				SqlTransaction tx = conn.BeginTransaction(IsolationLevel.RepeatableRead);
				try
				{
					// Runs first because its output SurveyID is fixed into cmdItem's @SurveyID, so
					// every item attaches to the new survey.
					int nSurveyID = AddSurvey(conn, tx);

					// One command is reused for every item; AddItem only overwrites the parameter
					// values before each call.
					SqlCommand cmdItem = conn.CreateCommand();
					cmdItem.Transaction = tx;
					cmdItem.CommandType = CommandType.StoredProcedure;
					cmdItem.CommandText = "sp_add_queue_survey_item";
					cmdItem.Parameters.Add("@SurveyID", SqlDbType.Int).Value = nSurveyID;
					cmdItem.Parameters.Add("@FieldType", SqlDbType.Int);
					cmdItem.Parameters.Add("@FieldLabel", SqlDbType.VarChar, 256);
					cmdItem.Parameters.Add("@Required", SqlDbType.Bit);
					cmdItem.Parameters.Add("@PrePopulate", SqlDbType.VarChar, 256);
					cmdItem.Parameters.Add("@ToolTip", SqlDbType.VarChar, 256);
					cmdItem.Parameters.Add("@Sequence", SqlDbType.Int);
					// Read back after each execution to get the new item's ID, which the group
					// choices need for their @SurveyItemID.
					cmdItem.Parameters.Add("@SurveyItemID", SqlDbType.Int).Direction = ParameterDirection.Output;

					SqlCommand cmdChoice = conn.CreateCommand();
					cmdChoice.Transaction = tx;
					cmdChoice.CommandType = CommandType.StoredProcedure;
					cmdChoice.CommandText = "sp_add_queue_survey_choice";
					cmdChoice.Parameters.Add("@SurveyItemID", SqlDbType.Int);
					cmdChoice.Parameters.Add("@IsRadioButton", SqlDbType.Bit);
					cmdChoice.Parameters.Add("@Label", SqlDbType.VarChar, 256);
					cmdChoice.Parameters.Add("@Selected", SqlDbType.Bit);
					cmdChoice.Parameters.Add("@Sequence", SqlDbType.Int);

					// Top-level items are numbered from 0 in form order, whatever their type. For
					// example, a text item, a label and a radio group get 0, 1 and 2, and the
					// group's buttons get their own 0, 1 and so on from nChoice. An item of any
					// type not matched below is skipped and uses no number.
					int nSequence = 0;
					foreach (object item in m_form.SurveyFormItems)
					{
						if (item is SurveyForm.SurveyTextItem)
						{
							SurveyForm.SurveyTextItem txt = (SurveyForm.SurveyTextItem) item;
							AddItem(cmdItem, txt.TypeEnumValue, txt.Label, txt.Required, txt.Value, txt.ToolTip, nSequence++);
						}
						else if (item is SurveyForm.SurveyLabel)
						{
							SurveyForm.SurveyLabel lbl = (SurveyForm.SurveyLabel) item;
							AddItem(cmdItem, lbl.TypeEnumValue, lbl.Value, false, null, null, nSequence++);
						}
						else if (item is SurveyForm.SurveyCheckBox)
						{
							// A lone check box keeps its initial state in PrePopulate
							SurveyForm.SurveyCheckBox chk = (SurveyForm.SurveyCheckBox) item;
							// Stored as one item with no choices; its checked state is written as
							// the text "Selected" or "Not Selected".
							AddItem(cmdItem, chk.TypeEnumValue, chk.Label, false, chk.Checked ? "Selected" : "Not Selected", chk.ToolTip, nSequence++);
						}
						else if (item is SurveyForm.SurveyCheckBoxGroup)
						{
							SurveyForm.SurveyCheckBoxGroup grp = (SurveyForm.SurveyCheckBoxGroup) item;
							// The group item is written first so that its database ID exists
							// before its choices reference it.
							int nItemID = AddItem(cmdItem, grp.TypeEnumValue, grp.GroupLabel, false, null, grp.ToolTip, nSequence++);
							int nChoice = 0;
							foreach (SurveyForm.SurveyCheckBox cb in grp.CheckBoxes)
								AddChoice(cmdChoice, nItemID, false, cb.Label, cb.Checked, nChoice++);
						}
						else if (item is SurveyForm.SurveyRadioButtonGroup)
						{
							SurveyForm.SurveyRadioButtonGroup grp = (SurveyForm.SurveyRadioButtonGroup) item;
							int nItemID = AddItem(cmdItem, grp.TypeEnumValue, grp.GroupLabel, false, null, grp.ToolTip, nSequence++);
							int nChoice = 0;
							foreach (SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton rb in grp.Buttons)
								AddChoice(cmdChoice, nItemID, true, rb.Label, rb.Checked, nChoice++);
						}
					}

					// Read the saved survey back, so the live form carries the new database IDs
					SqlCommand cmdGet = conn.CreateCommand();
					cmdGet.Transaction = tx;
					cmdGet.CommandType = CommandType.StoredProcedure;
					cmdGet.CommandText = "sp_get_queue_survey";
					cmdGet.Parameters.Add("@QueueID", SqlDbType.Int).Value = m_queue.QueueID;
					cmdGet.Parameters.Add("@SurveyType", SqlDbType.Int).Value = (int) m_liveType;
					cmdGet.Parameters.Add("@Enabled", SqlDbType.Bit).Value = true;
					new SqlDataAdapter(cmdGet).Fill(dsLive);
					// A result with any other table count throws. That rolls back the new survey
					// together with all its items and choices.
					if (dsLive.Tables.Count != 4)
						throw new Exception(string.Format("{0} returned {1} tables but should have 4", cmdGet.CommandText, dsLive.Tables.Count));

					// Committed only after the read-back succeeds, so the tables in dsLive match
					// what was saved.
					tx.Commit();
				}
				catch
				{
					// The rollback has its own try so that a rollback failure is only traced; the
					// bare throw below then rethrows the original exception with its stack trace.
					try
					{
						tx.Rollback();
					}
					catch (Exception exRollback)
					{
						System.Diagnostics.Trace.WriteLine("PersistTempSurvey.PersistCallback() - rollback failed: " + exRollback.ToString());
					}
					throw;
				}
			}

			// Runs after the commit and after the connection is disposed; if this call throws, the
			// survey stays saved in the database.
			m_queue.LoadSurveyForm(m_liveType, dsLive, m_queue.Email);
		}

		private int AddSurvey(SqlConnection conn, SqlTransaction tx)
		{
			SqlCommand cmd = conn.CreateCommand();
			cmd.Transaction = tx;
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = "sp_add_queue_survey";
			cmd.Parameters.Add("@QueueID", SqlDbType.Int).Value = m_queue.QueueID;
			cmd.Parameters.Add("@SurveyType", SqlDbType.Int).Value = (int) m_liveType;
			cmd.Parameters.Add("@SurveyID", SqlDbType.Int).Direction = ParameterDirection.Output;
			cmd.Parameters.Add("@ErrMsg", SqlDbType.VarChar, 256).Direction = ParameterDirection.Output;
			cmd.ExecuteNonQuery();

			// The procedure's error text wins over its output ID: a non-null message aborts before
			// @SurveyID is read.
			object oErr = cmd.Parameters["@ErrMsg"].Value;
			if (null != oErr && DBNull.Value != oErr)
				throw new Exception((string) oErr);
			// If @SurveyID comes back as DBNull with no error message, this cast throws, and
			// PersistCallback rolls back.
			return (int) cmd.Parameters["@SurveyID"].Value;
		}

		private static int AddItem(SqlCommand cmd, int nFieldType, string sLabel, bool bRequired, string sPrePopulate, string sToolTip, int nSequence)
		{
			cmd.Parameters["@FieldType"].Value = nFieldType;
			// A missing label is sent as an empty string, never NULL, unlike PrePopulate and
			// ToolTip.
			cmd.Parameters["@FieldLabel"].Value = (null == sLabel) ? "" : sLabel;
			cmd.Parameters["@Required"].Value = bRequired;
			cmd.Parameters["@PrePopulate"].Value = DBValue(sPrePopulate);
			cmd.Parameters["@ToolTip"].Value = DBValue(sToolTip);
			cmd.Parameters["@Sequence"].Value = nSequence;
			cmd.ExecuteNonQuery();
			return (int) cmd.Parameters["@SurveyItemID"].Value;
		}

		private static void AddChoice(SqlCommand cmd, int nSurveyItemID, bool bIsRadioButton, string sLabel, bool bSelected, int nSequence)
		{
			cmd.Parameters["@SurveyItemID"].Value = nSurveyItemID;
			cmd.Parameters["@IsRadioButton"].Value = bIsRadioButton;
			// A missing choice label is likewise sent as an empty string.
			cmd.Parameters["@Label"].Value = (null == sLabel) ? "" : sLabel;
			cmd.Parameters["@Selected"].Value = bSelected;
			cmd.Parameters["@Sequence"].Value = nSequence;
			cmd.ExecuteNonQuery();
		}

		// Empty optional text (PrePopulate, ToolTip) is stored as NULL
		private static object DBValue(string s)
		{
			// Both null and "" become DBNull.Value, while a string of only spaces, such as " ", is
			// kept as text.
			return (null == s || 0 == s.Length) ? (object) DBNull.Value : s;
		}
	}
}
