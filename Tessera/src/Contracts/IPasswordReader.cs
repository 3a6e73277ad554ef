using Tessera.Models;

namespace Tessera.Contracts;

/// <summary>
/// Abstraction over console password input for testability.
/// </summary>
internal interface IPasswordReader
{
    /// <summary>
    /// Reads a password from the console with masked input.
    /// </summary>
    /// <param name="prompt">The prompt to display before reading.</param>
    /// <returns>The password as a <see cref="SecureBytes"/> instance.</returns>
    SecureBytes ReadPassword(string prompt);

    /// <summary>
    /// Prompts for a new password with confirmation, retrying on mismatch.
    /// </summary>
    /// <param name="title">The title to display.</param>
    /// <param name="prompt">The prompt for the first password.</param>
    /// <param name="confirmPrompt">The prompt for confirmation.</param>
    /// <param name="maxAttempts">Maximum number of attempts.</param>
    /// <returns>The confirmed password bytes.</returns>
    SecureBytes PromptForNewPassword(string title, string prompt, string confirmPrompt, int maxAttempts = 3);

    /// <summary>
    /// Prompts the user to change their password by entering the old password and a new password with confirmation.
    /// </summary>
    /// <param name="currentPasswordBytes">The current password as bytes to verify against.</param>
    /// <param name="maxAttempts">Maximum number of attempts for old and new passwords.</param>
    /// <returns>The new confirmed password bytes.</returns>
    SecureBytes PromptForPasswordChange(SecureBytes currentPasswordBytes, int maxAttempts = 3);
}
