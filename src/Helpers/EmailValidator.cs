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

            // The whole value must be the address.
            return RegexValidator.IsValid(value, @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,63}$");
        }
    }
}
