// Resources: images embedded in an assembly, found by file name.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace FenvaLio.VelroRen
{
	public static class Resources
	{
		/// <summary>
		/// A Bitmap of the embedded resource whose manifest name is sFileName or ends with
		/// "." + sFileName (case-insensitive); null when there is none.
		/// </summary>
		public static Image GetImageFromResource(string sFileName, Assembly assembly)
		{
			foreach (string sName in assembly.GetManifestResourceNames())
			{
				if (string.Equals(sName, sFileName, StringComparison.OrdinalIgnoreCase) ||
					sName.EndsWith("." + sFileName, StringComparison.OrdinalIgnoreCase))
				{
					using (Stream stream = assembly.GetManifestResourceStream(sName))
					using (Image image = Image.FromStream(stream))
						return new Bitmap(image);
				}
			}
			return null;
		}
	}
}
