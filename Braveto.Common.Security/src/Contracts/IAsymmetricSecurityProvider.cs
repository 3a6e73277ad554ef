using Braveto.Common.Security.Models;

namespace Braveto.Common.Security.Contracts;

/// <summary>
/// Provides services to perform asymmetric cryptography tasks.
/// </summary>
public interface IAsymmetricSecurityProvider
{
    /// <summary>
    /// Generates a key pair. 
    /// </summary>
    /// <returns>Key pair.</returns>
    (PublicKey Public, PrivateKey Private) GenerateKeyPair();
    
    /// <summary>
    /// Generates a session key.
    /// </summary>
    /// <returns>Session key.</returns>
    SessionKey GenerateSessionKey();

    /// <summary>
    /// Encrypts the pre-generated session key using a public key.
    /// </summary>
    /// <param name="sessionKey">Session key.</param>
    /// <param name="publicKey">Public key.</param>
    /// <returns>Encrypted package.</returns>
    EncryptedKeyPackage EncryptSessionKey(SessionKey sessionKey, PublicKey publicKey);
    
    /// <summary>
    /// Decrypts a session key using a private key.
    /// </summary>
    /// <param name="encryptedKeyPackage">Encrypted package.</param>
    /// <param name="privateKey">Private key.</param>
    /// <returns>Session key.</returns>
    SessionKey DecryptSessionKey(EncryptedKeyPackage encryptedKeyPackage, PrivateKey privateKey);
    
    /// <summary>
    /// Encrypts a message using a session key.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="sessionKey">Session key.</param>
    /// <returns>Encrypted message.</returns>
    EncryptedMessage EncryptMessage(byte[] message, SessionKey sessionKey);
    
    /// <summary>
    /// Decrypts a message using the session key.
    /// </summary>
    /// <param name="encryptedMessage">Encrypted message.</param>
    /// <param name="sessionKey">Session.</param>
    /// <returns>Plain text message.</returns>
    byte[] DecryptMessage(EncryptedMessage encryptedMessage, SessionKey sessionKey);
    
    
    /// <summary>
    /// Encrypts a message using the public key.
    /// </summary>
    /// <param name="message">Payload bytes.</param>
    /// <param name="publicKey">Public key.</param>
    /// <returns>Extended encrypted message package.</returns>
    ExtendedEncryptedMessage Encrypt(byte[] message, PublicKey publicKey);
    
    /// <summary>
    /// Decrypts a payload using the private key.
    /// </summary>
    /// <param name="encryptedPackage">Encrypted message package.</param>
    /// <param name="privateKey">Private key.</param>
    /// <returns>Message bytes.</returns>
    byte[] Decrypt(ExtendedEncryptedMessage encryptedPackage, PrivateKey privateKey);

    /// <summary>
    /// Computes a message signature using the private key.
    /// </summary>
    /// <param name="message">Message bytes.</param>
    /// <param name="privateKey">Private key.</param>
    /// <returns>Signature.</returns>
    Signature SignMessage(byte[] message, PrivateKey privateKey);

    /// <summary>
    /// Verifies a message signature using the public key
    /// </summary>
    /// <param name="message">Message bytes.</param>
    /// <param name="signature">Signature.</param>
    /// <param name="publicKey">Public key.</param>
    /// <returns>True if the signature was valid.</returns>
    bool VerifySignature(byte[] message, Signature signature, PublicKey publicKey);
}
