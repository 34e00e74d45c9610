/*
 * Data holder for one respite call, with integer and string start and end values, a day,
 * description and location text.
 */
namespace HomeCareLogger.Views
{
    class RespiteCall
    {
        public int nSt;
        public int nEn;
        public string dtDay = "";
        public string St    = "";
        public string En    = "";
        public string szDesc = "";
        public string szLoc = "";
        public int nDID;
        public int pos;
    }
}
