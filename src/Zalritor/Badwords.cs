/*
 * Filters chat and nickname text against regex patterns held on Game, returning the input with a
 * few characters stripped when nothing matches, or a normalized, masked form when a listed word is
 * found.
 */
using System.Text.RegularExpressions;

namespace Zalritor
{
    public static class Badwords
    {
        public static string CleanNickname(this string txt)
        {
            txt = Regex.Replace(txt, @"(~|,|""|'|\n|<|>)", "");
            return Clean(txt);
        }

        public static string Clean(this string txt, string replaceWith = "")
        {
            txt = Regex.Replace(txt, @"(~|\n|<|>)", "");
            string txtClean = Regex.Replace(txt, "[^a-zA-Z0-9 ]", "");
            // Collapses runs of one character to a single copy, so "aaab" becomes "ab".
            txtClean = Regex.Replace(txtClean, @"(.)(?<=\1\1)", "");
            txtClean = Regex.Replace(txtClean, "1", "i");
            txtClean = Regex.Replace(txtClean, "3", "e");
            txtClean = Regex.Replace(txtClean, " ", "");
            txtClean = Regex.Replace(txtClean, "\".", "");

            // A listed word is present exactly when deleting its matches shortens the normalized
            // text.
            if(Regex.Replace(txtClean, Game.badWords, "",RegexOptions.IgnoreCase).Length != txtClean.Length)
            {
                return Regex.Replace(txtClean, Game.badWordsRemovePortion, " "+replaceWith+" ", RegexOptions.IgnoreCase);
            }

            // With no match, the un-normalized text keeps its case, punctuation and spaces.
            return txt;
        }
    }
}
