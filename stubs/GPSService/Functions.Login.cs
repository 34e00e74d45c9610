// Part of the office-server stand-in (see Program.cs): server functions the app calls.
using System.Xml.Linq;

namespace GPSService;

/// <summary>Setup, log-in and the log-out synchronisation (protocol.md §1).</summary>
public static partial class Functions
{
    /// <summary>The registration service's import call: one plain row of 23 cells, or an empty reply
    /// for an unknown customer ID.</summary>
    public static string GetTabletSetupEx(Req r)
    {
        List<string[]> rows = r.Query(@"SELECT server, project, timeout, method, name, colour, logo,
            '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', text_colour FROM customers WHERE code = @p0", r.Raw("ID").Trim());
        return ";;;" + (rows.Count > 0 ? string.Join(":::", rows[0]) : "") + ";;;";
    }

    /// <summary>The service version and the customer name, framed ";;;ver;;;customer;;;" inside.</summary>
    public static string GetVersion(Req r)
    {
        string[] s = r.Query("SELECT version, customer FROM service").First();
        return Reply.Enc(";;;" + s[0] + ";;;" + s[1] + ";;;");
    }

    /// <summary>The one user named (any case) with the permission sets in its SETID list.</summary>
    public static string W8NFCUsersByName(Req r)
    {
        var users = new XElement("USERS");
        List<string[]> rows = r.Query("SELECT id, name, password, password_form, set_ids, employee_id, online FROM users WHERE name = @p0",
            r.Dec("szName").Trim());
        foreach (string[] u in rows)
        {
            string password = u[3] == "hash" ? u[2].Select((c, i) => c * (i + 1)).Sum().ToString() : Crypto.Encrypt(u[2]);
            users.Add(new XElement("USER", new XAttribute("NAME", u[1]), new XAttribute("PASSWORD", password),
                new XAttribute("ID", u[0]), new XAttribute("SETID", u[4]), new XAttribute("DID", u[5]), new XAttribute("Online", u[6])));
            foreach (string[] set in r.Query("SELECT id FROM permission_sets WHERE ',' || @p0 || ',' LIKE '%,' || id || ',%' ORDER BY id", u[4]))
            {
                users.Add(new XElement("SET", new XAttribute("ID", set[0]),
                    new XElement("AREA", r.Query("SELECT area, granted FROM set_areas WHERE set_id = @p0 ORDER BY area", set[0])
                        .Select(a => Permission(a[0], a[1] == "1" ? "true" : "false"))),
                    new XElement("PDA", r.Query("SELECT name, value FROM set_pda WHERE set_id = @p0", set[0])
                        .Select(p => Permission(p[0], p[1])))));
            }
        }
        return Reply.Enc(users.ToString(SaveOptions.DisableFormatting));
    }

    static XElement Permission(string name, string value) =>
        new XElement("PERMISSION", new XAttribute("NAME", name), new XAttribute("VALUE", value));

    /// <summary>The log-out synchronisation: a Sync block of what the off-line screens read, each value
    /// the encrypted payload the on-line call gives: Clients (the areas' service users) and, for each of
    /// them, General, Medical and Contracts.</summary>
    public static string AndroidDataInAreaSync(Req r)
    {
        string clients = Payload(AndroidDataInArea, "szAreas=" + r.Raw("szAreas"), r);
        var entries = new List<string> { clients + ":::Clients" };
        foreach (string line in Crypto.Decrypt(clients).Split(";;;", StringSplitOptions.RemoveEmptyEntries))
        {
            string id = line.Split(":::")[1];
            entries.Add(Payload(WindowsCEGeneralHC, "nID=" + id, r) + ":::General" + id);
            entries.Add(Payload(WindowsCEMedical, "nID=" + id, r) + ":::Medical" + id);
            entries.Add(Payload(SymbianHomeCare, "nID=" + id, r) + ":::Contracts" + id);
        }
        return "Sync;;;" + string.Concat(entries.Select(e => e + ";;;")) + ";;;Sync";
    }

    /// <summary>The encrypted payload (between the ';;;' markers) of another function's reply to the form.</summary>
    static string Payload(Func<Req, string> fn, string body, Req r) =>
        fn(new Req(body + "&nProject=" + r.Raw("nProject"), r.Db)).Split(";;;")[1];
}
