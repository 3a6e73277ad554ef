// Stand-in for Windows DPAPI (System.Security.Cryptography.ProtectedData), compiled into Tessera
// off Windows. ASP.NET Core Data Protection does the real work with keys kept under the user's
// home folder, so only Unprotect, run by the same user, turns what Protect returned back.
using Microsoft.AspNetCore.DataProtection;

namespace System.Security.Cryptography;

internal enum DataProtectionScope
{
    CurrentUser,
}

internal static class ProtectedData
{
    private static readonly IDataProtector PROTECTOR =
        DataProtectionProvider.Create("Tessera").CreateProtector("Tessera.PassphraseCache");

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope) =>
        PROTECTOR.Protect(userData);

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope) =>
        PROTECTOR.Unprotect(encryptedData);
}
