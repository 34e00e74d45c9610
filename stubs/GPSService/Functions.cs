// Part of the office-server stand-in (see Program.cs): server functions the app calls.
namespace GPSService;

/// <summary>
/// The server functions: each public static method named as the app names the function takes the
/// request and returns the reply. The other parts of this partial class are one file an area.
/// </summary>
public static partial class Functions
{
    /// <summary>The area names of a quoted list such as 'North','South' or '','North', as a JSON array
    /// for "IN (SELECT value FROM json_each(@p0))".</summary>
    static string AreaList(string list) =>
        System.Text.Json.JsonSerializer.Serialize(System.Text.RegularExpressions.Regex.Matches(list, "'([^']*)'").Select(m => m.Groups[1].Value).Where(a => a != ""));
}
