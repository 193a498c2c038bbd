// Stand-in for I2 Localization's LocalizationManager: answers translations from the terms its sources hold and keeps
// the chosen language (remembered in PlayerPrefs). Nothing on screen is re-localised: the stand-in draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		const string LanguagePrefsKey = "I2 Language";

		public static List<LanguageSourceData> Sources = new List<LanguageSourceData> { new LanguageSourceData() };

		static string currentLanguage;

		public static string CurrentLanguage
		{
			get
			{
				LanguageSourceData.Language language = GetCurrent();
				return language != null ? language.name : string.Empty;
			}
			set
			{
				LanguageSourceData.Language language = Find(value, false);
				if (language != null)
				{
					SetCurrent(language);
				}
			}
		}

		public static string CurrentLanguageCode
		{
			get
			{
				LanguageSourceData.Language language = GetCurrent();
				return language != null ? language.code : string.Empty;
			}
			set
			{
				LanguageSourceData.Language language = Find(value, true);
				if (language != null)
				{
					SetCurrent(language);
				}
			}
		}

		/// <summary>
		/// A missing term gives null.
		/// </summary>
		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
		{
			// A missing term gives no text.
			TryGetTranslation(Term, out string translation, overrideLanguage);
			return translation ?? "";
		}

		public static bool TryGetTranslation(string Term, out string Translation, string overrideLanguage = null)
		{
			string language = overrideLanguage ?? CurrentLanguage;
			foreach (LanguageSourceData source in Sources)
			{
				if (source.TryGetTranslation(Term, out Translation, language))
				{
					return true;
				}
			}
			Translation = null;
			return false;
		}

		public static List<string> GetAllLanguages(bool SkipDisabled = true)
		{
			var names = new List<string>();
			foreach (LanguageSourceData source in Sources)
			{
				foreach (LanguageSourceData.Language language in source.languages)
				{
					if ((language.enabled || !SkipDisabled) && !names.Contains(language.name))
					{
						names.Add(language.name);
					}
				}
			}
			return names;
		}

		public static List<string> GetAllLanguagesCode(bool allowRegions = true, bool SkipDisabled = true)
		{
			var codes = new List<string>();
			foreach (LanguageSourceData source in Sources)
			{
				foreach (LanguageSourceData.Language language in source.languages)
				{
					if (string.IsNullOrEmpty(language.code) || (!language.enabled && SkipDisabled))
					{
						continue;
					}
					string code = allowRegions ? language.code : language.code.Split('-')[0];
					if (!codes.Contains(code))
					{
						codes.Add(code);
					}
				}
			}
			return codes;
		}

		public static string GetLanguageFromCode(string Code, bool exactMatch = true)
		{
			LanguageSourceData.Language language = Find(Code, true);
			if (language == null && !exactMatch && Code != null)
			{
				language = Find(Code.Split('-')[0], true);
			}
			return language != null ? language.name : null;
		}

		/// <summary>
		/// The device's language by name, as the system culture gives it ("English" when it names none).
		/// </summary>
		public static string GetCurrentDeviceLanguage()
		{
			CultureInfo culture = CultureInfo.CurrentUICulture;
			while (!string.IsNullOrEmpty(culture.Parent.Name))
			{
				culture = culture.Parent;
			}
			return string.IsNullOrEmpty(culture.Name) ? "English" : culture.EnglishName;
		}

		/// <summary>
		/// Re-localises the scene's localised components; the stand-in has none (UI text is set by the game's code).
		/// </summary>
		public static void LocalizeAll(bool Force = false)
		{
		}

		// The language in use: the one chosen before (kept in PlayerPrefs), else the device's, else the first enabled.
		static LanguageSourceData.Language GetCurrent()
		{
			LanguageSourceData.Language language = Find(currentLanguage, false);
			if (language == null && PlayerPrefs.HasKey(LanguagePrefsKey))
			{
				language = Find(PlayerPrefs.GetString(LanguagePrefsKey), false);
			}
			if (language == null)
			{
				language = Find(GetCurrentDeviceLanguage(), false);
			}
			if (language == null)
			{
				foreach (LanguageSourceData source in Sources)
				{
					language = source.languages.Find(l => l.enabled);
					if (language != null)
					{
						break;
					}
				}
			}
			if (language != null)
			{
				currentLanguage = language.name;
			}
			return language;
		}

		static void SetCurrent(LanguageSourceData.Language language)
		{
			currentLanguage = language.name;
			PlayerPrefs.SetString(LanguagePrefsKey, language.name);
		}

		static LanguageSourceData.Language Find(string nameOrCode, bool byCode)
		{
			if (string.IsNullOrEmpty(nameOrCode))
			{
				return null;
			}
			foreach (LanguageSourceData source in Sources)
			{
				int index = byCode ? source.GetLanguageIndexFromCode(nameOrCode) : source.GetLanguageIndex(nameOrCode);
				if (index >= 0)
				{
					return source.languages[index];
				}
			}
			return null;
		}
	}
}
