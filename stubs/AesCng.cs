// Stand-in for Windows CNG's AesCng, compiled into the library off Windows, where the framework's
// AesCng throws PlatformNotSupportedException. The real work is handed to Aes.Create() with the
// same mode, padding, key and IV.
namespace System.Security.Cryptography;

internal sealed class AesCng : Aes
{
    public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[]? rgbIV)
    {
        using Aes aes = CreatePlatformAes();
        return aes.CreateEncryptor(rgbKey, rgbIV);
    }

    public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[]? rgbIV)
    {
        using Aes aes = CreatePlatformAes();
        return aes.CreateDecryptor(rgbKey, rgbIV);
    }

    public override void GenerateKey() => KeyValue = RandomNumberGenerator.GetBytes(KeySizeValue / 8);

    public override void GenerateIV() => IVValue = RandomNumberGenerator.GetBytes(BlockSizeValue / 8);

    private Aes CreatePlatformAes()
    {
        Aes aes = Create();
        aes.Mode = Mode;
        aes.Padding = Padding;
        return aes;
    }
}
