/*
 * Holds the bytes that EncryptMessage builds (nonce, ciphertext, tag). Record equality compares
 * the array reference, so equal bytes held in separate arrays do not make equal messages.
 */
using System.Diagnostics;
using System.Text;

namespace Braveto.Common.Security.Models;

public readonly record struct EncryptedMessage(byte[] Value)
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly byte[] _value = Value;

    public byte[] Value
    {
        get => _value;
        init => _value = value;
    }

    // ReSharper disable once RedundantOverriddenMember
    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.Append(nameof(EncryptedMessage));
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
        // Appending the array as an object writes its type name, not its bytes, so ToString never
        // shows the contents.
        builder.Append(Value);
        return true;
    }
}
