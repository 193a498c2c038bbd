// Stand-in for I2 Localization's LanguageSourceData: keeps the languages and terms imported from CSV text
// (first row `Key,Type,Desc,<Language [code]>...`) and answers translations from them.
using System;
using System.Collections.Generic;
using System.Text;

namespace I2.Loc
{
	public class LanguageSourceData
	{
		public enum MissingTranslationAction
		{
			Empty,
			Fallback
		}

		public enum eAllowUnloadLanguages
		{
			Never,
			OnlyInDevice,
			EditorAndDevice
		}

		internal class Language
		{
			public string name;
			public string code;
			public bool enabled = true;
		}

		public MissingTranslationAction OnMissingTranslation = MissingTranslationAction.Fallback;
		public eAllowUnloadLanguages _AllowUnloadingLanguages = eAllowUnloadLanguages.Never;

		internal readonly List<Language> languages = new List<Language>();
		// term -> text per language, indexed like languages
		internal readonly Dictionary<string, List<string>> terms = new Dictionary<string, List<string>>();

		/// <summary>
		/// Reads CSV text whose first row names the columns. Replace drops every term and language
		/// held before; Merge keeps them and lets the non-empty cells of the new text win.
		/// Returns an empty string, or the reason the text could not be read.
		/// </summary>
		public string Import_CSV(string Category, string CSVstring, eSpreadsheetUpdateMode UpdateMode = eSpreadsheetUpdateMode.Replace, char Separator = ',')
		{
			List<List<string>> rows;
			try
			{
				rows = ReadCSV(CSVstring ?? string.Empty, Separator);
			}
			catch (FormatException ex)
			{
				return ex.Message;
			}
			if (rows.Count == 0)
			{
				return "Empty CSV";
			}
			List<string> header = rows[0];
			if (header.Count == 0 || !header[0].Trim().Equals("Key", StringComparison.OrdinalIgnoreCase))
			{
				return "Bad Spreadsheet Format: the first column must be 'Key'";
			}

			if (UpdateMode == eSpreadsheetUpdateMode.Replace)
			{
				languages.Clear();
				terms.Clear();
			}

			// column -> language index, -1 for Key/Type/Desc
			int[] columnLanguage = new int[header.Count];
			columnLanguage[0] = -1;
			for (int col = 1; col < header.Count; col++)
			{
				string title = header[col].Trim();
				if (title.Length == 0 || title.Equals("Type", StringComparison.OrdinalIgnoreCase) || title.Equals("Desc", StringComparison.OrdinalIgnoreCase))
				{
					columnLanguage[col] = -1;
					continue;
				}
				SplitLanguageTitle(title, out string name, out string code);
				int index = GetLanguageIndex(name);
				if (index < 0)
				{
					languages.Add(new Language { name = name, code = code });
					index = languages.Count - 1;
					foreach (List<string> texts in terms.Values)
					{
						texts.Add(string.Empty);
					}
				}
				else if (!string.IsNullOrEmpty(code))
				{
					languages[index].code = code;
				}
				columnLanguage[col] = index;
			}

			string prefix = string.IsNullOrEmpty(Category) ? string.Empty : Category + "/";
			for (int r = 1; r < rows.Count; r++)
			{
				List<string> row = rows[r];
				if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
				{
					continue;
				}
				string term = prefix + row[0].Trim();
				if (!terms.TryGetValue(term, out List<string> texts))
				{
					texts = new List<string>(languages.Count);
					for (int i = 0; i < languages.Count; i++)
					{
						texts.Add(string.Empty);
					}
					terms[term] = texts;
				}
				for (int col = 1; col < row.Count && col < columnLanguage.Length; col++)
				{
					int index = columnLanguage[col];
					if (index >= 0 && (UpdateMode == eSpreadsheetUpdateMode.Replace || row[col].Length > 0))
					{
						texts[index] = row[col];
					}
				}
			}
			return string.Empty;
		}

		public void EnableLanguage(string languageName, bool bEnabled)
		{
			int index = GetLanguageIndex(languageName);
			if (index >= 0)
			{
				languages[index].enabled = bEnabled;
			}
		}

		internal int GetLanguageIndex(string languageName)
		{
			for (int i = 0; i < languages.Count; i++)
			{
				if (string.Equals(languages[i].name, languageName, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			return -1;
		}

		internal int GetLanguageIndexFromCode(string code)
		{
			for (int i = 0; i < languages.Count; i++)
			{
				if (string.Equals(languages[i].code, code, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// False when the term is not held. Otherwise the text of the language; when that is empty,
		/// Fallback gives the first other enabled language's text and Empty gives "".
		/// </summary>
		internal bool TryGetTranslation(string term, out string translation, string language)
		{
			translation = null;
			if (term == null || !terms.TryGetValue(term, out List<string> texts))
			{
				return false;
			}
			int index = GetLanguageIndex(language);
			translation = index >= 0 ? texts[index] : string.Empty;
			if (translation.Length == 0 && OnMissingTranslation == MissingTranslationAction.Fallback)
			{
				for (int i = 0; i < languages.Count; i++)
				{
					if (languages[i].enabled && texts[i].Length > 0)
					{
						translation = texts[i];
						break;
					}
				}
			}
			return true;
		}

		// "English [en]" -> English, en; "English" -> English, no code
		static void SplitLanguageTitle(string title, out string name, out string code)
		{
			name = title;
			code = string.Empty;
			int open = title.LastIndexOf('[');
			if (open > 0 && title.EndsWith("]"))
			{
				name = title.Substring(0, open).Trim();
				code = title.Substring(open + 1, title.Length - open - 2).Trim();
			}
		}

		// Rows of fields; a field in double quotes may hold separators, newlines and doubled quotes.
		static List<List<string>> ReadCSV(string text, char separator)
		{
			var rows = new List<List<string>>();
			var row = new List<string>();
			var field = new StringBuilder();
			bool inQuotes = false;
			bool rowHasData = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (inQuotes)
				{
					if (c == '"')
					{
						if (i + 1 < text.Length && text[i + 1] == '"')
						{
							field.Append('"');
							i++;
						}
						else
						{
							inQuotes = false;
						}
					}
					else
					{
						field.Append(c);
					}
					continue;
				}
				if (c == '"')
				{
					inQuotes = true;
					rowHasData = true;
				}
				else if (c == separator)
				{
					row.Add(field.ToString());
					field.Clear();
					rowHasData = true;
				}
				else if (c == '\r' || c == '\n')
				{
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
					{
						i++;
					}
					if (rowHasData || field.Length > 0)
					{
						row.Add(field.ToString());
						rows.Add(row);
					}
					row = new List<string>();
					field.Clear();
					rowHasData = false;
				}
				else
				{
					field.Append(c);
					rowHasData = true;
				}
			}
			if (inQuotes)
			{
				throw new FormatException("CSV ends inside a quoted field");
			}
			if (rowHasData || field.Length > 0)
			{
				row.Add(field.ToString());
				rows.Add(row);
			}
			if (rows.Count > 0 && rows[0].Count > 0 && rows[0][0].Length > 0 && rows[0][0][0] == '\uFEFF')
			{
				rows[0][0] = rows[0][0].Substring(1);
			}
			return rows;
		}
	}
}
