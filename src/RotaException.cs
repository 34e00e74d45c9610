using Xamarin.Forms;

namespace HomeCareLogger.Views
{
    /// <summary>
    /// Rota warning. calltype, type, segSt and segEn start at -1 instead of zero, and szDisplayText
    /// starts as an empty FormattedString, not null.
    /// </summary>
    public class RotaException
    {
        public int contractid;
        public string message { get; set; } = "";
        public int rotaid;
        public string button = "";
        public int calltype = -1;
        public int type = -1;
        public int segSt = -1;
        public int segEn = -1;
        public string szEmployee = "";
        public string notes { get; set; } = "";
        public string standOutMessage = "";
        public FormattedString szDisplayText = new FormattedString();
        // What the slot popup (rotaspread.5 ShowPopup) binds to: the warning mark, the Edit button
        // and the notes line.
        public bool bIsExceptional => (type >= 0 && type <= 3) || standOutMessage != "";
        public bool bIsWorkingCall => button == "Edit";
        public bool bHasNotes => notes != "";
    }
}
