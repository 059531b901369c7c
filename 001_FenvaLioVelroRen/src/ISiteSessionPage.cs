// ISiteSessionPage: one page a visitor viewed (what the operator client's page list shows).
namespace FenvaLio.VelroRen
{
	public interface ISiteSessionPage
	{
		string Target { get; }
		string QueryString { get; }
		string PageTitle { get; }
		string Referrer { get; }
		string Cookies { get; }
	}
}
