using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Tessera.Services;

/// <summary>
/// Validates password bytes against the Tessera password complexity policy.
/// </summary>
internal static partial class PasswordValidator
{
    /// <summary>
    /// Checks rules in a fixed order and reports only the first failure: empty, length, letter,
    /// digit, then special character.
    /// </summary>
    public static ValidationResult Validate(byte[] passwordBytes)
    {
        if (passwordBytes.Length == 0)
            return new ValidationResult(false, "Password cannot be empty.");

        // NB: Get the character count without decoding — avoids allocating a managed string that cannot be zeroed.
        int charCount = Encoding.UTF8.GetCharCount(passwordBytes);

        // Length counts UTF-16 chars, so a character outside the BMP counts as two.
        if (charCount < MINIMUM_LENGTH)
            return new ValidationResult(false, $"Password must be at least {MINIMUM_LENGTH} characters long.");

        // NB: Decode to a char[] we own so we can zero it ourselves.
        char[] passwordChars = Encoding.UTF8.GetChars(passwordBytes);
        try
        {
            if (!passwordChars.Any(char.IsLetter))
                return new ValidationResult(false, "Password must contain at least one letter.");

            if (!passwordChars.Any(char.IsDigit))
                return new ValidationResult(false, "Password must contain at least one digit.");

            // Only the ASCII punctuation in the pattern counts as special; other symbols such as
            // non-ASCII punctuation do not.
            if (!passwordChars.Any(c => HasSpecialCharacterPattern().IsMatch(c.ToString())))
                return new ValidationResult(false, "Password must contain at least one special character (!@#$%^&* etc.).");

            return new ValidationResult(true);
        }
        finally
        {
            // Zeroes the decoded chars on every return path, including the early failures inside
            // the try.
            CryptographicOperations.ZeroMemory(MemoryMarshal.AsBytes(passwordChars.AsSpan()));
        }
    }

    public static string PolicyDescription =>
        $"Password must be at least {MINIMUM_LENGTH} characters long and contain "
      + "at least one letter, one digit, and one special character.";

    [GeneratedRegex(@"[!@#$%^&*()_+=\[\]{}|;:'"",.<>?/\\`~-]")]
    private static partial Regex HasSpecialCharacterPattern();

    private const int MINIMUM_LENGTH = 8;
}
