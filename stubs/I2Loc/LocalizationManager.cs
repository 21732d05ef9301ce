// Stands in for I2 Localization's LocalizationManager: terms from the Resources text asset I2Languages (CSV).
using System;
using System.Collections.Generic;
using System.Text;

namespace I2.Loc
{
    /// <summary>
    /// Resources/I2Languages.csv has the header Key,&lt;language&gt;,... and one term a row; fields
    /// may be quoted ("" for a quote), so they can hold commas and line breaks. It is read once,
    /// on first use. A term without text in the language translates to the term itself.
    /// </summary>
    public static class LocalizationManager
    {
        static List<string> languages;
        static Dictionary<string, string[]> terms;
        static string currentLanguage;
        static readonly List<Localize> localizeComponents = new List<Localize>();

        /// <summary>
        /// Starts as the first language of the CSV ("English" when it has none). Setting a language
        /// the CSV does not have is ignored, as in I2; a change retranslates the enabled Localize
        /// components.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                Load();
                return currentLanguage;
            }
            set
            {
                Load();
                int column = LanguageIndex(value);

                if (column >= 0 && languages[column] != currentLanguage)
                {
                    currentLanguage = languages[column];

                    localizeComponents.RemoveAll(l => l == null);

                    foreach (Localize localize in localizeComponents.ToArray())
                    {
                        localize.OnLocalize();
                    }
                }
            }
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            Load();
            return new List<string>(languages);
        }

        /// <summary>The RTL and parameter options are accepted and not applied.</summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, UnityEngine.GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            Load();
            int column = LanguageIndex(overrideLanguage ?? currentLanguage);
            string[] row;

            if (Term != null && column >= 0 && terms.TryGetValue(Term, out row) && column < row.Length && row[column] != "")
            {
                return row[column];
            }

            return Term;
        }

        internal static void Register(Localize localize)
        {
            if (!localizeComponents.Contains(localize))
            {
                localizeComponents.Add(localize);
            }
        }

        internal static void Unregister(Localize localize)
        {
            localizeComponents.Remove(localize);
        }

        static int LanguageIndex(string language)
        {
            return language == null ? -1 : languages.FindIndex(l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));
        }

        static void Load()
        {
            if (languages != null)
            {
                return;
            }

            languages = new List<string>();
            terms = new Dictionary<string, string[]>();

            UnityEngine.TextAsset asset = UnityEngine.Resources.Load<UnityEngine.TextAsset>("I2Languages");
            List<List<string>> rows = asset != null ? ParseCsv(asset.text ?? "") : new List<List<string>>();

            if (rows.Count > 0)
            {
                for (int i = 1; i < rows[0].Count; i++)
                {
                    languages.Add(rows[0][i].Trim());
                }
            }

            for (int r = 1; r < rows.Count; r++)
            {
                if (rows[r][0] == "")
                {
                    continue;
                }

                string[] texts = new string[languages.Count];

                for (int i = 0; i < texts.Length; i++)
                {
                    texts[i] = i + 1 < rows[r].Count ? rows[r][i + 1] : "";
                }

                terms[rows[r][0]] = texts;
            }

            currentLanguage = languages.Count > 0 ? languages[0] : "English";
        }

        /// <summary>RFC 4180 CSV: rows of fields; blank lines are skipped.</summary>
        static List<List<string>> ParseCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            int i = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0;

            for (; i < text.Length; i++)
            {
                char c = text[i];

                if (quoted)
                {
                    if (c != '"')
                    {
                        field.Append(c);
                    }
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    EndRow(rows, row, field);
                    row = new List<string>();

                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                }
                else
                {
                    field.Append(c);
                }
            }

            EndRow(rows, row, field);
            return rows;
        }

        static void EndRow(List<List<string>> rows, List<string> row, StringBuilder field)
        {
            row.Add(field.ToString());
            field.Clear();

            if (row.Count > 1 || row[0] != "")
            {
                rows.Add(row);
            }
        }
    }
}
