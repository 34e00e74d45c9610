/*
 * Public data holder for one contract call entry. Its string fields start as "" and its integer
 * fields at zero until the code that fills it sets them.
 */
namespace HomeCareLogger.Views
{
    public class ContractCall
    {
        public string szDesc = "";
        public string dtDay = "";
        public int nSt;
        public string St = "";
        public int nDur;
        public string En = "";
        public int nReq;
        public int nDID;
        public int nGID;
        public int nLock;
        public int nNextSegment;
        public int nPrevSegment;
        public int pos;
    }
}
