// Settings file of the system administrator program (SystemAdmin.Custom.config): one <Key>value</Key>
// element per key under the root element. The file name is taken relative to the working directory.
using System.IO;
using System.Xml;

namespace FenvaLio.VelroRen.SystemAdmin
{
	internal static class ConfigFile
	{
		/// <summary>
		/// Returns null when the file or the key is missing.
		/// </summary>
		internal static string ReadFromConfig(string file, string key)
		{
			if(!File.Exists(file))
				return null;

			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			XmlElement element = doc.DocumentElement[key];
			return (null == element)? null : element.InnerText;
		}

		/// <summary>
		/// Creates the file and the key when missing.
		/// </summary>
		internal static void WriteToConfig(string file, string key, string value)
		{
			XmlDocument doc = new XmlDocument();
			if(File.Exists(file))
				doc.Load(file);
			else
				doc.AppendChild(doc.CreateElement("Settings"));

			XmlElement element = doc.DocumentElement[key];
			if(null == element)
				element = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement(key));
			element.InnerText = value;
			doc.Save(file);
		}
	}
}
