/*
 * Pack builds the content that the encrypt and sign handlers emit, Unpack splits it back for the
 * decrypt and verify handlers, and CheckSignature phrases the verdict line they print.
 */
using System.Buffers.Binary;
using Braveto.Common.Security.Contracts;
using Braveto.Common.Security.Models;
using Tessera.Models;

namespace Tessera.Commands.Message;

/// <summary>
/// The layout of signed content, in the style of AsymmetricSecurityProvider.Encrypt: a 4-byte
/// big-endian signature length, the signature, then the message bytes (length 0 when unsigned).
/// </summary>
internal static class SignedContent
{
    private const int LENGTH_SIZE = 4;

    public static byte[] Pack(byte[] message, Signature? signature)
    {
        // No signature becomes an empty array, so the length field is written as 0.
        byte[] signatureBytes = signature?.Value ?? [];
        // For example, a 10-byte signature and a 5-byte message give 4 + 10 + 5 = 19 bytes, with
        // the message starting at offset 14.
        var combined = new byte[LENGTH_SIZE + signatureBytes.Length + message.Length];
        BinaryPrimitives.WriteInt32BigEndian(combined, signatureBytes.Length);
        signatureBytes.CopyTo(combined, LENGTH_SIZE);
        message.CopyTo(combined, LENGTH_SIZE + signatureBytes.Length);
        return combined;
    }

    public static (byte[] Message, Signature? Signature) Unpack(byte[] content)
    {
        // Content shorter than the length field yields -1, so the check below refuses it.
        int signatureLength = content.Length < LENGTH_SIZE ? -1 : BinaryPrimitives.ReadInt32BigEndian(content);
        // A length with the high bit set reads as negative; a length running past the end is
        // refused too, e.g. 10 bytes of content allow at most 6.
        if (signatureLength < 0 || signatureLength > content.Length - LENGTH_SIZE)
            throw new InvalidOperationException("The input is not a Tessera message.");

        int messageOffset = LENGTH_SIZE + signatureLength;
        // Length 0 is read as unsigned, so an empty signature and no signature look the same.
        Signature? signature = signatureLength == 0 ? null : new Signature(content[LENGTH_SIZE..messageOffset]);
        // The message is whatever follows the signature and may be empty.
        return (content[messageOffset..], signature);
    }

    /// <summary>
    /// Line breaks and spaces in pasted text are ignored by the Base64 decoder.
    /// </summary>
    public static byte[] FromBase64(string text)
    {
        try
        {
            return Convert.FromBase64String(text);
        }
        catch (FormatException)
        {
            // The decoder's FormatException becomes an InvalidOperationException with a message
            // meant for the user.
            throw new InvalidOperationException("The input is not valid Base64 text.");
        }
    }

    /// <summary>
    /// The null case comes first, so VerifySignature runs only when a signature is present; false
    /// from it gives the NOT valid line.
    /// </summary>
    public static string CheckSignature(IAsymmetricSecurityProvider security, byte[] message, Signature? signature, ContactInfo contact) =>
        signature switch
        {
            null => "The message is not signed.",
            { } s when security.VerifySignature(message, s, contact.PublicKey) => $"Signature is valid: signed by '{contact.Identity}'.",
            _ => $"Signature is NOT valid for '{contact.Identity}'.",
        };
}
