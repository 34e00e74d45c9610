// Part of the office-server stand-in (see Program.cs): server functions the app calls.
namespace GPSService;

/// <summary>Clocking in and out at a visit (protocol.md §2).</summary>
public static partial class Functions
{
    /// <summary>A clocking by the QR code read at the client's door (blank for GPS only, when the client
    /// comes from the rota entry).</summary>
    public static string MultiQRAndLocate(Req r)
    {
        string wand = r.Dec("wandID").Trim();
        string client = wand != ""
            ? r.Scalar("SELECT DOC_ID FROM TEMPLATE_1005 WHERE qr_code = @p0", wand)
            : r.Scalar("SELECT client_id FROM rota_entries WHERE id = @p0", r.DecInt("rotaid"));
        return Clocking(r, wand, client);
    }

    /// <summary>A clocking by GPS for a known client, away from the client's door.</summary>
    public static string MultiLocateWithID(Req r) => Clocking(r, "", r.Dec("clientID").Trim());

    /// <summary>Stores the clocking once: a resend of a held one (same app id, time and direction) is
    /// not stored again.</summary>
    static string Clocking(Req r, string wand, string client)
    {
        r.Execute(@"INSERT INTO clockings (wandtime, wand_id, client_id, unit, direction, latitude, longitude, geotime, appid, rota_id, received)
            SELECT @p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, datetime('now','localtime')
            WHERE NOT EXISTS (SELECT 1 FROM clockings WHERE appid = @p8 AND wandtime = @p0 AND direction = @p4)",
            r.Dec("wandtime"), wand, client, r.Dec("buttonID").Trim(), r.Dec("direction"), r.Dec("latitude").Trim(),
            r.Dec("longitude").Trim(), r.Dec("geotime").Trim(), r.Dec("appid"), r.DecInt("rotaid"));
        return Reply.OK;
    }
}
