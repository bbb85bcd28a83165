namespace Infrastructure.Core.Helpers
{
    public static class EmailValidator
    {
        /// <summary>
        /// Validates E-mail Value.
        /// </summary>
        /// <param name="value">E-mail value to evaluate</param>
        public static bool IsValid(string value)
        {
            // Null is checked as an empty string, which does not match.
            if (value == null)
            {
                value = string.Empty;
            }

            // The range A-z also covers [ \ ] ^ _ and the backtick; the pattern is not anchored,
            // so an address found anywhere in the text matches.
            return RegexValidator.IsValid(value, @"\b[aA-zZ0-9._%+-]+@[aA-zZ0-9.-]+\.[aA-zZ]{2,63}\b");
        }
    }
}
