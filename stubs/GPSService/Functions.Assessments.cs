// Part of the office-server stand-in (see Program.cs): server functions the app calls.
namespace GPSService;

/// <summary>Risk and health assessments (protocol.md §8).</summary>
public static partial class Functions
{
    /// <summary>The risk assessments, name:::id.</summary>
    public static string AndroidRiskAssessmentsWithFilter(Req r) => AssessmentList(r, 0);

    /// <summary>The health assessments, name:::id.</summary>
    public static string AndroidHealthAssessmentsWithFilter(Req r) => AssessmentList(r, 1);

    static string AssessmentList(Req r, int kind) =>
        Reply.Rows(r.Query("SELECT name, id FROM assessments WHERE kind = @p0 ORDER BY id", kind));

    /// <summary>The sections (tabs) of an assessment, title:::item lines:::has comments:::section id.</summary>
    public static string AndroidRAItems(Req r) =>
        Reply.Rows(r.Query("SELECT title, lines, has_comments, id FROM assessment_sections WHERE assessment_id = @p0 ORDER BY ord",
            r.Raw("nEvalID")));

    /// <summary>The client's saved record: a header row 0:::staff:::date:::comment, then section id:::item:::
    /// score:::comment a row; empty when nothing is saved.</summary>
    public static string AndroidRAClientItems(Req r)
    {
        var rows = r.Query("SELECT 0, staff, date, comment FROM assessment_records WHERE client_id = @p0 AND assessment_id = @p1",
            r.Raw("nID"), r.Raw("nEvalID"));
        if (rows.Count > 0)
            rows.AddRange(r.Query(@"SELECT section_id, item, score, comment FROM assessment_record_items
                WHERE client_id = @p0 AND assessment_id = @p1 ORDER BY rowid", r.Raw("nID"), r.Raw("nEvalID")));
        return Reply.Rows(rows);
    }

    /// <summary>The wording of the client's risk assessment, one paragraph a row (szProblem comes URL-encoded).</summary>
    public static string AndroidRAAssessments(Req r) =>
        Reply.Rows(r.Query("SELECT text FROM assessment_wording WHERE client_id = @p0 AND problem = @p1 ORDER BY ord",
            r.Raw("nID"), System.Net.WebUtility.UrlDecode(r.Raw("szProblem"))));

    /// <summary>The four headings of the assessment wording.</summary>
    public static string AndroidRALabels(Req r) =>
        Reply.Rows(r.Query("SELECT label FROM assessment_labels ORDER BY ord"));

    /// <summary>Replaces the client's record of assessment CardRef with the one sent: staff, date, comment
    /// and the items "section id:::item:::score:::comment;;;" each (a resend stores the same again).</summary>
    public static string AndroidRASave(Req r)
    {
        if (!int.TryParse(r.Raw("nID"), out int client) || !int.TryParse(r.Raw("CardRef"), out int eval))
            return Reply.Enc("ERROR: no client or assessment");
        r.Execute("INSERT OR REPLACE INTO assessment_records VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
            client, eval, r.Dec("CardName"), r.Dec("StaffName"), r.Dec("Date"), r.Dec("Comment"));
        r.Execute("DELETE FROM assessment_record_items WHERE client_id = @p0 AND assessment_id = @p1", client, eval);
        foreach (string record in r.Dec("Items").Split(";;;", StringSplitOptions.RemoveEmptyEntries))
        {
            string[] f = record.Split(":::");
            if (f.Length < 4) continue;
            r.Execute("INSERT INTO assessment_record_items VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", client, eval, f[0], f[1], f[2], f[3]);
        }
        return Reply.OK;
    }
}
