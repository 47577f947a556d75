// Stand-in for I2 Localization's LocalizationManager (terms come from a table in data/, not from a LanguageSource asset).
// Term table read by LoadTermTable: UTF-8 text, tab-separated, one row per term. The header row names the languages,
// each as "Name [code]":
//     Term<TAB>English [en]<TAB>German [de]<TAB>...
//     UI/Start<TAB>Start<TAB>Starten<TAB>...
// A cell writes a line break as the two characters \n. Empty lines are skipped; a short row leaves the rest empty.
// The first language is the starting one. An empty cell takes the first language's text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace I2.Loc
{
    public class TermData
    {
        public string Term;
        public string[] Languages;
    }

    public static class LocalizationManager
    {
        static readonly List<string> names = new List<string>(), codes = new List<string>();
        static readonly Dictionary<string, TermData> terms = new Dictionary<string, TermData>();
        static int current;

        // The table is content and stays; a fresh start goes back to the first language.
        static LocalizationManager() { EngineLoop.OnReset += () => current = 0; }

        // Stand-in only: the host loads the term table (format above) from data/.
        public static void LoadTermTable(string path)
        {
            names.Clear(); codes.Clear(); terms.Clear(); current = 0;
            string[] lines = File.ReadAllLines(path);
            string[] header = lines[0].Split('\t');
            for (int i = 1; i < header.Length; i++)
            {
                int open = header[i].IndexOf('[');
                names.Add(header[i].Substring(0, open).Trim());
                codes.Add(header[i].Substring(open + 1, header[i].IndexOf(']') - open - 1).Trim());
            }
            for (int l = 1; l < lines.Length; l++)
            {
                if (lines[l].Length == 0) continue;
                string[] cells = lines[l].Split('\t');
                var data = new TermData { Term = cells[0], Languages = new string[names.Count] };
                for (int i = 0; i < names.Count; i++)
                    data.Languages[i] = i + 1 < cells.Length ? cells[i + 1].Replace("\\n", "\n") : "";
                terms[data.Term] = data;
            }
        }

        public static string CurrentLanguage
        {
            get => current < names.Count ? names[current] : "";
            set => SetLanguage(names.IndexOf(value));
        }

        public static string CurrentLanguageCode
        {
            get => current < codes.Count ? codes[current] : "";
            set => SetLanguage(codes.IndexOf(value));
        }

        // A language not in the table is ignored, as I2 does. A change re-localizes the active Localize components.
        static void SetLanguage(int index)
        {
            if (index < 0 || index == current) return;
            current = index;
            foreach (Localize l in UnityEngine.Object.FindObjectsOfType<Localize>()) l.OnLocalize();
        }

        public static TermData GetTermData(string term) =>
            term != null && terms.TryGetValue(term, out TermData data) ? data : null;

        public static bool TryGetTranslation(string Term, out string Translation)
        {
            TermData data = GetTermData(Term);
            Translation = data == null ? null : data.Languages[current] != "" ? data.Languages[current] : data.Languages[0];
            return data != null;
        }

        // The RTL and parameter options do nothing here: no language in the table is right-to-left and no term has
        // parameters. A term missing from the table translates to the term itself.
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null,
            string overrideLanguage = null, bool allowLocalizedParameters = true) =>
            TryGetTranslation(Term, out string translation) ? translation : Term ?? "";

        // The game's own addition: a text may hold [singular|plural] choices (German needs them, e.g.
        // "<NUMBER> zusätzliche [Einheit|Einheiten]"); each takes its singular form for 1 or -1, its plural form
        // otherwise. Everything else, such as <NUMBER>, is left for the caller to fill in.
        public static string GetCorrectPluralizationOfThisString(string text, int number) =>
            Regex.Replace(text, @"\[([^\[\]|]*)\|([^\[\]|]*)\]", m => m.Groups[Math.Abs(number) == 1 ? 1 : 2].Value);
    }
}
