using System.Text.RegularExpressions;

namespace TaldaRio
{
    /// <summary>
    /// A regular expression written as a wildcard pattern: '*' any text, '?' any character.
    /// </summary>
    public class Wildcard : Regex
    {
        public Wildcard(string pattern, RegexOptions options)
            : base("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", options)
        {
        }
    }
}
