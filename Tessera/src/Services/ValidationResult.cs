/*
 * Carries a pass or fail flag and an optional failure message.
 */
namespace Tessera.Services;

internal record ValidationResult(bool IsValid, string? ErrorMessage = null);
