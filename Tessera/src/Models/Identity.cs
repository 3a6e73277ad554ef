/*
 * Wraps a name as an identity whose equality and hash code ignore case ordinally, so "ABC" and
 * "abc" are equal. Strings convert to it implicitly.
 */
using System.Diagnostics.CodeAnalysis;

namespace Tessera.Models;

public readonly record struct Identity(string Name) : IEquatable<Identity>
{
    public bool Equals(Identity other)
    {
        return string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
    }

    public override int GetHashCode()
        => string.GetHashCode(Name, StringComparison.OrdinalIgnoreCase);

    public override string ToString() => Name;

    public static implicit operator Identity(string name) => new(name);
}
