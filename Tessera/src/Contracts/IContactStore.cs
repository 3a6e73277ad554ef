using Tessera.Models;

namespace Tessera.Contracts;

/// <summary>
/// Abstraction over the contacts file for testability.
/// </summary>
public interface IContactStore
{
    IReadOnlyList<ContactInfo> Contacts { get; }
    void Add(ContactInfo contact);
    bool Remove(Identity identity);
    ContactInfo? Find(Identity identity);
    Task SaveAsync();
}
