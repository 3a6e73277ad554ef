#pragma warning disable

namespace Braveto.Common.Security.Contracts;

/// <summary>
/// An interface that provides encryption, decryption and other security functions.
/// </summary>
public interface ISecurityProvider
{
    /// <summary>
    /// Generates a sequence of random bytes as an un-sliced payload which can be used in security implementations.
    /// </summary>
    /// <param name="count">Count of bytes</param>
    /// <returns>Random bytes.</returns>
    byte[] GenerateRandomBytes(int count);

    /// <summary>
    /// Encrypts a payload with a password.
    /// </summary>
    /// <param name="password">Password as raw bytes.</param>
    /// <param name="plainText">Plain text.</param>
    /// <returns>IV embedded cipher text.</returns>
    byte[] Encrypt(byte[] password, byte[] plainText);
    
    /// <summary>
    /// Encrypts a payload with a password.
    /// </summary>
    /// <param name="password">Password as a UTF-8 string.</param>
    /// <param name="plainText">Plain text.</param>
    /// <returns>IV embedded cipher text.</returns>
    string Encrypt(string password, string plainText);
    
    /// <summary>
    /// Encrypts a payload with a password.
    /// </summary>
    /// <param name="password">Password as a UTF-8 string.</param>
    /// <param name="plainText">Plain text.</param>
    /// <returns>IV embedded cipher text.</returns>
    string Encrypt64(string password, string plainText);

    /// <summary>
    /// Decrypts a payload with a password.
    /// </summary>
    /// <param name="password">Password as raw bytes.</param>
    /// <param name="buffer">IV embedded cipher payload.</param>
    /// <returns>Plain text.</returns>
    byte[] Decrypt(byte[] password, byte[] buffer);
    
    /// <summary>
    /// Decrypts a payload with a password.
    /// </summary>
    /// <param name="password">Password as a UTF-8 string.</param>
    /// <param name="buffer">IV embedded cipher payload.</param>
    /// <returns>Plain text.</returns>
    string Decrypt(string password, string buffer);

    /// <summary>
    /// Decrypts a payload with a password.
    /// </summary>
    /// <param name="password">Password as a UTF-8 string.</param>
    /// <param name="buffer">IV embedded Base64 encoded cipher payload.</param>
    /// <returns>Plain text.</returns>
    string Decrypt64(string password, string buffer);

    /// <summary>
    /// Computes a hash.
    /// </summary>
    /// <param name="payload">Plain text payload with raw bytes.</param>
    /// <returns>Hash.</returns>
    byte[] Hash(byte[] payload);
    
    /// <summary>
    /// Computes a hash.
    /// </summary>
    /// <param name="payload">Plain text payload.</param>
    /// <returns>Hash.</returns>
    string Hash(string payload);

    /// <summary>
    /// Computes a hash.
    /// </summary>
    /// <param name="payload">Plain text payload.</param>
    /// <returns>Hash.</returns>
    string Hash64(string payload);

    /// <summary>
    /// Computes a message signature.
    /// </summary>
    /// <param name="key">Raw bytes key.</param>
    /// <param name="message">Message as raw bytes.</param>
    /// <returns>Signature.</returns>
    byte[] Sign(byte[] key, byte[] message);
    
    /// <summary>
    /// Computes a message signature.
    /// </summary>
    /// <param name="key">UTF-8 encoded string key.</param>
    /// <param name="message">Message.</param>
    /// <returns>Signature.</returns>
    string Sign(string key, string message);

    /// <summary>
    /// Computes a message signature.
    /// </summary>
    /// <param name="key">UTF-8 encoded string key.</param>
    /// <param name="message">Message.</param>
    /// <returns>Signature.</returns>
    string Sign64(string key, string message);

    /// <summary>
    /// Verifies a message signature.
    /// </summary>
    /// <param name="key">Raw bytes key.</param>
    /// <param name="message">Message as raw bytes.</param>
    /// <param name="signature">Signature as raw bytes.</param>
    /// <returns>True if the signature is verified.</returns>
    bool Verify(byte[] key, byte[] message, byte[] signature);
    
    /// <summary>
    /// Verifies a message signature.
    /// </summary>
    /// <param name="key">UTF-8 encoded string key.</param>
    /// <param name="message">Message.</param>
    /// <param name="signature">Signature.</param>
    /// <returns>True if the signature is verified.</returns>
    bool Verify(string key, string message, string signature);

    /// <summary>
    /// Verifies a message signature.
    /// </summary>
    /// <param name="key">UTF-8 encoded string key.</param>
    /// <param name="message">Message.</param>
    /// <param name="signature">Signature.</param>
    /// <returns>True if the signature is verified.</returns>
    bool Verify64(string key, string message, string signature);
}
