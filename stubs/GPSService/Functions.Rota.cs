// Part of the office-server stand-in (see Program.cs): server functions the app calls.
namespace GPSService;

/// <summary>My Rota, a visit's notes and its daily tasks (protocol.md §3).</summary>
public static partial class Functions
{
    /// <summary>The carer's visits from..to, 9 cells a row: id, dd/MM/yy, start, end, sub area (or
    /// "Cancelled"), client, client id, lock flag, pay rate (left out by a service version up to 1024).</summary>
    public static string AndroidRotaFromTo(Req r) =>
        Reply.Rows(r.Query(@"SELECT e.id, strftime('%d/%m/', e.day) || substr(e.day, 3, 2),
            printf('%02d:%02d', e.start_min / 60, e.start_min % 60), printf('%02d:%02d', e.end_min / 60, e.end_min % 60),
            CASE WHEN e.pay_rate LIKE 'Cancelled%' THEN 'Cancelled' ELSE IFNULL(g.description, e.type) END, IFNULL(c.name, ''), e.client_id, e.lock_call"
            + (int.Parse(r.Scalar("SELECT version FROM service")) > 1024 ? ", e.pay_rate" : "") + @"
            FROM rota_entries e LEFT JOIN TEMPLATE_1005 c ON c.DOC_ID = e.client_id LEFT JOIN job_groups g ON g.id = e.group_id
            WHERE e.employee_id = @p0 AND e.day BETWEEN substr(@p1, 1, 10) AND substr(@p2, 1, 10)
            ORDER BY e.day, e.start_min", r.Raw("nID"), r.Raw("from"), r.Raw("to")));

    /// <summary>A visit's notes, one line a row under the headings shiftinfo shows in bold: the call,
    /// the service user, the contract, then the service user's own notes.</summary>
    public static string MultiShiftNotes(Req r)
    {
        List<string[]> visit = r.Query(@"SELECT e.pay_rate, e.lock_call, e.notes, g.description, c.DOC_ID, c.name,
            c.DORTALIAContact1Address1, c.DORTALIAContact1Address2, c.DORTALIAContact1Town, c.DORTALIAContact1County,
            c.DORTALIAContact1Postcode, c.telephone, s.description, s.required
            FROM rota_entries e JOIN TEMPLATE_1005 c ON c.DOC_ID = e.client_id LEFT JOIN job_groups g ON g.id = e.group_id
            LEFT JOIN contract_slots s ON s.id = e.contract_id WHERE e.id = @p0", r.Raw("nID"));
        var lines = new List<string>();
        foreach (string[] v in visit)
        {
            lines.Add("CALL DETAILS");
            if (v[0].StartsWith("Cancelled")) lines.Add("Cancelled");
            if (v[1] == "1") lines.Add("Time Critical Call");
            lines.Add(v[3] + " - " + v[0]);
            lines.Add(v[2]);
            lines.Add("SERVICE USER DETAILS");
            lines.Add(v[5]);
            lines.Add(string.Join(", ", v[6..11].Where(a => a != "")));
            lines.Add("Telephone " + v[11]);
            if (v[12] != "")
            {
                lines.Add("CONTRACT");
                lines.Add(v[12] + " (" + v[13] + (v[13] == "1" ? " carer)" : " carers)"));
            }
            string heading = "";
            foreach (string[] n in r.Query("SELECT heading, line FROM client_notes WHERE client_id = @p0 ORDER BY ord", v[4]))
            {
                if (n[0] != heading) lines.Add(heading = n[0]);
                lines.Add(n[1]);
            }
        }
        return Reply.Rows(lines.Where(l => l != "").Select(l => new[] { l }));
    }

    /// <summary>The client's outstanding task alarms, 9 cells a row: the task with its due date
    /// (dd/MM/yyyy, which shiftinfo matches with today), task, due, time, task id, last review id,
    /// status, client id, alarm id.</summary>
    public static string AndroidChecks(Req r) =>
        Reply.Rows(r.Query(@"SELECT t.description || ' - due ' || strftime('%d/%m/%Y', a.due) || ' ' || t.time, t.description,
            strftime('%d/%m/%Y', a.due), t.time, t.id, IFNULL((SELECT MAX(v.id) FROM task_reviews v WHERE v.care_task_id = t.id), 0),
            a.status, t.client_id, a.id
            FROM task_alarms a JOIN care_tasks t ON t.id = a.care_task_id
            WHERE t.client_id = @p0 AND a.status = 'outstanding' ORDER BY a.due, t.time", r.Raw("nID")));

    /// <summary>Stores a carer's review of a task alarm: actioned clears the alarm, outstanding moves it
    /// on by the postponement in days.</summary>
    public static string AndroidTaskReview(Req r)
    {
        string status = r.Dec("status"), dt = r.Raw("dt");
        int delay = int.TryParse(r.Raw("delay"), out int d) ? d : 1;
        r.Execute(@"INSERT INTO task_reviews (care_task_id, alarm_id, review_of, status, delay, note, user, dt)
            VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
            r.Raw("careTaskId"), r.Raw("alarmId"), r.Raw("reviewId"), status, delay, r.Dec("note"), r.Dec("user"), dt);
        if (status == "actioned")
            r.Execute("UPDATE task_alarms SET status = 'actioned' WHERE id = @p0", r.Raw("alarmId"));
        else
            r.Execute("UPDATE task_alarms SET due = date(substr(@p1, 1, 10), '+' || @p2 || ' day') WHERE id = @p0", r.Raw("alarmId"), dt, delay);
        return Reply.OK;
    }
}
