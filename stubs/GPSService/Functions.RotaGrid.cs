// Part of the office-server stand-in (see Program.cs): server functions the app calls.
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace GPSService;

/// <summary>The manager's rota grids and summary (protocol.md §9): the ROTA document, the rota writes
/// (each answered with the ROTA of the range the app shows, or a MESSAGE), MultiRates and GetSQLData.</summary>
public static partial class Functions
{
    static readonly CultureInfo RotaInv = CultureInfo.InvariantCulture;

    /// <summary>The rota of clients and carers of the areas, for the whole days from..to.</summary>
    public static string MultiClientEmployeeFromTo(Req r) => RotaReply(r);

    /// <summary>The summary filter lists: pay rates (and the cancelled states), carers, clients and
    /// job-function groups of the areas, named exactly as the rota names them.</summary>
    public static string MultiRates(Req r)
    {
        string areas = AreaList(r.Dec("area"));
        var rota = new XElement("ROTA");
        foreach (string[] p in r.Query("SELECT id, description FROM pay_rates ORDER BY id"))
            rota.Add(RotaItem("PAYRATE", p[0], p[1]));
        string[] cancelled = { "Cancelled", "Cancelled (Chargeable)", "Cancelled (Payable and Chargeable)" };
        for (int i = 0; i < cancelled.Length; i++) rota.Add(RotaItem("PAYRATE", (-1 - i).ToString(), cancelled[i]));
        foreach (string[] e in r.Query("SELECT id, name FROM employees WHERE active = 1 AND area IN (SELECT value FROM json_each(@p0)) ORDER BY name", areas))
            rota.Add(RotaItem("EMPLOYEE", e[0], e[1]));
        foreach (string[] c in r.Query("SELECT DOC_ID, name FROM TEMPLATE_1005 WHERE area IN (SELECT value FROM json_each(@p0)) ORDER BY name", areas))
            rota.Add(RotaItem("CLIENT", c[0], c[1]));
        foreach (string[] g in r.Query("SELECT id, description FROM job_groups WHERE area IN (SELECT value FROM json_each(@p0)) ORDER BY description", areas))
            rota.Add(RotaItem("GROUP", g[0], g[1]));
        return Reply.Enc(rota.ToString(SaveOptions.DisableFormatting));
    }

    /// <summary>Runs the SQL the app sends (szSQL), as it is, and returns its rows.</summary>
    public static string GetSQLData(Req r) => Reply.Rows(r.Query(r.Dec("szSQL")));

    // ---- writes (§9.4-§9.17) ----

    public static string MultiDeleteClientEmployeeFromTo(Req r)
    {
        r.Execute("DELETE FROM rota_entries WHERE id = @p0", r.DecInt("id"));
        return RotaReply(r);
    }

    public static string MultiDeleteTaggedClientEmployeeFromTo(Req r)
    {
        foreach (string id in r.Dec("ids").Split(',', StringSplitOptions.RemoveEmptyEntries))
            r.Execute("DELETE FROM rota_entries WHERE id = @p0", int.TryParse(id, out int n) ? n : 0);
        return RotaReply(r);
    }

    /// <summary>Moves a visit to another carer and/or start (at × 15 min), keeping its date and length.</summary>
    public static string MultiReallocateClientEmployeeFromTo(Req r)
    {
        List<string[]> rows = r.Query("SELECT day, start_min, end_min FROM rota_entries WHERE id = @p0", r.DecInt("id"));
        if (rows.Count == 0) return RotaReply(r);
        int start = r.DecInt("at") * 15, length = RotaLength(int.Parse(rows[0][1]), int.Parse(rows[0][2]));
        string clash = RotaClash(r, r.DecInt("emp"), rows[0][0], start, length, r.DecInt("id"));
        if (clash != null) return RotaMessage(clash);
        r.Execute("UPDATE rota_entries SET employee_id = @p1, start_min = @p2, end_min = @p3 WHERE id = @p0",
            r.DecInt("id"), r.DecInt("emp"), start, RotaEnd(start, length));
        return RotaReply(r);
    }

    /// <summary>Fills a contract slot on the day shown (views 0 and 2).</summary>
    public static string MultiAllocateClientEmployeeFromTo(Req r) =>
        RotaAllocateOne(r, RotaDayOf(r.Dec("from")), r.DecInt("at") * 15);

