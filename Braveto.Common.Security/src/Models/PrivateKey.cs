/*
 * Holds a PKCS#8-encoded private key, as GenerateKeyPair exports it and as the ECDH and ECDSA
 * imports read it back. Only emptiness is checked here, so any non-empty bytes are accepted until
 * an import rejects them.
 */
using System.Diagnostics;
using System.Text;

namespace Braveto.Common.Security.Models;

public readonly record struct PrivateKey
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly byte[] _value;

    public byte[] Value => _value;

    public PrivateKey(byte[] value)
    {
        // A null array throws NullReferenceException on this check, and default(PrivateKey) never
        // runs the constructor, so its Value is null.
        if (value.Length == 0)
        {
            throw new ArgumentException("Private key cannot be empty", nameof(value));
        }

        _value = value;
    }

    // Explicit conversion to byte[] for interoperability
    public static explicit operator byte[](PrivateKey key) => key.Value;

    // ReSharper disable once RedundantOverriddenMember
    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.Append(nameof(PrivateKey));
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
