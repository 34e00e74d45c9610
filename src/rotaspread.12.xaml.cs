/*
 * Declares plain data holders for the rota spread page: a RotaDay holds named RotaArea groups,
 * each holding a list of ClientSummaryCall records, so a day's calls are reached by going from day
 * to area to call. MySummaryLabel is a Xamarin.Forms Label that carries its own list of calls plus
 * integer, colour and date fields alongside the text it shows. StorageType pairs an integer ID
 * with a description. None of these types has behaviour, and each instance owns its own lists.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Plugin.Geolocator;


namespace HomeCareLogger.Views
{
    using HomeCareLogger.ViewModels;
    using HomeCareLogger.Models;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    class RotaDay
    {
        public string szDescription = "";
        /// <summary>
        /// Each day starts with an empty, non-null area list, so callers can add areas without a
        /// null check.
        /// </summary>
        public List<RotaArea> lra = new List<RotaArea>();
    }

    class RotaArea
    {
        public string szDescription = "";
        /// <summary>
        /// Each area starts with its own empty call list.
        /// </summary>
        public List<ClientSummaryCall> lcr = new List<ClientSummaryCall>();
    }

    public class ClientSummaryCall
    {
        public int clientid;
        public int arrive;
        public int leave;
        public int clockarrive;
        public int clockleave;
        public int employeeid;
        public int nState;
        public int contractid;

        public int groupid;
        public int docid;
        public int nCant;

        public int pos;
        public int length;
        public bool bOvrngt;

        /// <summary>
        /// String fields start as empty strings, so reading one before it is set gives "" rather
        /// than null; hasCalls alone starts as the text "0".
        /// </summary>
        public string szClient = "";
        public string hasCalls = "0";
        public string szClientTelephone = "";
        public string szArea = "";
        public string szEmployee = "";
        public string dtDay = "";
        public string dtSt = "";
        public string dtEn = "";
        public string dtIn = "";
        public string dtOut = "";
        public string szEmployeeTelephone = "";
        public string szMobile = "";

        public string szColour = "";
        public string szPayRate = "";
        public string szNotes = "";
    }

    public class MySummaryLabel : Label
    {
        /// <summary>
        /// One label can hold several calls; the list starts empty, never null.
        /// </summary>
        public List<ClientSummaryCall> Tags = new List<ClientSummaryCall>();

        public int employeeid;
        public int rotaID;
        /// <summary>
        /// The segment and call type fields start at -1, while employeeid and rotaID start at 0.
        /// </summary>
        public int seg = -1;
        public int segSt = -1;
        public int segEn = -1;
        public int calltype = -1;
        public string szEmployee = "";
        public Color savedColor;
        public bool tagged = false;
        public DateTime dt;
    }

    public class StorageType
    {
        public int ID;
        public string description = "";
    }


    public partial class rotaspread : ContentPage
    {
    }
}