    /// <summary>Fills a contract slot on the date sent (view 1).</summary>
    public static string MultiAllocateDateClientEmployeeFromTo(Req r) =>
        RotaAllocateOne(r, RotaDayOf(r.Dec("date")), r.DecInt("at") * 15);

    /// <summary>Fills the slot on each day offset of the list, where it occurs, is short and the carer is free.</summary>
    public static string MultiAllocateAllClientEmployeeFromTo(Req r)
    {
        DateTime from = RotaDate(r.Dec("from"));
        foreach (string d in r.Dec("days").Split(',', StringSplitOptions.RemoveEmptyEntries))
            if (int.TryParse(d, out int offset))
                RotaAllocate(r, r.DecInt("id"), r.DecInt("emp"), from.AddDays(offset).ToString("yyyy-MM-dd"), r.DecInt("at") * 15, true);
        return RotaReply(r);
    }

    /// <summary>Fills each "offset:slot" of the list at the slot's own start; slot 0 and staffed slots are skipped.</summary>
    public static string MultiAllocateSelectedClientEmployeeFromTo(Req r)
    {
        DateTime from = RotaDate(r.Dec("from"));
        foreach (string d in r.Dec("days").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] p = d.Split(':');
            if (p.Length == 2 && int.TryParse(p[0], out int offset) && int.TryParse(p[1], out int slot) && slot > 0)
                RotaAllocate(r, slot, r.DecInt("emp"), from.AddDays(offset).ToString("yyyy-MM-dd"), -1, true);
        }
        return RotaReply(r);
    }

    /// <summary>Fills the slot on every date fromstart..toend that is short (may reach past the range shown).</summary>
    public static string MultiAllocateAllWithEndClientEmployeeFromToEx(Req r)
    {
        for (DateTime d = RotaDate(r.Dec("fromstart")); d <= RotaDate(r.Dec("toend")); d = d.AddDays(1))
            RotaAllocate(r, r.DecInt("id"), r.DecInt("emp"), d.ToString("yyyy-MM-dd"), r.DecInt("at") * 15, true);
        return RotaReply(r);
    }

    /// <summary>Removes the carer's visits on the client and contract of entry rotaid, fromstart..toend.</summary>
    public static string MultiDeleteAllWithEndClientEmployeeFromToEx(Req r)
    {
        r.Execute(@"DELETE FROM rota_entries WHERE employee_id = @p0 AND day BETWEEN @p2 AND @p3 AND type = 'Call'
            AND EXISTS (SELECT 1 FROM rota_entries o WHERE o.id = @p1 AND o.client_id = rota_entries.client_id AND o.contract_id = rota_entries.contract_id)",
            r.DecInt("emp"), r.DecInt("rotaid"), RotaDayOf(r.Dec("fromstart")), RotaDayOf(r.Dec("toend")));
        return RotaReply(r);
    }

    public static string MultiCancelClientEmployeeFromTo(Req r)
    {
        if (r.Dec("action").StartsWith("Cancelled"))
            r.Execute("UPDATE rota_entries SET pay_rate = @p1 WHERE id = @p0", r.DecInt("id"), r.Dec("action"));
        return RotaReply(r);
    }

    public static string MultiAddMessageCancelClientEmployeeFromTo(Req r)
    {
        if (r.Dec("action").StartsWith("Cancelled"))
            r.Execute("UPDATE rota_entries SET pay_rate = @p1, notes = @p2 WHERE id = @p0", r.DecInt("id"), r.Dec("action"), r.Dec("message"));
        return RotaReply(r);
    }

    public static string MultiAddMessageClientEmployeeFromTo(Req r)
    {
        r.Execute("UPDATE rota_entries SET notes = @p1 WHERE id = @p0", r.DecInt("id"), r.Dec("message"));
        return RotaReply(r);
    }

    /// <summary>Adds an absence, training or unavailability (the type's category) for the carer, on the
    /// date of at, repeated every day or N weeks until repeatuntil.</summary>
    public static string MultiAddAbsenceFromTo(Req r)
    {
        string category = r.Scalar("SELECT category FROM absence_types WHERE description = @p0", r.Dec("Abs"));
        if (category == "") return RotaMessage("Unknown absence type " + r.Dec("Abs"));
        int start = RotaMinute(r.Dec("at")), end = RotaMinute(r.Dec("until"));
        if (end == 1439) end = 1440;
        int step = r.Dec("repeatevery") switch { "Day" => 1, "Week" => 7, "2 Weeks" => 14, "3 Weeks" => 21, "4 Weeks" => 28, _ => 0 };
        DateTime d = RotaDate(r.Dec("at")), until = step == 0 ? d : RotaDate(r.Dec("repeatuntil"));
        for (; d <= until; d = d.AddDays(Math.Max(step, 1)))
            r.Execute(@"INSERT INTO rota_entries (type, day, start_min, end_min, employee_id, client_id, contract_id, group_id, pay_rate, description)
                VALUES (@p0, @p1, @p2, @p3, @p4, 0, 0, 0, '', @p5)", category, d.ToString("yyyy-MM-dd"), start, end, r.DecInt("emp"), r.Dec("Abs"));
        return RotaReply(r);
    }

    /// <summary>Adds a one-off visit with no contract, with its pay rate, funder, group and notes.</summary>
    public static string MultiAddNonContractedFromToWithNotes(Req r)
    {
        int start = RotaMinute(r.Dec("at")), end = RotaMinute(r.Dec("until"));
        string clash = RotaClash(r, r.DecInt("empid"), RotaDayOf(r.Dec("at")), start, RotaLength(start, end), 0);
        if (clash != null) return RotaMessage(clash);
        r.Execute(@"INSERT INTO rota_entries (type, day, start_min, end_min, employee_id, client_id, contract_id, group_id, pay_rate, notes, funder)
            VALUES ('Call', @p0, @p1, @p2, @p3, @p4, 0, @p5, (SELECT description FROM pay_rates WHERE id = @p6), @p7, @p8)",
            RotaDayOf(r.Dec("at")), start, end, r.DecInt("empid"), r.DecInt("clientid"), r.DecInt("groupid"), r.DecInt("payid"),
            r.Dec("notes"), r.Dec("funder"));
        return RotaReply(r);
    }

    // ---- allocation helpers ----

    static string RotaAllocateOne(Req r, string day, int start)
    {
        string refused = RotaAllocate(r, r.DecInt("id"), r.DecInt("emp"), day, start, false);
        return refused != null ? RotaMessage(refused) : RotaReply(r);
    }

    /// <summary>Gives the carer contract slot `slot` on `day` at minute `start` (-1: the slot's own
    /// start), for the slot's length and that of its next segment; the bulk allocations skip a day
    /// already staffed. Returns why not, or null when done.</summary>
    static string RotaAllocate(Req r, int slot, int emp, string day, int start, bool bulk)
    {
        List<string[]> s = r.Query(@"SELECT s.client_id, s.start_min, s.duration + COALESCE(n.duration, 0), s.group_id, s.required FROM contract_slots s
            LEFT JOIN contract_slots n ON n.id = s.next_segment AND s.next_segment > 0 WHERE s.id = @p0 AND s.active_from <= @p1", slot, day);
        if (s.Count == 0) return "The contract does not run on " + day;
        if (r.Scalar("SELECT count(*) FROM rota_entries WHERE contract_id = @p0 AND day = @p1 AND employee_id = @p2", slot, day, emp) != "0")
            return "The carer already covers this call";
        if (bulk && int.Parse(r.Scalar("SELECT count(*) FROM rota_entries WHERE contract_id = @p0 AND day = @p1", slot, day)) >= int.Parse(s[0][4]))
            return "The call is already staffed";
        if (start < 0) start = int.Parse(s[0][1]);
        int length = int.Parse(s[0][2]);
        string clash = RotaClash(r, emp, day, start, length, 0);
        if (clash != null) return clash;
        r.Execute(@"INSERT INTO rota_entries (type, day, start_min, end_min, employee_id, client_id, contract_id, group_id, pay_rate)
            VALUES ('Call', @p0, @p1, @p2, @p3, @p4, @p5, @p6, (SELECT description FROM pay_rates ORDER BY id LIMIT 1))",
            day, start, RotaEnd(start, length), emp, s[0][0], slot, s[0][3]);
        return null;
    }

    /// <summary>A refusal when the carer already has a visit (not cancelled) overlapping start..start+length
    /// on that day; overnight visits of the day before count too.</summary>
    static string RotaClash(Req r, int emp, string day, int start, int length, int except)
    {
        foreach (string[] e in r.Query(@"SELECT julianday(day) - julianday(@p1), start_min, end_min, client_id FROM rota_entries
            WHERE employee_id = @p0 AND type = 'Call' AND pay_rate NOT LIKE 'Cancelled%' AND id <> @p2
            AND day BETWEEN date(@p1, '-1 day') AND date(@p1, '+1 day')", emp, day, except))
        {
            int s = (int)double.Parse(e[0], RotaInv) * 1440 + int.Parse(e[1]);
            if (s < start + length && start < s + RotaLength(int.Parse(e[1]), int.Parse(e[2])))
                return "Shift Clash: " + r.Scalar("SELECT name FROM employees WHERE id = @p0", emp) + " already has a call at "
                    + r.Scalar("SELECT name FROM TEMPLATE_1005 WHERE DOC_ID = @p0", e[3]) + " from " + RotaHm(int.Parse(e[1])) + " to " + RotaHm(int.Parse(e[2]));
        }
        return null;
    }

    /// <summary>Minutes of an entry; an end before the start runs past midnight.</summary>
    static int RotaLength(int start, int end) => end < start ? end + 1440 - start : end - start;

    static int RotaEnd(int start, int length) => start + length > 1440 ? start + length - 1440 : start + length;

    // ---- the ROTA document (§9.1) ----

    static string RotaReply(Req r) => Reply.Enc(RotaDocument(r, RotaDate(r.Dec("from")), RotaDate(r.Dec("to")), r.Dec("area")));

    static string RotaMessage(string text) => Reply.Enc(new XElement("MESSAGE", text).ToString(SaveOptions.DisableFormatting));

    /// <summary>Absence types, pay rates, then each client of the areas (by name) with its visits,
    /// contract slots per date, respites, funders and clocks, then each carer of the areas (by job
    /// function, then name) with everything on their days and their clocks. A visit past midnight is
    /// given as two halves, the second on the slot's next segment.</summary>
    static string RotaDocument(Req r, DateTime from, DateTime to, string areaList)
    {
        string areas = AreaList(areaList), d0 = from.ToString("yyyy-MM-dd"), d1 = to.ToString("yyyy-MM-dd");
        var rota = new XElement("ROTA");
        foreach (string[] a in r.Query("SELECT description FROM absence_types ORDER BY description"))
            rota.Add(new XElement("ABSENCE", new XAttribute("DESCRIPTION", a[0])));
        foreach (string[] p in r.Query("SELECT id, description FROM pay_rates ORDER BY id"))
            rota.Add(RotaItem("PAYRATE", p[0], p[1]));

        // Every entry of the range (and overnight ones of the day before), with carer and client.
        const string entries = @"SELECT x.id, x.type, x.day, x.start_min, x.end_min, x.employee_id, e.name, e.telephone, e.mobile,
            x.client_id, COALESCE(c.name, x.description), COALESCE(c.telephone, ''), x.contract_id, COALESCE(s.next_segment, 0), x.group_id,
            COALESCE(a.colour, e.colour), x.pay_rate, x.notes, CASE WHEN EXISTS (SELECT 1 FROM exclusions WHERE client_id = x.client_id
            AND employee_id = x.employee_id) THEN 1 ELSE 0 END, CASE WHEN x.client_id = 0 OR c.area IN (SELECT value FROM json_each(@p0))
            THEN 0 ELSE 1 END FROM rota_entries x JOIN employees e ON e.id = x.employee_id LEFT JOIN TEMPLATE_1005 c ON c.DOC_ID = x.client_id
            LEFT JOIN contract_slots s ON s.id = x.contract_id LEFT JOIN absence_types a ON a.description = x.description AND x.type <> 'Call'
            WHERE x.day BETWEEN date(@p1, '-1 day') AND @p2 ";
        const string clocks = @"SELECT substr(k.wandtime, 1, 10), substr(k.wandtime, 12, 5), e.id, k.client_id, k.direction
            FROM clockings k JOIN employees e ON e.unit = k.unit WHERE substr(k.wandtime, 1, 10) BETWEEN @p1 AND @p2 ";

        foreach (string[] c in r.Query("SELECT DOC_ID, name, telephone, optional_jf, area FROM TEMPLATE_1005 WHERE area IN (SELECT value FROM json_each(@p0)) ORDER BY name", areas))
        {
            var calls = new XElement("CALLS");
            foreach (string[] x in r.Query(entries + "AND x.type = 'Call' AND x.client_id = @p3 ORDER BY x.day, x.start_min", areas, d0, d1, c[0]))
                foreach (XElement call in RotaHalves(x, from, to))
                {
                    call.Add(new XAttribute("EMPLOYEEID", x[5]), new XAttribute("EMPLOYEE", x[6]), new XAttribute("TELEPHONE", x[7]),
                        new XAttribute("MOBILE", x[8]));
                    RotaTail(call, x);
                    calls.Add(call);
                }
            var contracts = new XElement("CONTRACTS");
            foreach (string[] s in r.Query(@"SELECT id, start_min, duration, required, description, group_id, lock_call, next_segment, active_from
                FROM contract_slots WHERE client_id = @p0 ORDER BY start_min", c[0]))
                for (DateTime d = from; d <= to; d = d.AddDays(1))
                    if (string.CompareOrdinal(s[8], d.ToString("yyyy-MM-dd")) <= 0)
                    {
                        int st = int.Parse(s[1]), dur = int.Parse(s[2]);
                        contracts.Add(new XElement("CONTRACT", new XAttribute("DATE", RotaDateText(d)), new XAttribute("CONTRACTSTART", RotaHm(st)),
                            new XAttribute("CONTRACTEND", RotaHm(st + dur)), new XAttribute("CONTRACTPOSSTART", st), new XAttribute("CONTRACTDURATIONTIME", dur),
                            new XAttribute("CONTRACTREQUIREDNO", s[3]), new XAttribute("CONTRACTDOCID", s[0]), new XAttribute("CONTRACTDESCRIPTION", s[4]),
                            new XAttribute("CONTRACTGROUPID", s[5]), new XAttribute("CONTRACTLOCKCALL", s[6]), new XAttribute("CONTRACTNEXTSEGMENT", s[7])));
                    }
            var respites = new XElement("RESPITES", r.Query(@"SELECT day, start_min, end_min, location, description FROM respites
                WHERE client_id = @p0 AND day BETWEEN @p1 AND @p2 ORDER BY day, start_min", c[0], d0, d1).Select(p => new XElement("RESPITE",
                new XAttribute("DATE", p[0] + " 00:00:00"), new XAttribute("START", RotaHm(int.Parse(p[1]))), new XAttribute("END", RotaHm(int.Parse(p[2]))),
                new XAttribute("POSSTART", p[1]), new XAttribute("POSEND", p[2]), new XAttribute("LOCATION", p[3]), new XAttribute("DESCRIPTION", p[4]))));
            var funders = new XElement("FUNDERS", r.Query(@"SELECT f.id, f.description FROM client_funders cf JOIN funders f ON f.id = cf.funder_id
                WHERE cf.client_id = @p0 ORDER BY f.id", c[0]).Select(f => RotaItem("FUNDER", f[0], f[1])));
            var clientClocks = new XElement("CLOCKS", r.Query(clocks + "AND k.client_id = @p3 ORDER BY k.wandtime", areas, d0, d1, c[0])
                .Select(k => RotaClock(k, "EMPLOYEEID", k[2])));
            rota.Add(new XElement("CLIENT", new XAttribute("CLIENTID", c[0]), new XAttribute("TELEPHONE", c[2]), new XAttribute("OPTIONALJF", c[3]),
                new XAttribute("AREA", c[4]), c[1], calls, contracts, respites, funders, clientClocks));
        }

        foreach (string[] e in r.Query(@"SELECT e.id, e.name, e.telephone, e.mobile, COALESCE(g.description, ''), e.group_id
            FROM employees e LEFT JOIN job_groups g ON g.id = e.group_id WHERE e.active = 1 AND e.area IN (SELECT value FROM json_each(@p0))
            ORDER BY g.description, e.name", areas))
        {
            var calls = new XElement("CALLS");
            foreach (string[] x in r.Query(entries + "AND x.employee_id = @p3 ORDER BY x.day, x.start_min", areas, d0, d1, e[0]))
                foreach (XElement call in RotaHalves(x, from, to))
                {
                    bool hidden = x[19] == "1";
                    call.Add(new XAttribute("CLIENTID", x[9]), new XAttribute("CLIENT", hidden ? "Client NA" : x[10]),
                        new XAttribute("TELEPHONE", hidden ? "" : x[11]), new XAttribute("TYPE", x[1]), new XAttribute("NOACTION", x[19]));
                    RotaTail(call, x);
                    calls.Add(call);
                }
            var employeeClocks = new XElement("CLOCKS", r.Query(clocks + "AND e.id = @p3 ORDER BY k.wandtime", areas, d0, d1, e[0])
                .Select(k => RotaClock(k, "CLIENTID", k[3])));
            rota.Add(new XElement("EMPLOYEE", new XAttribute("EMPLOYEEID", e[0]), new XAttribute("TELEPHONE", e[2]), new XAttribute("MOBILE", e[3]),
                new XAttribute("JOBFUNCTION", e[4]), new XAttribute("GROUPID", e[5]), e[1], calls, employeeClocks));
        }
        return rota.ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>The CALL elements of one entry inside from..to: one, or for a visit past midnight the
    /// part to midnight (on the entry's contract) and the part after it (on that contract's next
    /// segment), both carrying the whole visit's times as NIGHTSTART/NIGHTEND.</summary>
    static IEnumerable<XElement> RotaHalves(string[] x, DateTime from, DateTime to)
    {
        DateTime day = RotaDate(x[2]);
        int start = int.Parse(x[3]), end = int.Parse(x[4]);
        bool overnight = end < start && end > 0;
        var parts = new List<(DateTime day, int st, int en, string contract)>();
        if (!overnight) parts.Add((day, start, end == 0 ? 1440 : end, x[12]));
        else
        {
            parts.Add((day, start, 1440, x[12]));
            parts.Add((day.AddDays(1), 0, end, x[12] == "0" ? "0" : x[13]));
        }
        foreach (var p in parts.Where(p => p.day >= from && p.day <= to))
            yield return new XElement("CALL", new XAttribute("DATE", RotaDateText(p.day)), new XAttribute("CALLSTART", RotaHm(p.st)),
                new XAttribute("CALLEND", RotaHm(p.en)), new XAttribute("NIGHTSTART", RotaHm(start)), new XAttribute("NIGHTEND", RotaHm(end)),
                new XAttribute("CALLPOSSTART", p.st), new XAttribute("CALLPOSEND", p.en), new XAttribute("CONTRACTID", p.contract));
    }

    /// <summary>The attributes both kinds of CALL end with.</summary>
    static void RotaTail(XElement call, string[] x)
    {
        bool hidden = x[19] == "1";
        call.Add(new XAttribute("GROUPID", x[14]), new XAttribute("DOCID", x[0]), new XAttribute("COLOUR", x[15]),
            new XAttribute("CANT", x[18]), new XAttribute("PAYRATE", x[16]), new XAttribute("NOTES", hidden ? "" : x[17]));
    }

    static XElement RotaClock(string[] k, string who, string id)
    {
        int minute = RotaMinute(k[1]);
        return new XElement("CLOCK", new XAttribute("DATE", k[0] + " 00:00:00"), new XAttribute("CALLSTART", k[1]),
            new XAttribute("CALLPOSSTART", minute), new XAttribute("CALLNIGHT", k[1]), new XAttribute("CALLPOSNIGHT", minute),
            new XAttribute(who, id), new XAttribute("DIRECTION", k[4] == "In" || k[4] == "Out" ? k[4] : "Undefined"));
    }

    static XElement RotaItem(string name, string id, string description) =>
        new XElement(name, new XAttribute("ID", id), new XAttribute("DESCRIPTION", description));

    // ---- value formats ----


    /// <summary>The date of a "yyyy-MM-dd…" value (today when it has none).</summary>
    static DateTime RotaDate(string value) =>
        DateTime.TryParseExact(value.Length >= 10 ? value.Substring(0, 10) : value, "yyyy-MM-dd", RotaInv, DateTimeStyles.None, out DateTime d) ? d : DateTime.Today;

    static string RotaDayOf(string value) => RotaDate(value).ToString("yyyy-MM-dd");

    /// <summary>Minutes from midnight of the "HH:mm" in a value such as "2024-03-05 09:15:00" or "09:15".</summary>
    static int RotaMinute(string value)
    {
        Match m = Regex.Match(value, @"(\d{1,2}):(\d{2})");
        return m.Success ? int.Parse(m.Groups[1].Value) * 60 + int.Parse(m.Groups[2].Value) : 0;
    }

    static string RotaDateText(DateTime d) => d.ToString("yyyy-MM-dd 00:00:00", RotaInv);

    /// <summary>HH:mm of a minute of the day; midnight at the end of the day is 23:59.</summary>
    static string RotaHm(int minute) => minute >= 1440 ? "23:59" : (minute / 60).ToString("00") + ":" + (minute % 60).ToString("00");
}
