using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Telratro.ShellIntegration
{
	/// <summary>
	/// An .ini file such as desktop.ini: sections of key=value lines. Section and key names ignore case.
	/// A missing section or key reads as null.
	/// </summary>
	public class IniFile
	{
		private readonly Dictionary<string, Dictionary<string, string>> _sections =
			new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

		public IniFile()
		{
		}

		/// <summary>
		/// Reads the file at path; lines before the first section and lines without '=' are skipped.
		/// </summary>
		public IniFile(string path)
		{
			Dictionary<string, string>? section = null;
			foreach (string rawLine in File.ReadAllLines(path))
			{
				string line = rawLine.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = GetSection(line.Substring(1, line.Length - 2).Trim());
				}
				else if (section != null && line.IndexOf('=') > 0)
				{
					int separator = line.IndexOf('=');
					section[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
				}
			}
		}

		public string? this[string section, string key]
		{
			get
			{
				return _sections.TryGetValue(section, out var values) && values.TryGetValue(key, out var value) ? value : null;
			}
			set
			{
				GetSection(section)[key] = value;
			}
		}

		/// <summary>
		/// Writes UTF-16 with a byte order mark, which Explorer reads in desktop.ini.
		/// </summary>
		public void Save(string path)
		{
			var text = new StringBuilder();
			foreach (var section in _sections)
			{
				text.AppendLine($"[{section.Key}]");
				foreach (var value in section.Value)
				{
					text.AppendLine($"{value.Key}={value.Value}");
				}
			}
			File.WriteAllText(path, text.ToString(), Encoding.Unicode);
		}

		private Dictionary<string, string> GetSection(string name)
		{
			if (!_sections.TryGetValue(name, out var section))
			{
				section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				_sections[name] = section;
			}
			return section;
		}
	}
}
