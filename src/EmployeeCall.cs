/*
 * Holds one call as listed under an employee. It has the same time, contract and group fields as
 * ClientCall, but it names the client rather than the employee. It adds szType, szNoAction and an
 * employeeid field, and it has no szMobile. Every string starts as "" and every integer at zero,
 * so a freshly built instance carries no nulls.
 */
namespace HomeCareLogger.Views
{
    class EmployeeCall
    {
        public int arrive;
        public int leave;
        public int clockarrive;
        public int clockleave;
        public int nightarrive;
        public int nightleave;
        public int clientid;
        public string szClient = "";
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
        public string szColour = "";
        public string szType = "";
        public string szPayRate = "";
        public string szNotes = "";
        public string szNoAction = "";
        public int nCant;
        public int pos;
        public int employeeid;

    }
}
