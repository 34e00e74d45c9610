// Part of the office-server stand-in (see Program.cs): server functions the app calls.

namespace GPSService;

/// <summary>Service users: the list by area, general and medical notes, contracts (protocol.md §5.1-§5.4)
/// and the life story (§6).</summary>
public static partial class Functions
{
    /// <summary>The service users of the quoted areas ('North','South' or '','North'), name:::id, by name.</summary>
    public static string AndroidDataInArea(Req r)
    {
        return Reply.Rows(r.Query("SELECT name, DOC_ID FROM TEMPLATE_1005 WHERE area IN (SELECT value FROM json_each(@p0)) ORDER BY name, DOC_ID",
            AreaList(r.Raw("szAreas"))));
    }

    /// <summary>General notes, one line a row: the service user's details and contact, then the notes
    /// kept under each heading other than MEDICAL.</summary>
    public static string WindowsCEGeneralHC(Req r)
    {
        var lines = new List<string>();
        foreach (string[] c in r.Query(@"SELECT name, DORTALIAContact1Address1, DORTALIAContact1Address2, DORTALIAContact1Town,
            DORTALIAContact1County, DORTALIAContact1Postcode, telephone FROM TEMPLATE_1005 WHERE DOC_ID = @p0", r.Raw("nID")))
        {
            lines.Add("SERVICE USER DETAILS");
            lines.Add(c[0]);
            lines.Add(string.Join(", ", c[1..6].Where(a => a != "")));
            lines.Add("Telephone " + c[6]);
        }
        lines.AddRange(ClientNoteLines(r, "heading <> 'MEDICAL'"));
        return Reply.Rows(lines.Select(l => new[] { l }));
    }

    /// <summary>Medical notes, one line a row under the MEDICAL heading.</summary>
    public static string WindowsCEMedical(Req r) =>
        Reply.Rows(ClientNoteLines(r, "heading = 'MEDICAL'").Select(l => new[] { l }));

    /// <summary>The client's notes chosen by the condition, each heading once before its lines.</summary>
    static List<string> ClientNoteLines(Req r, string condition)
    {
        var lines = new List<string>();
        string heading = "";
        foreach (string[] n in r.Query("SELECT heading, line FROM client_notes WHERE client_id = @p0 AND " + condition + " ORDER BY ord", r.Raw("nID")))
        {
            if (n[0] != heading) lines.Add(heading = n[0]);
            lines.Add(n[1]);
        }
        return lines;
    }

    /// <summary>The client's contracted visits, one line each: "Daily 09:00-09:30 Morning call (1 carer)";
    /// an overnight visit (a slot and its next segment) is one line.</summary>
    public static string SymbianHomeCare(Req r) =>
        Reply.Rows(r.Query(@"SELECT 'Daily ' || printf('%02d:%02d-%02d:%02d', s.start_min / 60, s.start_min % 60,
            IFNULL(n.start_min + n.duration, s.start_min + s.duration) / 60 % 24, IFNULL(n.start_min + n.duration, s.start_min + s.duration) % 60)
            || ' ' || s.description || ' (' || s.required || CASE WHEN s.required = 1 THEN ' carer)' ELSE ' carers)' END
            FROM contract_slots s LEFT JOIN contract_slots n ON n.id = s.next_segment AND s.next_segment <> 0
            WHERE s.client_id = @p0 AND s.active_from <= date('now','localtime')
            AND s.id NOT IN (SELECT next_segment FROM contract_slots) ORDER BY s.start_min", r.Raw("nID")));

    /// <summary>Life-story topics, description:::id.</summary>
    public static string AndroidSocialCareItems(Req r) =>
        Reply.Rows(r.Query("SELECT description, id FROM life_story_topics ORDER BY id"));

    /// <summary>One topic's questions with the client's answers, 8 cells a row: topic, section, type,
    /// question id, question, answer, 0, last updated.</summary>
    public static string AndroidSocialCareClientSections(Req r) =>
        Reply.Rows(r.Query(@"SELECT q.topic_id, q.section, q.type, q.id, q.question, IFNULL(a.answer, ''), 0, IFNULL(a.updated, '')
            FROM life_story_questions q LEFT JOIN life_story_answers a ON a.question_id = q.id AND a.client_id = @p0
            WHERE q.topic_id = @p1 ORDER BY q.ord", r.Raw("nID"), r.Raw("nItemID")));

    /// <summary>Stores the answers sent, "questionId:::answer:::user:::yyyy-MM-dd HH:mm:ss;;;" each.</summary>
    public static string AndroidSocialCareSave(Req r)
    {
        int saved = 0;
        foreach (string record in r.Dec("szAnswers").Split(";;;", StringSplitOptions.RemoveEmptyEntries))
        {
            string[] f = record.Split(":::");
            if (f.Length < 4 || !int.TryParse(f[0], out int question)) continue;
            saved += r.Execute("INSERT OR REPLACE INTO life_story_answers VALUES (@p0, @p1, @p2, @p3, @p4)",
                r.Raw("nID"), question, f[1], f[2], f[3]);
        }
        return saved > 0 ? Reply.OK : Reply.Enc("ERROR: nothing saved");
    }
}
