/*
 * An Image web control that, on each load, shows itself only when the current request came over a
 * secure connection, hides itself otherwise, and then runs the base load.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace FenvaLio.VelroRen.AgentInterface
{
	[DefaultProperty("Text"), 
		ToolboxData("<{0}:SecureRequestControl runat=server></{0}:SecureRequestControl>")]
	public class SecureRequestControl : System.Web.UI.WebControls.Image
	{
		protected override void OnLoad(System.EventArgs e)
		{
			if(Context.Request.IsSecureConnection)
				Visible = true;
			else
				Visible = false;
			base.OnLoad (e);
		}
	}
}
