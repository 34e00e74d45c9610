// Part of the office-server stand-in (see Program.cs): server functions the app calls.
namespace GPSService;

/// <summary>
/// The server functions: each public static method named as the app names the function takes the
/// request and returns the reply. The other parts of this partial class are one file an area.
/// </summary>
public static partial class Functions
{
}
