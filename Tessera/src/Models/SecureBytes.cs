/*
 * Keeps a secret as bytes in a pinned array. It wipes the caller's input after copying it and
 * wipes its own copy on Dispose. Callers read the bytes only through UseValue, which throws after
 * disposal, and Equals compares in fixed time.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Tessera.Models;

public sealed class SecureBytes : IDisposable
{
    private readonly byte[] secureValue;
    private bool disposed;

    public SecureBytes(char[] value)
    {
        int byteCount = Encoding.UTF8.GetByteCount(value);
        secureValue = GC.AllocateArray<byte>(byteCount, pinned: true);
        // The char array stays pinned while it is encoded. Afterwards it is zeroed through a byte
        // view, so the caller's characters are wiped as well.
        var gcHandle = GCHandle.Alloc(value, GCHandleType.Pinned);
        try
        {
            Encoding.UTF8.GetBytes(value, secureValue);
        }
        finally
        {
            gcHandle.Free();
        }
        CryptographicOperations.ZeroMemory(MemoryMarshal.AsBytes(value.AsSpan()));
    }

    public SecureBytes(byte[] value)
    {
        secureValue = GC.AllocateArray<byte>(value.Length, pinned: true);
        value.CopyTo(secureValue, 0);
        // The source array is wiped after the copy, so callers must not expect to reuse its
        // contents.
        CryptographicOperations.ZeroMemory(value);
    }

    public void Dispose()
    {
        if (disposed)
            return;

        disposed = true;
        CryptographicOperations.ZeroMemory(secureValue.AsSpan());
    }

    public T UseValue<T>(Func<byte[], T> func)
    {
        ObjectDisposedException.ThrowIf(disposed, this);
        return func(secureValue);
    }

    public bool Equals(SecureBytes other)
    {
        return CryptographicOperations.FixedTimeEquals(secureValue, other.secureValue);
    }
}
