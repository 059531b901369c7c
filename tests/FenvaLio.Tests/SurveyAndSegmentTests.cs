// Tests of SurveyForm (building, cloning, e-mail, answer tables), ChatSegment formatting and FormatChat.
using System;
using System.Collections;
using System.Data;
using System.Linq;
using FenvaLio.VelroRen;
using Xunit;

namespace FenvaLio.Tests
{
	public class SurveyAndSegmentTests
	{
		// The four result sets of sp_get_queue_survey, renamed as ChatQueue.LoadSurveyForm does
		private static DataSet SurveyDataSet()
		{
			// Each call builds a new DataSet, so edits a test makes to the form's items never
			// reach another test.
			DataSet ds = new DataSet();
			DataTable survey = ds.Tables.Add("Survey");
			survey.Columns.Add("SurveyID", typeof(int));
			survey.Columns.Add("QueueID", typeof(int));
			survey.Columns.Add("SurveyType", typeof(int));
			survey.Columns.Add("Enabled", typeof(bool));
			// Survey 7 is the only survey row, and every item row below points at SurveyID 7.
			survey.Rows.Add(7, 1, 1, true);

			DataTable items = ds.Tables.Add("SurveyItems");
			items.Columns.Add("SurveyItemID", typeof(int));
			items.Columns.Add("SurveyID", typeof(int));
			items.Columns.Add("FieldType", typeof(int));
			items.Columns.Add("FieldLabel", typeof(string));
			items.Columns.Add("Required", typeof(bool));
			items.Columns.Add("PrePopulate", typeof(string));
			items.Columns.Add("ToolTip", typeof(string));
			items.Columns.Add("Sequence", typeof(int));
			// The form orders items by Sequence, not by the order rows are added. The first test's
			// expected type list follows Sequences 1, 2, 3, 4, 6, 7, 8, 9 and skips the non-live
			// 5.
			items.Columns.Add("LiveSurveyItem", typeof(bool));
			// Rows deliberately out of sequence; item 15 is not live
			items.Rows.Add(12, 7, (int)ChatSurveyFieldType.VisitorName, "Your name", true, DBNull.Value, "name", 2, true);
			items.Rows.Add(11, 7, (int)ChatSurveyFieldType.DisplayText, "Welcome", false, DBNull.Value, DBNull.Value, 1, true);
			items.Rows.Add(14, 7, (int)ChatSurveyFieldType.RadioButton, "Product", true, DBNull.Value, DBNull.Value, 4, true);
			// PrePopulate is an empty string here, not null, and Clone_IsDeep expects the text
			// area's untouched Value to read as "".
			items.Rows.Add(13, 7, (int)ChatSurveyFieldType.Paragraph, "Question", false, "", DBNull.Value, 3, true);
			items.Rows.Add(15, 7, (int)ChatSurveyFieldType.String, "Old item", false, DBNull.Value, DBNull.Value, 5, false);
			items.Rows.Add(16, 7, (int)ChatSurveyFieldType.CheckBox, "Interests", false, DBNull.Value, DBNull.Value, 6, true);
			// This CheckBoxItem has no rows in CheckBoxes. It becomes a stand-alone SurveyCheckBox
			// that follows the group in form order.
			items.Rows.Add(17, 7, (int)ChatSurveyFieldType.CheckBoxItem, "Call me back", false, "Selected", DBNull.Value, 7, true);
			items.Rows.Add(18, 7, (int)ChatSurveyFieldType.VisitorEmailAddress, "E-mail", false, DBNull.Value, DBNull.Value, 8, true);
			// A Number item is expected to become a plain SurveyTextBox, the last entry in the
			// first test's type list.
			items.Rows.Add(19, 7, (int)ChatSurveyFieldType.Number, "Order no.", false, DBNull.Value, DBNull.Value, 9, true);

			// Both option tables share one schema. SurveyItemsID links an option to its parent
			// item's SurveyItemID: 14 is the radio group and 16 is the check box group.
			foreach (string name in new string[] { "RadioButtons", "CheckBoxes" })
			{
				DataTable t = ds.Tables.Add(name);
				t.Columns.Add("ItemID", typeof(int));
				t.Columns.Add("SurveyItemsID", typeof(int));
				t.Columns.Add("Label", typeof(string));
				t.Columns.Add("Selected", typeof(bool));
				t.Columns.Add("Sequence", typeof(int));
			}
			// The options are added out of Sequence, yet the tests expect Alpha first and checked.
			// So options are ordered by Sequence, and Selected sets their starting state.
			ds.Tables["RadioButtons"].Rows.Add(102, 14, "Beta", false, 2);
			ds.Tables["RadioButtons"].Rows.Add(101, 14, "Alpha", true, 1);
			// Neither check box starts selected. Later tests check CheckBoxes[1] ("Offers") and
			// expect it to show as the group's answer.
			ds.Tables["CheckBoxes"].Rows.Add(201, 16, "News", false, 1);
			ds.Tables["CheckBoxes"].Rows.Add(202, 16, "Offers", false, 2);
			return ds;
		}

