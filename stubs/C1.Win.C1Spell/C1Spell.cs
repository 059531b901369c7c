// Stand-in for ComponentOne's spell checker component C1.Win.C1Spell.C1Spell: holds the settings
// VelroRen.exe makes; checks nothing (no spelling engine), so every text counts as correct.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.C1Spell
{
	public enum TypingErrorActionEnum { None, Vista }
	public enum BadWordDialogEnum { Standard, Vista }
	public enum CommonWordCacheEnum { None, All }
	public enum UnderlineStyleEnum { None, Vista }

	public class DialogProperties
	{
		public Font Font { get; set; }
		public Point Location { get; set; }
		public string Title { get; set; }
	}

	public class C1Spell : Component
	{
		private DialogProperties m_DialogProp = new DialogProperties();

		public bool AddBtnVisible { get; set; }
		public BadWordDialogEnum BadWordDialog { get; set; }
		public bool CancelSpelling { get; set; }
		public string CheckWord { get; set; }
		public CommonWordCacheEnum CommonWordCache { get; set; }
		public string[] CustomDictFiles { get; set; }
		public string DialogChangedWord { get; set; }
		public DialogProperties DialogProp { get { return m_DialogProp; } }
		public bool DisplayDefaultOption { get; set; }
		public bool ForceWordToCustomDict { get; set; }
		public bool HasSuggestions { get; set; }
		public bool HelpBtnVisible { get; set; }
		public bool IgnoreAllWord { get; set; }
		public bool IgnoreInMixedCase { get; set; }
		public bool IgnoreInUpperCase { get; set; }
		public bool IgnoreWithNumbers { get; set; }
		public int IntegerTag { get; set; }
		public bool IsOptionSettingFixed { get; set; }
		public string MainDictFile { get; set; }
		public int MaxMenuSuggests { get; set; }
		public string OptionBtnCaption { get; set; }
		public int SelLength { get; set; }
		public int SelStart { get; set; }
		public int StartPosition { get; set; }
		public object Tag { get; set; }
		public TypingErrorActionEnum TypingErrorAction { get; set; }
		public Color UnderlineColor { get; set; }
		public UnderlineStyleEnum UnderlineStyle { get; set; }
		public bool UseFileNameInComb { get; set; }
		public bool UseUIStrings { get; set; }
		public short WhichCustomDict { get; set; }

		/// <summary>Would underline misspelt words as the user types; here nothing is marked.</summary>
		public void CheckTyping(Control control, TypingErrorActionEnum action)
		{
		}

		/// <summary>Would run the spelling dialog over the control's text; returns the number of errors (0).</summary>
		public int CheckControl(Control control)
		{
			return 0;
		}
	}
}
