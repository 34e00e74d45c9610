/*
 * Groups one employee's name, group, job function and phone numbers with that employee's
 * EmployeeCall list, which starts empty; hasCalls is a string that starts as "0".
 */
using System.Collections.Generic;
namespace HomeCareLogger.Views
{
    class EmployeeRecord
    {
        public int employeeid;
        public string szEmployee = "";
        public int nGroupID;
        public List<EmployeeCall> cc = new List<EmployeeCall>();
        public string hasCalls = "0";
        public string szJobFunction = "";
        public string szTelephone = "";
        public string szMobile = "";
    }
}
