/*
 * Holds a SubjectPublicKeyInfo-encoded EC public key and refuses construction unless the bytes
 * import into ECDiffieHellman. The implicit byte[] conversion lets a key pass straight into
 * byte-array APIs, while record equality still compares array references.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;

namespace Braveto.Common.Security.Models;

[SuppressMessage("Design", "IDE0305:Simplify collection initialization")]
public readonly record struct PublicKey
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly byte[] _value;

    public byte[] Value => _value;

    public PublicKey(byte[] value)
    {
        if (value.Length == 0)
        {
            throw new ArgumentException("Public key cannot be empty", nameof(value));
        }

        // Validate that this is a valid SPKI format
        if (!IsValidPublicKey(value))
        {
            throw new ArgumentException("Invalid public key format", nameof(value));
        }

        _value = value;
    }

    public static implicit operator byte[](PublicKey key) => key.Value;

    // Validate that the byte array is a valid ECDiffieHellman public key
    private static bool IsValidPublicKey(byte[] keyData)
    {
        // A cheap length filter runs before the import; a P-256 key exported by GenerateKeyPair is
        // 91 bytes, so it clears this bound.
        if (keyData.Length < 64)
        {
            return false;
        }

        // Try to import it as a public key
        try
        {
            using var ecdh = ECDiffieHellman.Create();
            // No particular curve is required here. Only CryptographicException maps to false; any
            // other exception type propagates out of the constructor.
            ecdh.ImportSubjectPublicKeyInfo(keyData, out _);
            return true;
        }
        catch(CryptographicException)
        {
            return false;
        }
    }

    // ReSharper disable once RedundantOverriddenMember
    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.Append(nameof(PublicKey));
        sb.Append(" { ");

        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }

        sb.Append('}');

        return sb.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Value = ");
        builder.Append(Value);
        return true;
    }
}
