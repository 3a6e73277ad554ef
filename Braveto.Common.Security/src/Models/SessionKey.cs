/*
 * Holds a 32-byte symmetric key that is used directly as an AES-256-GCM key. Generate draws it
 * from the system random generator, and the constructor rejects any other length, so keys built
 * through it always fit AesGcm.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;

namespace Braveto.Common.Security.Models;

[SuppressMessage("Design", "IDE0305:Simplify collection initialization")]
public readonly record struct SessionKey
{
    public const int SIZE_BYTES = 32;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly byte[] _value;

    public static SessionKey Generate()
    {
        var value = new byte[SIZE_BYTES];
        RandomNumberGenerator.Fill(value);

        return new SessionKey(value);
    }

    public byte[] Value => _value;

    public SessionKey(byte[] value)
    {
        // For example, a 16-byte array throws ArgumentException here, even though AesGcm would
        // accept it as an AES-128 key.
        if (value.Length != SIZE_BYTES)
        {
            throw new ArgumentException($"Session key must be exactly {SIZE_BYTES} bytes", nameof(value));
        }

        _value = value;
    }

    // ReSharper disable once RedundantOverriddenMember
    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.Append(nameof(SessionKey));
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
        // Prints the array type name, which keeps the key bytes out of logs.
        builder.Append(Value);
        return true;
    }
}
