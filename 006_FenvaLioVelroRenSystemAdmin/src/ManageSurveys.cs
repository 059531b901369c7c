// Placeholder for the queue survey editor that Queue.ManageSurveysHandler names. No menu opens it:
// the service's survey calls need an operator's session, which the administrator does not have.
using System.Windows.Forms;

namespace FenvaLio.VelroRen.SystemAdmin
{
	public class ManageSurveys : System.Windows.Forms.Form
	{
	}
}
