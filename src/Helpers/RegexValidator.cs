/*
 * Tests whether the pattern matches anywhere in the value; anchors in the pattern decide whether
 * the whole value must match.
 */
using System.Text.RegularExpressions;

namespace Infrastructure.Core.Helpers
{
    public static class RegexValidator
    {
        public static bool IsValid(string value, string expression)
        {        
            Regex regex = new Regex(expression);        
            Match m = regex.Match(value);        
            return m.Success;
        }
    }
}
