using System;
using System.Collections.Generic;
using Plugin.Geolocator;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class Permission3
    {
        /// <summary>
        /// Public mutable fields with no validation; ID and State stay 0 until assigned.
        /// </summary>
        public string Name = "";
        public int ID;
        public int State = 0;
    }
    public class Permission2
    {
        public string Name = "";
        public Boolean State = false;
        /// <summary>
        /// Starts as an empty list, so entries can be added to a new instance without a null check.
        /// </summary>
        public List<Permission3> JF = new List<Permission3>();
    }

    public class User
    {
        public string Name = "";
        public string SETID = "";
        public string Online = "";
        public int ID;
        public int DID;
        /// <summary>
        /// Defaults to the string "0", unlike the other string fields, which start empty.
        /// </summary>
        public string Password = "0";

        public int CarePlans = 0;
        public int RiskAssessments = 0;
        public int HealthAssessments = 0;
        public int BodyMap = 0;
        public int SocialCare = 0;
        public int Readings = 0;
        public int StaffDetails = 0;

        public int DCM = 0;
        public int Rota = 0;
        public int Evaluations = 0;
        public int Messages = 0;
        public int Optimised = 0;

        public int Clients = 0;
        public int Alarms = 0;
        /// <summary>
        /// Both lists start empty and non-null, but as public fields they can be reassigned.
        /// </summary>
        public List<Permission2> Area = new List<Permission2>();
        public List<Permission3> JF = new List<Permission3>();

        /// <summary>
        /// Nothing here keeps these strings in step with the Area and JF lists.
        /// </summary>
        public string szArea = "";
        public string szJF = "";
    }
}
