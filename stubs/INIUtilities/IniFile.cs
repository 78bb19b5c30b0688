// Stand-in for INIUtilities.IniFile, the INI reader that UpdateWizard calls; only the members it
// calls. The parsing is ini-parser's. Sections and keys come back in file order, a missing file,
// section or key gives the default as Windows' profile calls do, and a ';' inside a value stays.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IniParser;
using IniParser.Model;

namespace INIUtilities
{
	public class IniFile
	{
		private readonly IniData data;

		public IniFile(string path)
		{
			data = File.Exists(path) ? new FileIniDataParser().ReadFile(path) : new IniData();
		}

		public string GetString(string sectionName, string keyName, string defaultValue)
		{
			string value = data.Sections.ContainsSection(sectionName) ? data[sectionName][keyName] : null;
			return value ?? defaultValue;
		}

		public short GetInt16(string sectionName, string keyName, short defaultValue)
		{
			short value;
			return short.TryParse(GetString(sectionName, keyName, null), out value) ? value : defaultValue;
		}

		public string[] GetSectionNames()
		{
			return data.Sections.Select(section => section.SectionName).ToArray();
		}

		public string[] GetKeyNames(string sectionName)
		{
			return GetSectionValuesAsList(sectionName).Select(pair => pair.Key).ToArray();
		}

		public List<KeyValuePair<string, string>> GetSectionValuesAsList(string sectionName)
		{
			if (!data.Sections.ContainsSection(sectionName))
			{
				return new List<KeyValuePair<string, string>>();
			}
			return data[sectionName].Select(key => new KeyValuePair<string, string>(key.KeyName, key.Value)).ToList();
		}
	}
}
