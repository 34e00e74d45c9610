// Stand-in for the office server: the GPSService ASMX web service the app calls over HTTP, and the
// registration service that answers the import call. Replies are computed from a SQLite database
// built from seed.sql at start, and framed as the app expects (AES-ECB hex between ';;;' markers).
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;

namespace GPSService;

public static class Server
{
    public static void Main(string[] args)
    {
        string db = "gpsservice.db", urls = "http://127.0.0.1:5080";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--db") db = args[i + 1];
            if (args[i] == "--urls") urls = args[i + 1];
        }
        WebApplication app = Build(urls, db);
        Console.WriteLine("GPSService stand-in on " + urls + ", database " + db);
        app.Run();
    }

    /// <summary>Builds the server over a fresh database file made from seed.sql.</summary>
    public static WebApplication Build(string urls, string dbPath)
    {
        if (File.Exists(dbPath)) File.Delete(dbPath);
        string conn = new SqliteConnectionStringBuilder { DataSource = dbPath, Pooling = false }.ToString();
        using (var c = new SqliteConnection(conn))
        {
            c.Open();
            using var tx = c.BeginTransaction();
            using var cmd = c.CreateCommand();
            cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql"));
            cmd.ExecuteNonQuery();
            tx.Commit();
        }

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(urls);
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        app.MapPost("/GPSService/Service1.asmx/{fn}", (string fn, HttpRequest request) => Handle(fn, request, conn, true));
        app.MapPost("/RegistrationService/Customer.asmx/{fn}", (string fn, HttpRequest request) => Handle(fn, request, conn, false));
        // Customers registered with server '' use this stand-in: once listening (port 0 gets a free
        // one) it writes its own host:port there.
        app.Lifetime.ApplicationStarted.Register(() =>
        {
            using var c = new SqliteConnection(conn);
            c.Open();
            new Req("", c).Execute("UPDATE customers SET server = @p0 WHERE server = ''", new Uri(app.Urls.First()).Authority);
        });
        return app;
    }

    static async Task<IResult> Handle(string fn, HttpRequest request, string conn, bool includeProject)
    {
        if (includeProject)
        {
            if (!fn.EndsWith("IncludeProject")) return Results.NotFound();
            fn = fn.Substring(0, fn.Length - "IncludeProject".Length);
        }
        MethodInfo m = typeof(Functions).GetMethod(fn, BindingFlags.Public | BindingFlags.Static, new[] { typeof(Req) });
        if (m == null) return Results.NotFound("Unknown function " + fn);
        string body = await new StreamReader(request.Body, Encoding.Latin1).ReadToEndAsync();
        using var db = new SqliteConnection(conn);
        db.Open();
        var req = new Req(body, db);
        string reply = (string)m.Invoke(null, new object[] { req });
        return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<string xmlns=\"http://tempuri.org/\">" + reply + "</string>", "text/xml", Encoding.UTF8);
    }
}

/// <summary>One request: the form values as sent (split on '&', then the first '='), and the database.</summary>
public class Req
{
    public readonly Dictionary<string, string> Form = new();
    public readonly SqliteConnection Db;
    public readonly int Project, LoginID;

    public Req(string body, SqliteConnection db)
    {
        Db = db;
        foreach (string pair in body.Split('&'))
        {
            int eq = pair.IndexOf('=');
            if (eq > 0) Form[pair.Substring(0, eq)] = pair.Substring(eq + 1);
        }
        string[] project = Raw("nProject").Split(';');
        int.TryParse(project[0], out Project);
        if (project.Length > 1) int.TryParse(project[1], out LoginID);
    }

    /// <summary>A value as typed (not encrypted); "" when absent.</summary>
    public string Raw(string name) => Form.TryGetValue(name, out string v) ? v : "";

    /// <summary>An App.Encrypt'ed value, decrypted; "" when absent or empty.</summary>
    public string Dec(string name) => Crypto.Decrypt(Raw(name));

    public int DecInt(string name) => int.TryParse(Dec(name).Trim(), out int n) ? n : 0;

    /// <summary>Runs a query with @p0, @p1 ... parameters and returns the rows as strings.</summary>
    public List<string[]> Query(string sql, params object[] args)
    {
        using SqliteCommand cmd = Command(sql, args);
        using SqliteDataReader r = cmd.ExecuteReader();
        var rows = new List<string[]>();
        while (r.Read())
        {
            var row = new string[r.FieldCount];
            for (int i = 0; i < r.FieldCount; i++) row[i] = r.IsDBNull(i) ? "" : Convert.ToString(r.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
            rows.Add(row);
        }
        return rows;
    }

    public int Execute(string sql, params object[] args)
    {
        using SqliteCommand cmd = Command(sql, args);
        return cmd.ExecuteNonQuery();
    }

    public string Scalar(string sql, params object[] args)
    {
        List<string[]> rows = Query(sql, args);
        return rows.Count > 0 ? rows[0][0] : "";
    }

    SqliteCommand Command(string sql, object[] args)
    {
        SqliteCommand cmd = Db.CreateCommand();
        cmd.CommandText = sql;
        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
        return cmd;
    }
}

/// <summary>The reply framing the app parses.</summary>
public static class Reply
{
    /// <summary>An encrypted payload: ';;;HEX;;;'.</summary>
    public static string Enc(string payload) => ";;;" + Crypto.Encrypt(payload) + ";;;";

    /// <summary>Rows as the app's getReturnedRows reads them: cells joined by ':::', each row ended by ';;;'.</summary>
    public static string Rows(IEnumerable<string[]> rows) => Enc(string.Concat(rows.Select(r => string.Join(":::", r) + ";;;")));

    public static string OK => Enc("OK");
}

/// <summary>The app's AES-256-ECB hex cipher, with its key and zero padding.</summary>
public static class Crypto
{
    static readonly byte[] Key = Encoding.ASCII.GetBytes("YOUR-32-CHARACTER-ENCRYPTION-KEY");

    /// <summary>Server to app: UTF-8, zero-padded to 16 bytes, uppercase hex.</summary>
    public static string Encrypt(string text)
    {
        byte[] plain = Encoding.UTF8.GetBytes(text);
        Array.Resize(ref plain, (plain.Length + 15) / 16 * 16);
        using Aes aes = Aes.Create();
        aes.Key = Key;
        return Convert.ToHexString(aes.EncryptEcb(plain, PaddingMode.None));
    }

    /// <summary>App to server: hex, AES, trailing zeros stripped, Latin-1.</summary>
    public static string Decrypt(string hex)
    {
        try
        {
            if (hex.Length == 0 || hex.Length % 32 != 0) return "";
            using Aes aes = Aes.Create();
            aes.Key = Key;
            byte[] plain = aes.DecryptEcb(Convert.FromHexString(hex), PaddingMode.None);
            return Encoding.Latin1.GetString(plain).TrimEnd('\0');
        }
        catch (FormatException)
        {
            return "";
        }
    }
}
