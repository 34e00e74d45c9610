// Part of the office-server stand-in (see Program.cs): server functions the app calls.
using System.Security;
using System.Text;

namespace GPSService;

/// <summary>Reports, call log and alarms (protocol.md §10).</summary>
public static partial class Functions
{
    /// <summary>An XHTML fragment of tables, as reportpage and calllogreportpage render it: root &lt;body&gt;,
    /// the first row of each table bold.</summary>
    static string ReportBody(params (string[] head, List<string[]> rows)[] tables)
    {
        var sb = new StringBuilder("<body>");
        foreach (var (head, rows) in tables)
        {
            sb.Append("<table><tr>");
            foreach (string h in head) sb.Append("<td Column=\"Column\">").Append(SecurityElement.Escape(h)).Append("</td>");
            sb.Append("</tr>");
            foreach (string[] row in rows)
            {
                sb.Append("<tr>");
                foreach (string cell in row) sb.Append("<td>").Append(SecurityElement.Escape(cell)).Append("</td>");
                sb.Append("</tr>");
            }
            sb.Append("</table>");
        }
        return sb.Append("</body>").ToString();
    }

    const string ReportVisits = @"FROM rota_entries r JOIN employees e ON e.id = r.employee_id JOIN TEMPLATE_1005 c ON c.DOC_ID = r.client_id
        WHERE r.type = 'Call' AND r.pay_rate NOT LIKE 'Cancelled%' AND r.day BETWEEN substr(@p1, 1, 10) AND substr(@p2, 1, 10)
        AND c.area IN (SELECT value FROM json_each(@p0))";
    const string ReportMinutes = "(CASE WHEN r.end_min < r.start_min THEN r.end_min + 1440 ELSE r.end_min END - r.start_min)";

    /// <summary>"Carer v Client": the visits of the period (whole days from..to) to clients of the areas,
    /// totalled per carer and client, then listed.</summary>
    public static string ClientVCarer(Req r)
    {
        object[] args = { AreaList(r.Dec("area")), r.Dec("from"), r.Dec("to") };
        List<string[]> totals = r.Query(@"SELECT e.name, c.name, count(*), printf('%.2f', sum(" + ReportMinutes + ") / 60.0) " + ReportVisits +
            " GROUP BY e.id, c.DOC_ID ORDER BY e.name, c.name", args);
        List<string[]> visits = r.Query(@"SELECT strftime('%d/%m/%Y', r.day), printf('%02d:%02d', r.start_min / 60, r.start_min % 60),
            printf('%02d:%02d', r.end_min / 60 % 24, r.end_min % 60), e.name, c.name, c.area " + ReportVisits +
            " ORDER BY r.day, r.start_min, e.name", args);
        return Reply.Enc(ReportBody((new[] { "Carer", "Client", "Visits", "Hours" }, totals),
            (new[] { "Date", "Start", "End", "Carer", "Client", "Area" }, visits)));
    }

    /// <summary>The staff of the areas: name:::id.</summary>
    public static string AndroidStaffDataInArea(Req r) =>
        Reply.Rows(r.Query("SELECT name, id FROM employees WHERE active = 1 AND area IN (SELECT value FROM json_each(@p0)) ORDER BY name",
            AreaList(r.Raw("szAreas"))));

    /// <summary>Stores one call-log entry.</summary>
    public static string MultiInsertCallLog(Req r)
    {
        r.Execute("INSERT INTO call_log (client_id, client, staff_id, staff, occurred, logged, note, actioned, user, type) " +
            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
            r.DecInt("clientid"), r.Dec("client"), r.DecInt("staffid"), r.Dec("staff"), r.Dec("dtOccurred"), r.Dec("dtLogged"),
            r.Dec("note"), r.DecInt("actioned"), r.Dec("user"), r.Dec("type"));
        return Reply.OK;
    }

    /// <summary>The call-log report: entries that occurred from..to for clients of the areas, optionally one
    /// carer (empid) and one client (clientid); 0 = all. The note is the 7th column (the wide one).</summary>
    public static string MultiCallLogWithAreaClientEmp(Req r)
    {
        int.TryParse(r.Raw("empid"), out int emp);
        int.TryParse(r.Raw("clientid"), out int client);
        List<string[]> rows = r.Query(@"SELECT strftime('%d/%m/%Y %H:%M', l.occurred), strftime('%d/%m/%Y %H:%M', l.logged), l.client, l.staff,
            l.type, CASE l.actioned WHEN 1 THEN 'Yes' ELSE 'No' END, l.note, l.user
            FROM call_log l JOIN TEMPLATE_1005 c ON c.DOC_ID = l.client_id
            WHERE c.area IN (SELECT value FROM json_each(@p0)) AND l.occurred BETWEEN @p1 AND @p2
            AND (@p3 = 0 OR l.staff_id = @p3) AND (@p4 = 0 OR l.client_id = @p4) ORDER BY l.occurred",
            AreaList(r.Dec("area")), r.Dec("from"), r.Dec("to"), emp, client);
        return Reply.Enc(ReportBody((new[] { "Occurred", "Logged", "Client", "Staff", "Type", "Actioned", "Note", "User" }, rows)));
    }

    /// <summary>The alarms of clients in the areas: the care alarms, and the alarmed answers ('*') of care notes
    /// as open alarms; employee, client, description, status, action, from, to.</summary>
    public static string AndroidCareAlarmsWithArea(Req r) =>
        Reply.Rows(r.Query(@"SELECT employee, client, description, status, action, strftime('%d/%m/%Y %H:%M', f), strftime('%d/%m/%Y %H:%M', t)
            FROM (SELECT ifnull(e.name, '') employee, c.name client, a.description, a.status, a.action, a.from_time f, a.to_time t
                FROM care_alarms a JOIN TEMPLATE_1005 c ON c.DOC_ID = a.client_id LEFT JOIN employees e ON e.id = a.employee_id
                WHERE c.area IN (SELECT value FROM json_each(@p0))
              UNION ALL SELECT n.staff, c.name, i.description || ' - ' || i.answer, 'Open', i.note, n.note_time, n.entry_time
                FROM care_note_answers i JOIN care_notes n ON n.id = i.note_id JOIN TEMPLATE_1005 c ON c.DOC_ID = n.client_id
                WHERE i.answer LIKE '%*' AND c.area IN (SELECT value FROM json_each(@p0)))
            ORDER BY f DESC", AreaList(r.Raw("szAreas"))));

    /// <summary>The outstanding care-task alarms due by today for clients in the areas: client, task, at.</summary>
    public static string AndroidTaskAlarmsWithArea(Req r) =>
        Reply.Rows(r.Query(@"SELECT c.name, t.description, strftime('%d/%m/%Y ', a.due) || t.time
            FROM task_alarms a JOIN care_tasks t ON t.id = a.care_task_id JOIN TEMPLATE_1005 c ON c.DOC_ID = t.client_id
            WHERE a.status = 'outstanding' AND a.due <= date('now', 'localtime') AND c.area IN (SELECT value FROM json_each(@p0))
            ORDER BY a.due, t.time, c.name", AreaList(r.Raw("szAreas"))));
}
