// ConfigFile: the clients' key/value settings file, an XML document with one <Key>value</Key> element
// per key under the root (VelroRen.Custom.config of 001, SystemAdmin.Custom.config of 006).
using System.IO;
using System.Xml;

namespace FenvaLio.VelroRen
{
	public static class ConfigFile
	{
		private static readonly object s_Lock = new object();

		public static bool ConfigFileExists(string sFile)
		{
			return File.Exists(sFile);
		}

		/// <summary>The key's text, or null when the file or the key is missing.</summary>
		public static string ReadFromConfig(string sFile, string sKey)
		{
			lock (s_Lock)
			{
				if (!File.Exists(sFile))
					return null;
				XmlDocument doc = new XmlDocument();
				doc.Load(sFile);
				XmlElement element = (null == doc.DocumentElement) ? null : doc.DocumentElement[sKey];
				return (null == element) ? null : element.InnerText;
			}
		}

		/// <summary>Sets the key (adding it, and the file with a root "configuration", when missing).</summary>
		public static void WriteToConfig(string sFile, string sKey, string sValue)
		{
			lock (s_Lock)
			{
				XmlDocument doc = new XmlDocument();
				if (File.Exists(sFile))
					doc.Load(sFile);
				else
					doc.AppendChild(doc.CreateElement("configuration"));
				XmlElement element = doc.DocumentElement[sKey];
				if (null == element)
					element = (XmlElement) doc.DocumentElement.AppendChild(doc.CreateElement(sKey));
				element.InnerText = (null == sValue) ? "" : sValue;
				doc.Save(sFile);
			}
		}
	}
}