		/// <summary>
		/// Returns the first form item whose runtime type is assignable to T, walking
		/// SurveyFormItems in order, or null if none matches.
		/// </summary>
		private static T Item<T>(SurveyForm form) where T : class
		{
			foreach (object o in form.SurveyFormItems)
				if (o is T) return (T)o;
			return null;
		}

		[Fact]
		public void Form_TakesLiveItemsInSequenceOrder_WithAClassPerFieldType()
		{
			SurveyForm form = new SurveyForm(ChatSurveyType.PreChat, "queue@example.com", SurveyDataSet());

			// There are eight types for nine item rows, because the non-live row is dropped.
			Type[] expected = {
				typeof(SurveyForm.SurveyLabel), typeof(SurveyForm.SurveyVisitorName), typeof(SurveyForm.SurveyTextArea),
				typeof(SurveyForm.SurveyRadioButtonGroup), typeof(SurveyForm.SurveyCheckBoxGroup), typeof(SurveyForm.SurveyCheckBox),
				typeof(SurveyForm.SurveyVisitorEmailAddress), typeof(SurveyForm.SurveyTextBox) };
			// Compares exact runtime types, so a subclass in any position would fail the test.
			Assert.Equal(expected, form.SurveyFormItems.ToArray().Select(o => o.GetType()).ToArray());

			SurveyForm.SurveyRadioButtonGroup radios = Item<SurveyForm.SurveyRadioButtonGroup>(form);
			// Buttons is a non-generic list, so Cast is needed before Select. The order of labels
			// is Sequence order.
			Assert.Equal(new[] { "Alpha", "Beta" }, radios.Buttons.Cast<SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton>().Select(b => b.Label).ToArray());
			Assert.True(((SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton)radios.Buttons[0]).Checked);
			Assert.True(Item<SurveyForm.SurveyCheckBox>(form).Checked);	// PrePopulate "Selected"
		}

		[Fact]
		public void ChatName_IsTheVisitorNameAnswer_OrVisitor()
		{
			SurveyForm form = new SurveyForm(ChatSurveyType.PreChat, SurveyDataSet());
			// With the name field left unanswered, ChatName falls back to "Visitor".
			Assert.Equal("Visitor", form.ChatName);

			// The padded value checks that ChatName trims surrounding white space.
			Item<SurveyForm.SurveyVisitorName>(form).Value = "  Ann Lee ";
			Assert.Equal("Ann Lee", form.ChatName);
		}

		[Fact]
		public void Clone_IsDeep()
		{
			SurveyForm original = new SurveyForm(ChatSurveyType.PreChat, SurveyDataSet());
			SurveyForm copy = original.Clone();

			// Only the copy is edited. The asserts then check that the original's text area, its
			// grouped check box and its radio option all kept their values, so nothing is shared
			// between the two forms.
			Item<SurveyForm.SurveyTextArea>(copy).Value = "changed";
			((SurveyForm.SurveyCheckBox)Item<SurveyForm.SurveyCheckBoxGroup>(copy).CheckBoxes[1]).Checked = true;
			((SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton)Item<SurveyForm.SurveyRadioButtonGroup>(copy).Buttons[0]).Checked = false;

			Assert.Equal("", Item<SurveyForm.SurveyTextArea>(original).Value);
			Assert.False(((SurveyForm.SurveyCheckBox)Item<SurveyForm.SurveyCheckBoxGroup>(original).CheckBoxes[1]).Checked);
			Assert.True(((SurveyForm.SurveyRadioButtonGroup.SurveyRadioButton)Item<SurveyForm.SurveyRadioButtonGroup>(original).Buttons[0]).Checked);
			// The copy keeps the original's survey type.
			Assert.Equal(original.SurveyType, copy.SurveyType);
		}

