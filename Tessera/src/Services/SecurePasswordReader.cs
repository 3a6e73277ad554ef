/*
 * Reads passwords from the console one key at a time without echoing them and wraps the result in
 * SecureBytes. ReadPasswordChars collects masked keys into a fixed buffer, and ReadPassword adds a
 * prompt in front of it. ReadPasswordWithConfirmation checks the policy and a second entry, and
 * the two prompt methods loop over it for a bounded number of attempts. Each SecureBytes rejected
 * along the way is disposed, and the one returned belongs to the caller.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Tessera.Contracts;
using Tessera.Models;

namespace Tessera.Services;

/// <summary>
///     Provides secure password reading functionality.
/// </summary>
internal class SecurePasswordReader : IPasswordReader
{
    /// <inheritdoc cref="SecurePasswordReader" />
    public SecurePasswordReader(IConsole console) { this.console = console; }

    /// <summary>
    ///     Reads a password from the console.
    /// </summary>
    /// <param name="prompt">The prompt to display.</param>
    /// <returns>
    ///     The entered password, or null if entry was cancelled or empty.
    /// </returns>
    public SecureBytes? ReadPassword(string prompt)
    {
        console.Write(prompt);
        // NB: ReadPasswordChars returns null when the user presses Ctrl+C.
        return ReadPasswordChars() is { } chars ? new SecureBytes(chars) : null;
    }

    public SecureBytes? PromptForNewPassword(string title, string prompt, string confirmPrompt, int maxAttempts = DEFAULT_MAX_ATTEMPTS)
    {
        console.WriteLine(title);
        console.WriteLine(PasswordValidator.PolicyDescription);
        console.WriteLine();

        // With the default of three, the user gets three full entry-and-confirm rounds. A
        // maxAttempts of zero or less skips the loop, prints the failure line and returns null at
        // once.
        for (int attempt = 1; attempt <= maxAttempts; attempt++)
        {
            if (ReadPasswordWithConfirmation(prompt, confirmPrompt, out string? errorMessage) is { } password)
                return password;

            console.WriteLine("Error: " + errorMessage!);
            PromptRetry(attempt, maxAttempts);
        }

        console.WriteLine("Failed to set password after maximum attempts.");
        return null;
    }

    public SecureBytes? PromptForPasswordChange(SecureBytes currentPasswordBytes, int maxAttempts = DEFAULT_MAX_ATTEMPTS)
    {
        console.WriteLine();
        console.WriteLine("Password requirements:");
        console.WriteLine(PasswordValidator.PolicyDescription);
        console.WriteLine();

        for (int attempt = 1; attempt <= maxAttempts; attempt++)
        {
            var newPassword = ReadPasswordWithConfirmation("Enter new password: ", "Confirm new password: ", out string? errorMessage);

            if (newPassword == null)
            {
                console.WriteLine("Error: " + errorMessage!);
                PromptRetry(attempt, maxAttempts);
                continue;
            }

            // An entry equal to the current password uses up an attempt, the same as a validation
            // or mismatch error.
            if (!currentPasswordBytes.Equals(newPassword))
                return newPassword;

            newPassword.Dispose();
            console.WriteLine("Error: New password must be different from the current password.");
            PromptRetry(attempt, maxAttempts);
        }

        // Unlike PromptForNewPassword, running out of attempts prints no final message here.
        return null;
    }

    /// <summary>
    /// Every null return sets errorMessage. The policy is checked only on the first entry, so the
    /// confirmation only has to match it.
    /// </summary>
    private SecureBytes? ReadPasswordWithConfirmation(string prompt, string confirmPrompt, out string? errorMessage)
    {
        errorMessage = null;

        var firstPassword = ReadPassword(prompt);
        if (firstPassword == null) { errorMessage = "Password entry was cancelled."; return null; }

        try
        {
            var firstValidationResult = firstPassword.UseValue(PasswordValidator.Validate);
            if (!firstValidationResult.IsValid) { errorMessage = firstValidationResult.ErrorMessage; firstPassword.Dispose(); return null; }

            var secondPassword = ReadPassword(confirmPrompt);
            try
            {
                if (secondPassword == null) { errorMessage = "Password confirmation was cancelled."; firstPassword.Dispose(); return null; }
                // On a match the first entry goes to the caller undisposed, while the finally
                // below still disposes the confirmation copy.
                if (firstPassword.Equals(secondPassword))
                    return firstPassword;

                errorMessage = "Passwords do not match.";
                firstPassword.Dispose();
                return null;
            }
            finally
            {
                secondPassword?.Dispose();
            }
        }
        catch
        {
            firstPassword.Dispose();
            throw;
        }
    }

    private void PromptRetry(int currentAttempt, int maxAttempts)
    {
        // Nothing is printed after the last attempt. With three attempts, failures on attempts 1
        // and 2 print "Attempt 2 of 3:" and "Attempt 3 of 3:".
        if (currentAttempt >= maxAttempts)
            return;

        console.WriteLine($"Attempt {currentAttempt + 1} of {maxAttempts}:");
        console.WriteLine();
    }

    /// <summary>
    /// Reads masked password characters from the console; returns null when cancelled or empty.
    /// </summary>
    private char[]? ReadPasswordChars()
    {
        char[] buffer = new char[BUFFER_SIZE];
        int length = 0;

        try
        {
            while (true)
            {
                KeyPress keyPress = console.ReadKey(true);

                if (IsCancelKey(keyPress))
                {
                    console.WriteLine();
                    ClearChars(buffer, length);
                    return null; // NB: caller treats null as "password entry was cancelled".
                }

                if (keyPress.Key == ConsoleKey.Enter)
                {
                    console.WriteLine();
                    break;
                }

                if (keyPress.Key == ConsoleKey.Backspace)
                {
                    HandleBackspace(ref length);
                    continue;
                }

                // Control characters such as Tab and Escape, and keys with no character, are
                // dropped without echo.
                if (!IsValidCharacter(keyPress))
                    continue;

                // Keys past the 128-character buffer are ignored and get no asterisk, so typing
                // 130 characters keeps only the first 128.
                if (length < BUFFER_SIZE)
                {
                    buffer[length++] = keyPress.KeyChar;
                    console.Write("*");
                }
            }

            // The result is a trimmed copy, so the working buffer can be cleared before returning.
            char[]? result = length == 0 ? null : buffer[..length];
            ClearChars(buffer, length);
            return result;
        }
        catch
        {
            // Clears what was typed before rethrowing if reading the console fails partway.
            ClearChars(buffer, length);
            throw;
        }
    }

    private void HandleBackspace(ref int length)
    {
        // Backspace on an empty entry does nothing, so length never goes negative.
        if (length <= 0)
            return;

        length--;
        console.Write("\b \b");
    }

    private static bool IsCancelKey(KeyPress key) =>
        key is { Key: ConsoleKey.C, Modifiers: ConsoleModifiers.Control };

    private static bool IsValidCharacter(KeyPress key) =>
        key.KeyChar != '\0' && !char.IsControl(key.KeyChar);

    private static void ClearChars(char[] chars, int? length = null)
    {
        length ??= chars.Length;
        for (int i = 0; i < length; i++)
            chars[i] = '\0';
    }

    private readonly IConsole console;
    private const int DEFAULT_MAX_ATTEMPTS = 3;
    private const int BUFFER_SIZE = 128; // allows for unusually long but valid passphrases.
}
