/*
 * Holds a directory person's names, title, position, department, manager, phones and address as
 * one immutable record. Every property is an optional string set only at initialization, so any
 * may be null, and two records with equal values compare equal.
 */
namespace Oblatix.CyveTor.Shared.Models.ActiveDirectory;

/// <summary>
/// The directory entry of a person.
/// </summary>
public record ActiveDirectoryUser
{
    public string? CommonName { get; init; }
    public string? DisplayName { get; init; }
    public string? Email { get; init; }
    public string? Firstname { get; init; }
    public string? Middlename { get; init; }
    public string? Lastname { get; init; }
    public string? Title { get; init; }
    public string? FullTitle { get; init; }
    public string? Position { get; init; }
    public string? Department { get; init; }
    public string? Manager { get; init; }
    public string? Phone { get; init; }
    public string? Phone2 { get; init; }
    public string? FullAddress { get; init; }
    public string? City { get; init; }
    public string? Zip { get; init; }
    public string? Country { get; init; }
}