		[Fact]
		public void ConvertItemsToEmail_ListsTheAnswers()
		{
			SurveyForm form = new SurveyForm(ChatSurveyType.Offline, "queue@example.com", SurveyDataSet());
			Item<SurveyForm.SurveyVisitorName>(form).Value = "Ann";
			// Product is left alone, so its answer stays the option that starts Selected (Alpha).
			Item<SurveyForm.SurveyTextArea>(form).Value = "Where is my order?";
			((SurveyForm.SurveyCheckBox)Item<SurveyForm.SurveyCheckBoxGroup>(form).CheckBoxes[1]).Checked = true;

			string body = form.ConvertItemsToEmail();

			// Each answer appears as "label: value". The radio group gives the checked option's
			// label, and the check box group lists its checked labels. The stand-alone check box
			// reads "Yes" because PrePopulate checked it. The DisplayText label has no line.
			Assert.Contains("Your name: Ann", body);
			Assert.Contains("Question: Where is my order?", body);
			Assert.Contains("Product: Alpha", body);
			Assert.Contains("Interests: Offers", body);
			Assert.Contains("Call me back: Yes", body);
			Assert.DoesNotContain("Welcome", body);
			// The subject includes the visitor's name answer.
			Assert.Contains("Ann", form.EmailSubject);
		}

		[Fact]
		public void LoadChatSurveyItems_GroupsRowsByTypeThenChat_AndEncodesAnswers()
		{
			// These are flattened answer rows of stored chats: one row per answered item or
			// option.
			DataTable dt = new DataTable("ChatSurveys");
			foreach (string c in new[] { "ChatID", "SurveyType", "FieldType" }) dt.Columns.Add(c, typeof(int));
			foreach (string c in new[] { "SurveyItemLabel", "CheckBoxLabel", "RadioButtonLabel", "Data" }) dt.Columns.Add(c, typeof(string));
			// Data holds raw markup, so the table can be checked for HTML encoding of answers.
			dt.Rows.Add(5, 1, (int)ChatSurveyFieldType.String, "Question", null, null, "<b>hi</b>");
			dt.Rows.Add(5, 1, (int)ChatSurveyFieldType.RadioButton, "Product", null, null, null);
			// A radio option's label is in RadioButtonLabel, and Data "selected" marks the chosen
			// one. Beta, with null Data, is expected to be absent from the table.
			dt.Rows.Add(5, 1, (int)ChatSurveyFieldType.RadioButtonItem, null, null, "Alpha", "selected");
			dt.Rows.Add(5, 1, (int)ChatSurveyFieldType.RadioButtonItem, null, null, "Beta", null);
			// Chat 6 uses survey type 3, which gives the result a second top-level key.
			dt.Rows.Add(6, 3, (int)ChatSurveyFieldType.String, "Other", null, null, "x");

			// The result is a Hashtable keyed by survey type. Each value is a Hashtable keyed by
			// ChatID that maps to an ArrayList of that chat's entries.
			Hashtable byType = SurveyForm.LoadChatSurveyItems(dt);
			ArrayList rows = (ArrayList)((Hashtable)byType[ChatSurveyType.PreChat])[5];
			// string.Concat joins the chat's entries into one string, which is passed as the
			// table's inner content.
			string html = SurveyForm.FormatSurveyItemsIntoHtmlTable(ChatSurveyType.PreChat, string.Concat(rows.ToArray()));

			// Two keys, one for each survey type present (1 and 3).
			Assert.Equal(2, byType.Count);
			Assert.Contains("&lt;b&gt;hi&lt;/b&gt;", html);
			Assert.Contains("Alpha", html);
			Assert.DoesNotContain("Beta", html);
			Assert.StartsWith("<table class=\"survey\">", html);
		}

