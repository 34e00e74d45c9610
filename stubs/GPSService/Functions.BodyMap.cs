// Part of the office-server stand-in (see Program.cs): server functions the app calls.
namespace GPSService;

/// <summary>The body map: regions, observations and their comments (protocol.md §7).</summary>
public static partial class Functions
{
    /// <summary>The 40 regions, name:::id, in the order the page places them.</summary>
    public static string AndroidBodyMapAreas(Req r) =>
        Reply.Rows(r.Query("SELECT name, id FROM body_map_areas ORDER BY position"));

    /// <summary>The client's observations, text:::area id:::index:::note id.</summary>
    public static string AndroidBodyMapNotes(Req r) =>
        Reply.Rows(r.Query("SELECT text, area_id, idx, id FROM body_map_notes WHERE client_id = @p0 ORDER BY id", r.Raw("nID")));

    /// <summary>The comments on every observation of a region (nNoteID carries the region's id),
    /// text:::user:::date time:::note id, oldest first.</summary>
    public static string AndroidBodyMapCommentsFromItem(Req r) =>
        Reply.Rows(r.Query(@"SELECT c.text, c.user, c.at, c.note_id FROM body_map_comments c JOIN body_map_notes n ON n.id = c.note_id
            WHERE n.area_id = @p0 ORDER BY c.at, c.id", r.Raw("nNoteID")));

    /// <summary>Adds the client's observations sent, "text:::area id:::index;;;" each, by szUser.</summary>
    public static string AndroidBodyMapSaveNotesEx(Req r)
    {
        int saved = 0;
        foreach (string record in r.Dec("szNotes").Split(";;;", StringSplitOptions.RemoveEmptyEntries))
        {
            string[] f = record.Split(":::");
            if (f.Length < 3 || !int.TryParse(f[1], out int area)) continue;
            saved += r.Execute(@"INSERT INTO body_map_notes (client_id, area_id, text, idx, user, created)
                VALUES (@p0, @p1, @p2, @p3, @p4, datetime('now','localtime'))", r.Raw("nID"), area, f[0], f[2], r.Dec("szUser"));
        }
        return saved > 0 ? Reply.OK : Reply.Enc("ERROR: nothing saved");
    }

    /// <summary>Adds the comments sent to observation nID, "text:::user:::yyyy-MM-dd HH:mm:ss;;;" each.</summary>
    public static string AndroidBodyMapSaveComments(Req r)
    {
        if (r.Scalar("SELECT COUNT(*) FROM body_map_notes WHERE id = @p0", r.Raw("nID")) != "1") return Reply.Enc("ERROR: no such note");
        int saved = 0;
        foreach (string record in r.Dec("szComments").Split(";;;", StringSplitOptions.RemoveEmptyEntries))
        {
            string[] f = record.Split(":::");
            if (f.Length < 3) continue;
            saved += r.Execute("INSERT INTO body_map_comments (note_id, text, user, at) VALUES (@p0, @p1, @p2, @p3)", r.Raw("nID"), f[0], f[1], f[2]);
        }
        return saved > 0 ? Reply.OK : Reply.Enc("ERROR: nothing saved");
    }
}
