using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace JalmeVex
{

/**************************************************************************************************
 *
 *   Class StringLibrary: texts by name and language, from an XML file or text, or from JSON
 *
 *************************************************************************************************/

	[Serializable]
	[XmlRoot("strings")]
	public class StringLibrary
	{
		/// <summary>
		/// The current language of every library.
		/// </summary>
		public static string language = "";

		[XmlElement("string")]
		public List<StringLibraryEntry> entries = new List<StringLibraryEntry>();

		public StringLibrary()
		{
		}

		/// <summary>
		/// Loads the entries from an XML file, or from the XML text itself when isFile is false.
		/// An empty current language becomes the language of the first entry.
		/// </summary>
		public StringLibrary(string src, bool isFile = true)
		{
			var serializer = new XmlSerializer(typeof(StringLibrary));
			using (TextReader reader = isFile ? (TextReader)new StreamReader(src) : new StringReader(src))
			{
				entries = ((StringLibrary)serializer.Deserialize(reader)).entries;
			}
			if (string.IsNullOrEmpty(language) && entries.Count > 0)
				language = entries[0].language;
		}

		/// <summary>
		/// The text of that name in the current language, else defaultValue.
		/// </summary>
		public string get(string name, string defaultValue)
		{
			foreach (var entry in entries)
			{
				if (entry.name == name && entry.language == language)
					return entry.text ?? "";
			}
			return defaultValue;
		}
	}

	[Serializable]
	public class StringLibraryEntry
	{
		[XmlAttribute]
		public string name;
		[XmlAttribute]
		public string language;
		[XmlText]
		public string text;
	}
}