		[Fact]
		public void FormatSegment_WrapsTextInAClassPerFormat_AndEncodesTheSender()
		{
			string op = ChatSegment.FormatSegment("Bob", "Hi<br>there", SegmentFormat.segmentNormal);
			string visitor = ChatSegment.FormatSegment("<Ann>", "hello", SegmentFormat.DeliverToOperator);
			string coach = ChatSegment.FormatSegment("Bob", "psst", SegmentFormat.Markdown_1);

			// The format picks the div class: segmentNormal gives operatorMsg, DeliverToOperator
			// gives visitorMsg and Markdown_1 gives privateMsg. The sender is HTML-encoded and
			// followed by a colon. The message text goes in unencoded, so "Hi<br>there" stays
			// markup.
			Assert.Equal("<div class=\"operatorMsg\"><span class=\"sender\">Bob:</span> Hi<br>there</div>", op);
			Assert.Equal("<div class=\"visitorMsg\"><span class=\"sender\">&lt;Ann&gt;:</span> hello</div>", visitor);
			Assert.StartsWith("<div class=\"privateMsg\">", coach);
			// System segments get no sender span.
			Assert.Equal("<div class=\"systemMsg\">Chat ended</div>", ChatSegment.FormatSystemSegment("Chat ended"));
		}

		private static DataSet StoredChat()
		{
			DataSet ds = new DataSet();
			// The tables are named as DataAdapter.Fill names consecutive result sets: "Table",
			// "Table1", "Table2".
			DataTable chat = ds.Tables.Add("Table");
			chat.Columns.Add("ChatID", typeof(int));
			chat.Columns.Add("ChatName", typeof(string));
			chat.Columns.Add("StartTime", typeof(DateTime));
			chat.Columns.Add("EndTime", typeof(DateTime));
			chat.Columns.Add("SiteName", typeof(string));
			chat.Columns.Add("QueueName", typeof(string));
			chat.Columns.Add("TypeOfChat", typeof(int));
			// EndTime is null, and ForDisplay is still expected to render the header from
			// StartTime (12:00).
			chat.Rows.Add(9, "Ann", new DateTime(2005, 3, 1, 12, 0, 0), DBNull.Value, "Shop", "Sales", 1);

			DataTable segs = ds.Tables.Add("Table1");
			segs.Columns.Add("SegTime", typeof(DateTime));
			segs.Columns.Add("OperatorID", typeof(int));
			segs.Columns.Add("OperatorLogin", typeof(string));
			segs.Columns.Add("Private", typeof(bool));
			segs.Columns.Add("ChatActionID", typeof(int));
			segs.Columns.Add("Text", typeof(string));
			// The visitor's segment has no operator and is not private.
			segs.Rows.Add(new DateTime(2005, 3, 1, 12, 0, 5), DBNull.Value, DBNull.Value, false, 6, "<div>visitor line</div>");
			// The private segment from operator 3 is the one that should disappear when private
			// segments are not requested.
			segs.Rows.Add(new DateTime(2005, 3, 1, 12, 0, 9), 3, "bob", true, 6, "<div>coach line</div>");

			DataTable answers = ds.Tables.Add("Table2");
			answers.Columns.Add("SurveyType", typeof(int));
			answers.Columns.Add("FieldType", typeof(int));
			answers.Columns.Add("Label", typeof(string));
			answers.Columns.Add("Data", typeof(string));
			// The answer rows use survey types 1 and 2. The first ForDisplay test expects the
			// pre-chat heading before the post-chat heading.
			answers.Rows.Add(1, (int)ChatSurveyFieldType.String, "Question", "Where is it?");
			answers.Rows.Add(2, (int)ChatSurveyFieldType.CheckBoxItem, "Happy", "selected");
			return ds;
		}

		[Fact]
		public void ForDisplay_RendersHeaderInLocalTime_SegmentsAndAnswersPerSurveyType()
		{
			// The offset is five hours, and true asks for private segments to be included.
			string html = FormatChat.ForDisplay(TimeSpan.FromHours(5), StoredChat(), true);

			// The header shows StartTime minus the offset, 12:00 − 5h = 07:00. The expected text
			// uses the same DateTime.ToString, so it follows the current culture.
			Assert.Contains(new DateTime(2005, 3, 1, 7, 0, 0).ToString(), html);	// 12:00 UTC - 5h
			Assert.Contains("<div>visitor line</div>", html);
			Assert.Contains("<div>coach line</div>", html);
			Assert.True(html.IndexOf("Pre-chat survey") < html.IndexOf("Post-chat survey"));
			Assert.Contains("Where is it?", html);
		}

		[Fact]
		public void ForDisplay_LeavesOutPrivateSegmentsUnlessAsked()
		{
			// Zero offset, and false leaves private segments out.
			string html = FormatChat.ForDisplay(TimeSpan.Zero, StoredChat(), false);

			Assert.Contains("visitor line", html);
			Assert.DoesNotContain("coach line", html);
		}
	}
}
