/*
 * Rewrites a built SQL string so that the name right after each FROM or JOIN, in any letter case,
 * is wrapped in caller-given delimiters when TablesToInclude lists it.
 */
using System.Text.RegularExpressions;
using System.Linq;
using System.Text;

namespace TestSyncLibrary.Repository.Extensions
{
    public static class Extensions
    {
        public static string[] TablesToInclude = new[] { "view" };
        public static string ToEnclosedTableString(this StringBuilder stringBuilder, string openClause, string endClause)
        {
            var result = Regex.Replace(stringBuilder.ToString(), @"(?<=from|join)(\s+\w+\b)", match =>
            {
                var parsed = match.ToString().Trim();
                // The name is lowercased before lookup, so entries in TablesToInclude must be
                // lowercase. For example, "from view v" with "[" and "]" gives "from [view]  v",
                // and names that are not listed come back padded as " name ".
                return TablesToInclude.Contains(parsed.ToLower()) ? $" {openClause}{parsed}{endClause} " : " " + parsed + " ";
            }, RegexOptions.IgnoreCase);
            return result;
        }
    } 
}
