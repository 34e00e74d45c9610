/*
 * Groups one client's data: name, id and group, the client's ClientCall, ContractCall, RespiteCall
 * and Funder lists, and a telephone number. Each list is created empty, so callers can add to it
 * without a null check.
 */
using System.Collections.Generic;

namespace HomeCareLogger.Views
{
    class ClientRecord
    {
        public int clientid;
        public string szClient = "";
        public int nGroupID;
        public List<ClientCall> cc = new List<ClientCall>();
        public List<ContractCall> cn = new List<ContractCall>();
        public List<RespiteCall> cr = new List<RespiteCall>();
        public List<Funder> cf = new List<Funder>();
        public string hasCalls = "0";
        public string szTelephone = "";
    }
}
