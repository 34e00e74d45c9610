/*
 * Builds and shows a rota grid for the employee picked in cbEmployees, with one column per day
 * from dtDateFrom and one cell per 15-minute segment between m_nSegSt and m_nSegEn.
 * HandleReturnEmployee clears and rebuilds four containers: day headings in viewInner1, the grid
 * in viewInner2, time labels in viewInner3 and a "Date" corner label in viewInner4. Each of the
 * employee's entries in ep.cc whose day matches a column paints the segments it covers. Each of
 * those segments also gets a RotaException tag holding the tooltip text and an action.
 * NameText_Clicked opens the setdates page with the current date range and this page.
 */
namespace HomeCareLogger.Views
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class rotaspread : ContentPage
    {
        /// <summary>
        /// Passes this page to setdates along with both dates.
        /// </summary>
        private void NameText_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new setdates(dtDateFrom, dtDateTo, this, false));
        }
        /// <summary>
        /// Returns false without touching any view when no employee is selected, and true after the
        /// grid is rebuilt and InsertMode(0) has run. currentSeg marks the segment to highlight:
        /// cells from currentSeg-2 to currentSeg+2 get a LemonChiffon background on every day, so
        /// currentSeg 36 highlights segments 34 to 38.
        /// </summary>
        public bool HandleReturnEmployee(int currentSeg)
        {
            if (cbEmployees.SelectedIndex == -1) return (false);
            // These totals are set back to zero at the start of every rebuild.
            nExceptions = 0;
            nUnderTot = 0;
            nOverTot = 0;
            nExtraTot = 0;
            nUnacceptTot = 0;
            nCancelledTot = 0;
            int w = (int)Application.Current.MainPage.Width;
            // bScrollHooked makes sure the two handlers are attached only once, so calling this
            // method again does not stack more handlers.
            if (!bScrollHooked)
            {
                bScrollHooked = true;
                // Each scroll view copies the other's offset without animation, so the grid and
                // the time labels stay aligned while scrolling.
                scrollInner2.Scrolled += delegate (object sender, ScrolledEventArgs e) {
                    scrollInner3.ScrollToAsync(e.ScrollX, e.ScrollY, false);
                };
                scrollInner3.Scrolled += delegate (object sender, ScrolledEventArgs e) {
                    scrollInner2.ScrollToAsync(e.ScrollX, e.ScrollY, false);
                };
            }
            int y = 0;
            StackLayout s = new StackLayout { Margin = 0.5, Padding = 0.5, BackgroundColor = Color.Black, Spacing = 1, Orientation = StackOrientation.Horizontal };
            StackLayout soff = new StackLayout { Margin = 0.5, Padding = 0.5, BackgroundColor = Color.Black, Spacing = 1, Orientation = StackOrientation.Horizontal };
            // Every container is emptied first, so a repeated call replaces the grid instead of
            // adding to it.
            viewInner1.Children.Clear();
            viewInner2.Children.Clear();
            viewInner3.Children.Clear();
            viewInner4.Children.Clear();
            viewInner1.Children.Add(s, 0, 0);
            viewInner3.Children.Add(soff, 0, 0);
            StackLayout sc;
            StackLayout sd = new StackLayout { Margin = 0, Padding = 0.5, BackgroundColor = Color.Black, Spacing = 0, Orientation = StackOrientation.Vertical };
            soff.Children.Add(sd);
            Label p = new Label { TextColor = Color.Black, Margin = 0.5, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, WidthRequest = 150 * nSize / 20, HeightRequest = nSize, BackgroundColor = Color.White, FontSize = 15 * nSize / 20, Text = "Date" };
            viewInner4.Children.Add(p, 0, 0);
            Label[] tl = new Label[96];
            for (int x = m_nSegSt; x < m_nSegEn; x++)
            {
                tl[x] = new Label { TextColor = Color.Black, Margin = 0.5, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, FontSize = 8 * nSize / 20, BackgroundColor = Color.White };
                // A segment whose index is a multiple of 4 starts an hour and gets a wider left
                // margin, which draws a heavier line between hours.
                if ((x / 4) * 4 == x) tl[x].Margin = new Thickness(1, 0.5, 0.5, 0.5);
                // The index divided by 4 gives the hour, and the remainder times 15 gives the
                // minutes, so segment 37 is labelled "09:15".
                string s2 = (x / 4).ToString("00") + ":" + ((x - (x / 4) * 4) * 15).ToString("00");
                tl[x].WidthRequest = 25 * nSize / 20; tl[x].HeightRequest = nSize; tl[x].Text = s2;
                sd.Children.Add(tl[x]);
            }
            y = 1;
            sc = new StackLayout { Margin = 0, Padding = 0.5, BackgroundColor = Color.Black, Spacing = 0, Orientation = StackOrientation.Horizontal };
            // xref maps the combo box position to an index into ler.
            EmployeeRecord ep = ler[xref[cbEmployees.SelectedIndex]];
            for (int x = 0; x < m_nDays; x++)
            {
                // One slot per minute of the day; only the minute at the start of each covered
                // segment is written, at d * 15.
                string[][] s2a = new string[1440][];
                for (int a = 0; a < 1440; a++)
                {
                    s2a[a] = new string[1];
                    for (int b = 0; b < 1; b++) s2a[a][b] = "";
                }
                StackLayout s2 = new StackLayout { Margin = 0, Padding = 0.5, BackgroundColor = Color.Black, Spacing = 0, Orientation = StackOrientation.Vertical };
                Label p2 = new Label { TextColor = Color.Black, Margin = 0.5, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, WidthRequest = 150 * nSize / 20, HeightRequest = nSize, FontSize = 8 * nSize / 20 };
                DateTime dt1 = dtDateFrom.Date.AddDays(x);
                string s3 = dtDateFrom.Date.AddDays(x).ToString("ddd dd/MM");
                p2.Text = s3;
                p2.BackgroundColor = Color.Silver;
                s.Children.Add(p2);
                MyLabel[] t2 = new MyLabel[96];
                for (int b = m_nSegSt; b < m_nSegEn; b++)
                {
                    // The label arrays have 96 slots, one per quarter hour of a day, but only
                    // segments from m_nSegSt up to m_nSegEn get a label.
                    t2[b] = new MyLabel { Margin = 0.5 };
                    if ((b / 4) * 4 == b) t2[b].Margin = new Thickness(1, 0.5, 0.5, 0.5);
                    if ((b >= (currentSeg - 2)) && (b <= (currentSeg + 2))) t2[b].BackgroundColor = Color.LemonChiffon;
                    else t2[b].BackgroundColor = Color.White;
                    t2[b].WidthRequest = 25 * nSize / 20;
                    t2[b].HeightRequest = nSize;
                    t2[b].FontSize = 15 * nSize / 20;
                    t2[b].Text = "";
                    t2[b].seg = b;
                    t2[b].employeeid = ep.employeeid;
                    t2[b].szEmployee = ep.szEmployee;
                    s2.Children.Add(t2[b]);
                }

                sc.Children.Add(s2);
                y++;
                // Silver is the day heading colour when no entry changes it.
                Color clrToday = Color.Silver;
                foreach (var x2 in ep.cc)
                {
                    // dtDay is parsed with DateTime.Parse, which throws on text it cannot read,
                    // and only its date part is compared with the column's day.
                    var dt = DateTime.Parse(x2.dtDay);
                    var dt2 = dt.Date;
                    if (dt1 == dt2)
                    {
                        // arrive and leave are divided by 15 to get segments, and the end is
                        // exclusive: arrive 540 and leave 600 cover segments 36 to 39, so the
                        // 10:00 cell is not painted. When leave is not past arrive, nothing is
                        // drawn.
                        for (int d = x2.arrive / 15; d < (x2.leave / 15); d++)
                        {
                            // szColour holds a packed ARGB value with alpha in the top byte. For
                            // 0x80FF0000, clra is 0x80, clrr is 0x80FF - 0x8000 = 0xFF, and clrg
                            // and clrb are 0.
                            uint clrcode = (uint)Int32Parse(x2.szColour);
                            uint clra = (uint)(clrcode / 0x1000000);
                            uint clrr = (uint)((clrcode / 0x10000) - (clra * 0x100));
                            uint clrg = (uint)((clrcode / 0x100) - (clra * 0x10000) - (clrr * 0x100));
                            uint clrb = (uint)(clrcode - (clra * 0x1000000) - (clrr * 0x10000) - (clrg * 0x100));

                            // Segments outside the shown range are skipped, although the
                            // per-minute slot below is still written.
                            if ((d >= m_nSegSt) && (d < m_nSegEn))
                            {
                                bool isCancel = false;
                                string szTip = ep.szEmployee + " - " + ep.szTelephone + "/" + ep.szMobile + "\r\n" + x2.szClient + " - " + x2.szTelephone + "\r\n" + x2.dtSt + " - " + x2.dtEn + "\r\n";
                                // An entry counts as cancelled when szPayRate starts with
                                // "Cancelled", and then the pay rate text is added to the tip.
                                if ((x2.szPayRate.Length >= 9) && (x2.szPayRate.Substring(0, 9) == "Cancelled"))
                                {
                                    isCancel = true;
                                    szTip = ep.szEmployee + " - " + ep.szTelephone + "/" + ep.szMobile + "\r\n" + x2.szClient + " - " + x2.szTelephone + "\r\n" + x2.dtSt + " - " + x2.dtEn + "\r\n" + x2.szPayRate + "\r\n";
                                }
                                if (x2.szType == "Call")
                                {
                                    t2[d].BackgroundColor = Color.FromRgba((int)clrr, (int)clrg, (int)clrb, (int)clra);
                                    if (isCancel == false)
                                    {
                                        // Cancelled calls do not change the day colour.
                                        // GetStateColor receives the colour reached so far, so
                                        // every uncancelled call on the same day can change it in
                                        // turn.
                                        clrToday = GetStateColor(x2.nState, x2.arrive, x2.dtIn, x2.dtOut, clrToday);
                                    }
                                    t2[d].FontSize = 15 * nSize / 20;
                                    t2[d].Text = "";

                                    // The first segment of the call shows clocking marks: "XX"
                                    // with no clock-in and no clock-out, "X√" with only a
                                    // clock-out, "√X" with only a clock-in, and "√√" with both.
                                    // The second segment shows the client name at half the font
                                    // size.
                                    if (x2.dtIn == "")
                                    {
                                        szTip += "No Clockings Sent";
                                        if (d == x2.arrive / 15)
                                        {
                                            t2[d].Text = "XX";
                                            if (x2.dtOut != "") t2[d].Text = "X√";
                                        }
                                        if (d == x2.arrive / 15 + 1)
                                        {
                                            t2[d].Text = x2.szClient;
                                            t2[d].FontSize = 15 * nSize / 40;
                                        }
                                    }
                                    else if (x2.dtOut == "")
                                    {
                                        szTip = szTip + "Arrived : " + dt2.ToString("dd/MM") + " " + x2.dtInNight;
                                        if (d == x2.arrive / 15)
                                        {
                                            t2[d].Text = "√X";
                                        }
                                        if (d == x2.arrive / 15 + 1)
                                        {
                                            t2[d].Text = x2.szClient;
                                            t2[d].FontSize = 15 * nSize / 40;
                                        }
                                    }
                                    else
                                    {
                                        // When clockarrive is after clockleave, the tip shows only
                                        // the arrival time.
                                        if (x2.clockarrive > x2.clockleave) szTip = szTip + "Arrived : " + dt2.ToString("dd/MM") + " " + x2.dtInNight;
                                        else szTip = szTip + "Arrived : " + dt2.ToString("dd/MM") + " " + x2.dtInNight + ", Departed : " + x2.dtOutNight;
                                        if (d == x2.arrive / 15)
                                        {
                                            t2[d].Text = "√√";
                                        }
                                        if (d == x2.arrive / 15 + 1)
                                        {
                                            t2[d].Text = x2.szClient;
                                            t2[d].FontSize = 15 * nSize / 40;
                                        }
                                    }
                                    t2[d].calltype = 0;
                                    t2[d].segSt = x2.arrive / 15;
                                    t2[d].segEn = x2.leave / 15;
                                }
                                else
                                {
                                    // The colour is applied only when this cell's calltype is not
                                    // 0, so a cell already marked as a call keeps its call colour.
                                    if (t2[d].calltype != 0) t2[d].BackgroundColor = Color.FromRgba((int)clrr, (int)clrg, (int)clrb, (int)clra);
                                    szTip = ep.szEmployee + " - " + ep.szTelephone + "/" + ep.szMobile + "\r\n" + x2.szClient + "\r\n" + x2.dtSt + " - " + x2.dtEn + "\r\n";
                                    t2[d].FontAttributes = FontAttributes.None;
                                    if (x2.szType == "Absence")
                                    {
                                        t2[d].calltype = 1;
                                    }
                                    else
                                    {
                                        t2[d].calltype = 2;
                                    }
                                }

                                // Every segment of an entry gets its own tag. A cell that is
                                // covered by more than one entry therefore builds up one tag per
                                // entry.
                                RotaException rot = new RotaException();
                                rot.szEmployee = ep.szEmployee;
                                rot.segSt = x2.arrive / 15;
                                rot.segEn = x2.leave / 15;
                                rot.message = szTip;
                                // The action label depends on the kind of entry: calls offer
                                // "Edit", absences offer "Remove", and any other type offers
                                // nothing.
                                if (x2.szType == "Call")
                                {
                                    rot.calltype = 0;
                                    rot.button = "Edit";
                                }
                                else if (x2.szType == "Absence")
                                {
                                    rot.calltype = 1;
                                    rot.button = "Remove";
                                }
                                else
                                {
                                    rot.calltype = 2;
                                    rot.button = "";
                                }
                                rot.type = 4; rot.rotaid = x2.docid; rot.notes = x2.szNotes;
                                t2[d].Tags.Add(rot);
                            }
                            s2a[d * 15][0] = x2.szClient;
                        }
                    }
                }
                // The heading is coloured only after every entry for that day has been processed.
                p2.BackgroundColor = clrToday;
            }

            viewInner2.Children.Add(sc, 0, 0);
            // InsertMode(0) runs only after the new grid is in place.
            InsertMode(0);
            return (true);
        }
    }
}
