namespace Oblatix.CyveTor.Server.ActiveDirectories;

/// <summary>
/// Which directory server to ask (Server:Ldap section); UsedServer pins the one a lookup uses.
/// </summary>
public class LdapOptions
{
    public LdapOptions()
    {
    }

    public LdapOptions(LdapOptions options)
    {
        Server = options.Server;
        UsedServer = options.UsedServer ?? options.Server;
    }

    public string? Server { get; set; }

    public string? UsedServer { get; set; }
}
