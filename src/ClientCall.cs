/*
 * Holds one call as seen from a client's side: the day, the start and end, the clocked and night
 * times both as integers and as strings, plus the employee, contract, group and document ids and
 * display text. Every string field starts as "" and every integer at zero, so an unfilled instance
 * has no nulls to guard against.
 */
namespace HomeCareLogger.Views
{
    class ClientCall
    {
        public int    arrive;
        public int    leave;
        public int    clockarrive;
        public int    clockleave;
        public int    nightarrive;
        public int    nightleave;
        public int    employeeid;
        public string szEmployee = "";
        public string dtDay = "";
        public string dtSt = "";
        public string dtEn = "";
        public string dtStNight = "";
        public string dtEnNight = "";
        public string dtClockDay = "";
        public string dtIn = "";
        public string dtOut = "";
        public string dtInNight = "";
        public string dtOutNight = "";
        public int nState;
        public int contractid;
        public int groupid;
        public int docid;
        public string szTelephone = "";
        public string szMobile = "";
        public string szColour = "";
        public string szPayRate = "";
        public string szNotes = "";
        public int nCant;
        public int pos;

    }
}
