// TvImage: 16x16 image-list indices of the site and chat tree nodes (frmMain's image list order).
namespace FenvaLio.VelroRen.MachGUI
{
	public enum TvImage
	{
		TLEAF = 1,			// all_sites.gif
		SITE_VALID = 2,		// generic_site.gif
		SITE_INVALID = 3,	// disabled_site.gif
		FOLDER = 4			// chat_queue.gif
	}
}
