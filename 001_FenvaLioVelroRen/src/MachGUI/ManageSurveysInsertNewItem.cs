// ManageSurveysInsertNewItem: the survey editor's dialog that adds one survey field (its type, where it
// goes, its label and settings) or edits the settings of an existing one.
using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	public class ManageSurveysInsertNewItem : Form
	{
		public enum NewItemInsertType { Top, Bottom, AboveSelected, AddChild }

		/// <summary>Field types that stand on their own in a survey.</summary>
		private static readonly ChatSurveyFieldType[] TOP_LEVEL_TYPES = {
			ChatSurveyFieldType.String, ChatSurveyFieldType.Number, ChatSurveyFieldType.Paragraph,
			ChatSurveyFieldType.DisplayText, ChatSurveyFieldType.RichText, ChatSurveyFieldType.CheckBoxItem,
			ChatSurveyFieldType.CheckBox, ChatSurveyFieldType.RadioButton };

		private ComboBox m_cboInsert = new ComboBox();
		private ComboBox m_cboType = new ComboBox();
		private TextBox m_txtLabel = new TextBox();
		private TextBox m_txtDefaultValue = new TextBox();
		private CheckBox m_chkRequired = new CheckBox();
		private TextBox m_txtToolTip = new TextBox();
		private CheckBox m_chkChecked = new CheckBox();
		private ChatSurveyFieldType m_ChildType = ChatSurveyFieldType.None;
		private bool m_bSubItemContext;
		private bool m_bEditMode;

		/// <summary>
		/// selectedType: the type of the selected field (the member type, CheckBoxItem or
		/// RadioButtonItem, when bIsSubItem), 0 when none is selected. In edit mode the field keeps
		/// that type and the caller fills the CreatedItem* values before ShowDialog.
		/// </summary>
		public ManageSurveysInsertNewItem(ChatSurveyFieldType selectedType, bool bIsSubItem, bool bEditMode)
		{
			m_bSubItemContext = bIsSubItem;
			m_bEditMode = bEditMode;
			if (ChatSurveyFieldType.CheckBox == selectedType || (bIsSubItem && ChatSurveyFieldType.CheckBoxItem == selectedType))
				m_ChildType = ChatSurveyFieldType.CheckBoxItem;
			else if (ChatSurveyFieldType.RadioButton == selectedType || ChatSurveyFieldType.RadioButtonItem == selectedType)
				m_ChildType = ChatSurveyFieldType.RadioButtonItem;
			CreatedItemType = selectedType;
			IsCreatedItemSubItem = bIsSubItem;

			DialogHelper.Init(this, bEditMode ? "Edit survey item" : "New survey item", 420, 8);
			m_cboInsert.DropDownStyle = m_cboType.DropDownStyle = ComboBoxStyle.DropDownList;
			DialogHelper.AddRow(this, "Insert:", 0, m_cboInsert);
			DialogHelper.AddRow(this, "Type:", 1, m_cboType);
			DialogHelper.AddRow(this, "Label:", 2, m_txtLabel);
			DialogHelper.AddRow(this, "Default value:", 3, m_txtDefaultValue);
			DialogHelper.AddRow(this, "Tool tip:", 4, m_txtToolTip);
			DialogHelper.AddRow(this, "Required:", 5, m_chkRequired);
			DialogHelper.AddRow(this, "Selected:", 6, m_chkChecked);
			DialogHelper.AddOkCancel(this, 7).Click += new EventHandler(OnOK);

			if (bEditMode)
				m_cboInsert.Enabled = false;
			else
			{
				m_cboInsert.Items.Add(NewItemInsertType.Top);
				m_cboInsert.Items.Add(NewItemInsertType.Bottom);
				if (ChatSurveyFieldType.None != selectedType)
					m_cboInsert.Items.Add(NewItemInsertType.AboveSelected);
				if (ChatSurveyFieldType.None != m_ChildType)
					m_cboInsert.Items.Add(NewItemInsertType.AddChild);
				m_cboInsert.SelectedIndexChanged += new EventHandler(OnInsertChanged);
			}
			m_cboType.SelectedIndexChanged += new EventHandler(OnTypeChanged);
		}

		public ChatSurveyFieldType CreatedItemType { get; set; }
		public NewItemInsertType CreatedItemInsertType { get; set; }
		public bool IsCreatedItemSubItem { get; set; }
		public string CreatedItemStandardLabel { get; set; }
		public string CreatedItemStandardDefaultValue { get; set; }
		public bool CreatedItemStandardRequired { get; set; }
		public string CreatedItemStandardToolTip { get; set; }
		public bool CreatedItemStandardChecked { get; set; }
		public string CreatedItemCheckBoxLabel { get; set; }
		public bool CreatedItemCheckBoxChecked { get; set; }
		public string CreatedItemRadioButtonLabel { get; set; }
		public bool CreatedItemRadioButtonChecked { get; set; }

		/// <summary>Shows the values the caller set (edit mode) or the first choices (new item).</summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (m_bEditMode)
			{
				m_cboType.Items.Add(CreatedItemType);
				m_cboType.SelectedIndex = 0;
				m_cboType.Enabled = false;
				m_txtLabel.Text = CreatedItemStandardLabel ?? CreatedItemCheckBoxLabel ?? CreatedItemRadioButtonLabel ?? "";
				m_txtDefaultValue.Text = CreatedItemStandardDefaultValue ?? "";
				m_txtToolTip.Text = CreatedItemStandardToolTip ?? "";
				m_chkRequired.Checked = CreatedItemStandardRequired;
				m_chkChecked.Checked = CreatedItemStandardChecked || CreatedItemCheckBoxChecked || CreatedItemRadioButtonChecked;
			}
			else
				m_cboInsert.SelectedIndex = m_cboInsert.Items.IndexOf(NewItemInsertType.Bottom);
		}

		/// <summary>A member of a check box or radio button group is created by AddChild, or above a selected member.</summary>
		private bool InsertsMember
		{
			get
			{
				object insert = m_cboInsert.SelectedItem;
				return (insert is NewItemInsertType) && (NewItemInsertType.AddChild == (NewItemInsertType) insert ||
					(m_bSubItemContext && NewItemInsertType.AboveSelected == (NewItemInsertType) insert));
			}
		}

		private void OnInsertChanged(object sender, EventArgs e)
		{
			m_cboType.Items.Clear();
			if (InsertsMember)
				m_cboType.Items.Add(m_ChildType);
			else
				foreach (ChatSurveyFieldType type in TOP_LEVEL_TYPES)
					m_cboType.Items.Add(type);
			m_cboType.SelectedIndex = 0;
			m_cboType.Enabled = !InsertsMember;
		}

		/// <summary>Only the settings that the chosen type has can be entered.</summary>
		private void OnTypeChanged(object sender, EventArgs e)
		{
			ChatSurveyFieldType type = (ChatSurveyFieldType) m_cboType.SelectedItem;
			bool bMember = m_bEditMode ? IsCreatedItemSubItem : InsertsMember;
			bool bInput = ChatSurveyFieldType.String == type || ChatSurveyFieldType.Number == type ||
				ChatSurveyFieldType.Paragraph == type || ChatSurveyFieldType.RichText == type;
			m_txtDefaultValue.Enabled = bInput;
			m_chkRequired.Enabled = bInput || ChatSurveyFieldType.CheckBox == type || ChatSurveyFieldType.RadioButton == type;
			m_txtToolTip.Enabled = !bMember;
			m_chkChecked.Enabled = ChatSurveyFieldType.CheckBoxItem == type || ChatSurveyFieldType.RadioButtonItem == type;
		}

		/// <summary>The label and the selected state go to every value of their kind; the caller reads those of its type.</summary>
		private void OnOK(object sender, EventArgs e)
		{
			if (!m_bEditMode)
			{
				CreatedItemInsertType = (NewItemInsertType) m_cboInsert.SelectedItem;
				CreatedItemType = (ChatSurveyFieldType) m_cboType.SelectedItem;
				IsCreatedItemSubItem = InsertsMember;
			}
			CreatedItemStandardLabel = CreatedItemCheckBoxLabel = CreatedItemRadioButtonLabel = m_txtLabel.Text;
			CreatedItemStandardChecked = CreatedItemCheckBoxChecked = CreatedItemRadioButtonChecked = m_chkChecked.Checked;
			CreatedItemStandardDefaultValue = m_txtDefaultValue.Text;
			CreatedItemStandardRequired = m_chkRequired.Checked;
			CreatedItemStandardToolTip = m_txtToolTip.Text;
		}
	}
}
