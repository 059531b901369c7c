// SmartMenuItem: a menu item that carries the object it acts on (an operator, a queue) in its Tag.
using System;
using System.Windows.Forms;

namespace FenvaLio.VelroRen.MachGUI
{
	public class SmartMenuItem : MenuItem
	{
		public SmartMenuItem(string sText, EventHandler onClick, object tag) : base(sText, onClick)
		{
			Tag = tag;
		}
	}
}
