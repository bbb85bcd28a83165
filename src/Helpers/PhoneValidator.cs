/*
 * Accepts only strings made entirely of ASCII digits; null is treated as empty, and the *
 * quantifier lets the empty string pass too.
 */
namespace Infrastructure.Core.Helpers
{
    public static class PhoneValidator
    {
        public static bool IsValid(string phone)
        {
            if (phone == null)
            {
                phone = string.Empty;
            }

            return RegexValidator.IsValid(phone, @"^[0-9]*$");
        }
    }
}
