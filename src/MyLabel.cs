/*
 * A Label that carries extra per-slot data: segment bounds, call type, rota and employee ids, a
 * date, a saved colour and a list of RotaException tags. The segment and call type fields start at
 * -1, and the text is drawn black.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace HomeCareLogger.Views
{
    class MyLabel : Label
    {
        public int seg = -1;
        public int segSt = -1;
        public int segEn = -1;
        public int calltype = -1;
        public int rotaID;
        public Color savedColor;
        public DateTime dt;
        public string szEmployee = "";
        public int employeeid;
        public bool tagged;
        public List<RotaException> Tags = new List<RotaException>();
        public MyLabel(){ TextColor = Color.Black; }
    }
}
