/*
 * Names an Active Directory domain; record equality compares that name.
 */
namespace Oblatix.CyveTor.Server.ActiveDirectory;

public record ActiveDirectoryDomain(string Name);
