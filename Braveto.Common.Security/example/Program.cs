// A short example of the library: dotnet run --project Braveto.Common.Security/example -- <password> <text>
using System.Text;
using Braveto.Common.Security.Services;

// Both arguments are read by index below, so fewer than two would throw. Exit code 1 marks the
// usage error.
if (args.Length < 2)
{
    Console.WriteLine("Usage: example <password> <text>");
    return 1;
}

(string password, string text) = (args[0], args[1]);

var security = new SecurityProvider();
string encrypted = security.Encrypt(password, text);
// Verify below must get the same password that signed, or it reports false.
string signature = security.Sign(password, text);
Console.WriteLine($"SecurityProvider.Encrypt:  {encrypted}");
Console.WriteLine($"SecurityProvider.Decrypt:  {security.Decrypt(password, encrypted)}");
Console.WriteLine($"SecurityProvider.Hash:     {security.Hash(text)}");
Console.WriteLine($"SecurityProvider.Sign:     {signature}");
Console.WriteLine($"SecurityProvider.Verify:   {security.Verify(password, text, signature)}");

var asymmetric = new AsymmetricSecurityProvider();
// Encrypt and VerifySignature take the public key. Decrypt and SignMessage need the private one.
var (publicKey, privateKey) = asymmetric.GenerateKeyPair();
byte[] message = Encoding.UTF8.GetBytes(text);
var package = asymmetric.Encrypt(message, publicKey);
var messageSignature = asymmetric.SignMessage(message, privateKey);
Console.WriteLine($"AsymmetricSecurityProvider.Encrypt:         {Convert.ToBase64String(package.Value)}");
Console.WriteLine($"AsymmetricSecurityProvider.Decrypt:         {Encoding.UTF8.GetString(asymmetric.Decrypt(package, privateKey))}");
Console.WriteLine($"AsymmetricSecurityProvider.SignMessage:     {Convert.ToBase64String(messageSignature.Value)}");
Console.WriteLine($"AsymmetricSecurityProvider.VerifySignature: {asymmetric.VerifySignature(message, messageSignature, publicKey)}");
return 0;
