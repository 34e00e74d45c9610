/*
 * Rebuilds the rota spread grid for one day in 15-minute slots, showing only the slots from
 * m_nSegSt to m_nSegEn. In m_nMode 1 it builds one block of rows per client from lcr; in m_nMode 0
 * it builds one row per employee from ler. Each slot cell is a MyLabel, coloured from required
 * against actual calls, from clocking state or from the item's own colour, and it carries
 * RotaException tags that the tap handlers read back. A single tap highlights the cells of the
 * same rota entry or contract. A double tap opens a popup of tags, allocates in insert mode, or
 * narrows the range to one contract in manual entry. The exception totals are reset before the
 * build and added to while cells are coloured, then summed into nExceptions at the end, after
 * which InsertMode(0) runs.
 */
using HomeCareLogger;
using Plugin.Geolocator;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;



namespace HomeCareLogger.Views
{
    public partial class rotaspread : ContentPage
    {
        /// <summary>
        /// The grid is rebuilt only when szIn is non-null; the string's content is never read.
        /// currentSeg is a slot index, the minute of the day divided by 15, and is used to pick the
        /// scroll target and the tinted cells. The tap recognizers are created anew on each call
        /// and attach only to the fresh labels built below, because every panel is cleared first.
        /// The method returns true on every path, after nExceptions is resummed and InsertMode(0)
        /// runs, and that includes the null case.
        /// </summary>
        public bool HandleReturn(string szIn, int currentSeg)
        {
            if (szIn != null)
            {
                // The single tap walks viewInner2 three levels deep and casts each level: first to
                // StackLayout (the block), then to StackLayout (a row), then to MyLabel (a slot
                // cell). This matches the st5 → st2 → ls[j] nesting built later. A child of any
                // other type at any level throws InvalidCastException, so anything added to these
                // containers must keep that shape.
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                tapGestureRecognizer.Tapped += async (s, e) =>
                {
                    // While m_bRead is set, neither tap handler changes anything. In insert mode
                    // the single tap leaves every cell as it is.
                    if (m_bRead)
                        return;
                    if (!bInsertMode)
                    {
                        MyLabel label = (MyLabel)s;
                        // On a call cell (calltype 0), cells of any other calltype go back to
                        // savedColor and lose their tag. Call cells with the same rotaID turn
                        // DarkSlateGray and are tagged, so every slot of one rota entry lights up
                        // together. Call cells with a different rotaID keep whatever colour they
                        // have.
                        if (label.calltype == 0)
                        {
                            foreach (var con in viewInner2.Children)
                            {
                                StackLayout sc = (StackLayout)con;
                                foreach (var st in sc.Children)
                                {
                                    StackLayout sc1 = (StackLayout)st;
                                    foreach (var l in sc1.Children)
                                    {
                                        MyLabel myLabel = (MyLabel)l;
                                        if (label.calltype != myLabel.calltype)
                                        {
                                            myLabel.BackgroundColor = myLabel.savedColor;
                                            myLabel.tagged = false;
                                        }
                                        else if (label.rotaID == myLabel.rotaID)
                                        {
                                            myLabel.BackgroundColor = Color.DarkSlateGray;
                                            myLabel.tagged = true;
                                        }
                                    }
                                }
                            }
                        }
                        else if (label.calltype == 1)
                        {
                            // On a calltype 1 cell in view 2, cells of the same type are grouped
                            // by the contractid of their first Tag. Tags[0] is read only after
                            // both Count checks, so a cell with no tags is never matched. In any
                            // other view, this branch only clears the cells of other types.
                            if (m_nView == 2)
                            {
                                foreach (var con in viewInner2.Children)
                                {
                                    StackLayout sc = (StackLayout)con;
                                    foreach (var st in sc.Children)
                                    {
                                        StackLayout sc1 = (StackLayout)st;
                                        foreach (var l in sc1.Children)
                                        {
                                            MyLabel myLabel = (MyLabel)l;
                                            if (label.calltype != myLabel.calltype)
                                            {
                                                myLabel.BackgroundColor = myLabel.savedColor;
                                                myLabel.tagged = false;
                                            }
                                            else if (label.Tags.Count() > 0 && myLabel.Tags.Count() > 0 && (label.Tags[0].contractid == myLabel.Tags[0].contractid))
                                            {
                                                myLabel.BackgroundColor = Color.DarkSlateGray;
                                                myLabel.tagged = true;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (var con in viewInner2.Children)
                                {
                                    StackLayout sc = (StackLayout)con;
                                    foreach (var st in sc.Children)
                                    {
                                        StackLayout sc1 = (StackLayout)st;
                                        foreach (var l in sc1.Children)
                                        {
                                            MyLabel myLabel = (MyLabel)l;
                                            if (label.calltype != myLabel.calltype)
                                            {
                                                myLabel.BackgroundColor = myLabel.savedColor;
                                                myLabel.tagged = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (label.calltype == -1)
                        {
                            // A calltype -1 cell clears every highlight in the grid back to its
                            // savedColor.
                            foreach (var con in viewInner2.Children)
                            {
                                StackLayout sc = (StackLayout)con;
                                foreach (var st in sc.Children)
                                {
                                    StackLayout sc1 = (StackLayout)st;
                                    foreach (var l in sc1.Children)
                                    {
                                        MyLabel myLabel = (MyLabel)l;
                                        myLabel.BackgroundColor = myLabel.savedColor;
                                        myLabel.tagged = false;
                                    }
                                }
                            }
                        }

                    }
                };

                // This local function opens a modal list of the tapped cell's Tags. m_rotaid comes
                // from the cell's rotaID when that is positive. Otherwise it comes from the Tags,
                // and each pass of the loop overwrites it, so the last tag's rotaid wins. A cell
                // whose tags all carry rotaid 0, such as a contract cell, leaves m_rotaid at 0 and
                // no popup opens. m_rotaid is set even when no popup follows. Cells with calltype
                // -1 or 2 get no popup.
                async void ShowPopup(MyLabel label)
                {
                    if (label.calltype == -1)
                        return;
                    // segArrive is taken from the tapped cell here and is captured by the row
                    // handlers below, so manual entry later starts at that cell's segSt.
                    int segArrive = label.segSt;
                    m_rotaid = 0;
                    if (label.rotaID > 0)
                    {
                        m_rotaid = label.rotaID;
                    }
                    else
                    {
                        foreach (var l in label.Tags)
                        {
                            m_rotaid = l.rotaid;
                        }
                    }
                    if (m_rotaid != 0 && !m_bRead)
                    {
                        if (label.calltype != 2)
                        {
                            // Each Tag becomes a silver Frame around a three-by-three grid. The
                            // warning image sits at column 0, row 0 and shows when bIsExceptional
                            // is set. The bound message is at column 1, row 0, the notes stack at
                            // column 1, row 1, and the Edit button at column 0, row 2, shown when
                            // bIsWorkingCall is set. These bindings read the property names from
                            // each RotaException in label.Tags.
                            CollectionView cv = new CollectionView
                            {
                                SelectionMode = SelectionMode.None,
                                ItemTemplate = new DataTemplate(() =>
                                {
                                    Label lb = new Label { TextColor = Color.Black };
                                    lb.SetBinding(Label.TextProperty, "message");
                                    Image ig = new Image();
                                    ig.SetBinding(Image.IsVisibleProperty, "bIsExceptional");
                                    ig.Source = "exclamation.png";
                                    ig.HeightRequest = 30;
                                    ig.WidthRequest = 30;
                                    Grid gf = new Grid
                                    {
                                        Margin = new Thickness(3, 3),
                                        RowDefinitions =
                                {
                                    new RowDefinition {Height=new GridLength(0, GridUnitType.Auto) },
                                    new RowDefinition {Height=new GridLength(0, GridUnitType.Star) },
                                    new RowDefinition {Height=new GridLength(0, GridUnitType.Auto) },
                                },
                                        ColumnDefinitions =
                                {
                                    new ColumnDefinition {Width=new GridLength(0, GridUnitType.Auto) },
                                    new ColumnDefinition {Width=new GridLength(0, GridUnitType.Star) },
                                    new ColumnDefinition {Width=new GridLength(0, GridUnitType.Auto) },
                                },
                                    };
                                    gf.Children.Add(ig, 0, 0);
                                    gf.Children.Add(lb, 1, 0);
                                    Button saveBtn = new Button { Text = "Edit", BackgroundColor = Color.SteelBlue, TextColor = Color.White };
                                    saveBtn.SetBinding(Button.IsVisibleProperty, "bIsWorkingCall");
                                    Frame fr = new Frame
                                    {
                                        CornerRadius = 5,
                                        Margin = new Thickness(1, 1),
                                        Padding = new Thickness(7, 7),
                                        HasShadow = true,
                                        BackgroundColor = Color.Silver,
                                        Content = gf
                                    };
                                    // Children.Add takes the column first and then the row, so the
                                    // button lands in the bottom-left cell under the image.
                                    gf.Children.Add(saveBtn, 0, 2);
                                    Label nts = new Label { Margin = new Thickness(7, 2) };
                                    nts.SetBinding(Label.TextProperty, "notes");
                                    nts.SetBinding(Label.IsVisibleProperty, "bHasNotes");
                                    StackLayout sl = new StackLayout
                                    {
                                        Padding = new Thickness(5, 2),
                                        Margin = new Thickness(5, 5),
                                        Orientation = StackOrientation.Vertical,
                                        Children = { nts }
                                    };
                                    gf.Children.Add(sl, 1, 1);
                                    var frameTap = new TapGestureRecognizer();
                                    // Tapping a row and pressing its Edit button do the same work.
                                    // They leave the popup, load the rota entry for the field
                                    // m_rotaid through DataAccess, and on success switch to manual
                                    // entry (m_nMode 5, m_nView 11) starting at segArrive. No row
                                    // reads its own Tag's id: the entry opened is the one in
                                    // m_rotaid when the row is tapped.
                                    frameTap.Tapped += (s1, e1) =>
                                    {
                                        Frame frame = s1 as Frame;
                                        if (frame != null)
                                        {
                                            // The frame path leaves through SendBackButtonPressed,
                                            // while the button path pops the modal directly. In
                                            // both paths this happens before the data is loaded.
                                            SendBackButtonPressed();
                                            DataAccess da = new DataAccess();
                                            // When GetRotaEntry returns false, the frame's
                                            // Triggers are cleared and the mode, view and title
                                            // stay unchanged.
                                            if (da.GetRotaEntry(m_rotaid))
                                            {
                                                // Mode, view, start slot and title are all set
                                                // before InitData and then UpdateData run for the
                                                // new m_nView. This is the same order the mode-5
                                                // double-tap path uses.
                                                m_nMode = 5;
                                                m_nView = 11;
                                                m_nStart = segArrive;
                                                viewTitle.Text = "Manual Entry of " + da.szTitle;
                                                InitData(m_nView);
                                                UpdateData(m_nView);
                                            }
                                            else
                                                fr.Triggers.Clear();
                                        }
                                    };
                                    saveBtn.Clicked += (s2, e2) =>
                                    {
                                        Application.Current.MainPage.Navigation.PopModalAsync(true);
                                        DataAccess da = new DataAccess();
                                        if (da.GetRotaEntry(m_rotaid))
                                        {
                                            m_nMode = 5;
                                            m_nView = 11;
                                            m_nStart = segArrive;
                                            viewTitle.Text = "Manual Entry of " + da.szTitle;
                                            InitData(m_nView);
                                            UpdateData(m_nView);
                                        }
                                        else
                                            fr.Triggers.Clear();
                                    };
                                    fr.GestureRecognizers.Add(frameTap);
                                    return fr;
                                })
                            };
                            // The list shows the tapped cell's own Tags. A slot covered by several
                            // contracts or calls therefore lists one row for each tag it collected
                            // during the build.
                            cv.ItemsSource = label.Tags;
                            CloseButton button = new CloseButton
                            {
                                Text = "Close",
                                BackgroundColor = Color.DarkGray
                            };
                            StackLayout sl2 = new StackLayout
                            {
                                Padding = new Thickness(30, 30),
                                Orientation = StackOrientation.Vertical,
                                BackgroundColor = Color.White,
                                Children = { cv, button }
                            };
                            // The close button is given the popup through owner. The modal push is
                            // awaited, so ShowPopup returns only after it completes.
                            Popup<string> popup = new Popup<string>(sl2);
                            button.owner = popup;
                            await Application.Current.MainPage.Navigation.PushModalAsync(popup);
                            return;
                        }
                    }
                }

                TapGestureRecognizer tapGestureRecognizer2 = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 2
                };
                // Double tap outside insert mode opens the popup. In insert mode it places the
                // Allocate or Reallocate chosen on the exception row (ClickAlloc); in manual entry
                // (mode 5) it instead selects the contract in m_contractid and narrows the visible
                // slot range to that contract's time.
                tapGestureRecognizer2.Tapped += async (s, e) =>
                {
                    if (m_bRead)
                        return;
                    if (!bInsertMode)
                    {
                        MyLabel label = (MyLabel)s;
                        ShowPopup(label);
                        return;
                    }
                    if (m_nMode != 5)
                    {
                        ClickAlloc(s, e);
                        return;
                    }

                    // When m_contractid is -1, the double tap in manual entry does nothing.
                    // Otherwise, every contract in lcr[0].cn that falls on dtDateFrom's date and
                    // has that nDID resets the visible slot range, so lcr must hold at least one
                    // entry. Minutes become slots by dividing by 15: nSt 540 with nDur 30 gives
                    // m_nSegSt 36 and m_nSegEn 38.
                    if (m_contractid != -1)
                    {
                        bool nFound = false;

                        foreach (ContractCall c in lcr[0].cn)
                        {
                            if (dtDateFrom.Date == DateTime.Parse(c.dtDay).Date && c.nDID == m_contractid)
                            {
                                m_nSegSt = c.nSt / 15;
                                m_nSegEn = (c.nSt + c.nDur) / 15;
                                // A linked next segment on the same day moves the end to that
                                // segment's end. For example, a next segment at nSt 570 with nDur
                                // 30 makes m_nSegEn 40. The inner test repeats the outer one, so
                                // the while body runs once and breaks. Only the immediate
                                // neighbour is followed, never a longer chain.
                                if (c.nNextSegment > 0)
                                {
                                    foreach (ContractCall c1 in lcr[0].cn)
                                    {
                                        if (c1.nDID == c.nNextSegment && dtDateFrom.Date == DateTime.Parse(c1.dtDay).Date)
                                        {
                                            while (c.nNextSegment > 0)
                                            {
                                                if (dtDateFrom.Date == DateTime.Parse(c1.dtDay).Date && c1.nDID == c.nNextSegment)
                                                {
                                                    m_nSegEn = (c1.nSt + c1.nDur) / 15;
                                                    nFound = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                // A linked previous segment moves the start back in the same way,
                                // to its own nSt divided by 15, so a split contract shows its
                                // whole span.
                                if (c.nPrevSegment > 0)
                                {
                                    foreach (ContractCall c1 in lcr[0].cn)
                                    {
                                        if (c1.nDID == c.nPrevSegment && dtDateFrom.Date == DateTime.Parse(c1.dtDay).Date)
                                        {
                                            while (c.nPrevSegment > 0)
                                            {
                                                if (dtDateFrom.Date == DateTime.Parse(c1.dtDay).Date && c1.nDID == c.nPrevSegment)
                                                {
                                                    m_nSegSt = c1.nSt / 15;
                                                    nFound = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The picked contract is shown in green, and the number, notes and
                                // employee fields are cleared. InitData and UpdateData then run
                                // with m_bConfirm reset between them, and nExceptions is resummed
                                // from the totals as they stand once UpdateData returns.
                                m_contract.Text = c.szDesc;
                                m_contract.BackgroundColor = Color.PaleGreen;
                                m_contractid = c.nDID;
                                numResult.Text = "0";
                                m_notes.Text = "";
                                m_employee.Text = "";
                                m_actualNumber.Text = "";
                                m_actualNumberText.BackgroundColor = Color.White;
                                m_employeeText.BackgroundColor = Color.White;
                                m_notesText.BackgroundColor = Color.White;
                                InitData(m_nView);
                                m_bConfirm = false;
                                UpdateData(m_nView);
                                nExceptions = nUnderTot + nOverTot + nUnacceptTot + nExtraTot + nCancelledTot;
                            }
                        }
                    }
                };

                // Every total starts at zero on each build. Mode 1 clears them again and adds to
                // nUnderTot and nOverTot as it colours cells, and their sum reaches nExceptions
                // after the build.
                nExceptions = 0;
                nUnderTot = 0;
                nOverTot = 0;
                nExtraTot = 0;
                nUnacceptTot = 0;
                nCancelledTot = 0;
                // Each row built assigns this when it reaches slot currentSeg - 2, so the last row
                // built wins. It stays null when that slot lies outside the visible range, and
                // then no scroll happens.
                Label labelToScroll = null; 
                // The time header and the grid scroll as a pair. Each handler sets the other
                // side's block flag before mirroring, so the echoed Scrolled event does not bounce
                // back. UnblockScroll must clear the flags afterwards. The first rebuild hooks
                // them; later rebuilds keep the same pair.
                if (!bScrollHooked)
                {
                    bScrollHooked = true;
                    scrollInner2.Scrolled += (sender, e) =>
                    {
                        if (bBlockScroll2)
                            return;
                        bBlockScroll3 = true;
                        scrollInner3.ScrollToAsync(e.ScrollX, e.ScrollY, false);
                        UnblockScroll();
                    };
                    scrollInner3.Scrolled += (sender, e) =>
                    {
                        if (bBlockScroll3)
                            return;
                        bBlockScroll2 = true;
                        scrollInner2.ScrollToAsync(e.ScrollX, e.ScrollY, false);
                        UnblockScroll();
                    };
                }
                int nCount = 0;
                // st is the left column of row names, placed in viewInner1, and st1 is the time
                // header, placed in viewInner3. One name label joins st for every grid row built,
                // with the same nSize height, which keeps the names level with the rows beside
                // them.
                StackLayout st = new StackLayout();
                st.Margin = 0.5;
                st.Padding = 0.5;
                st.BackgroundColor = Color.Black;
                st.Spacing = 1;
                st.Orientation = StackOrientation.Vertical;

                StackLayout st1 = new StackLayout();
                st1.Margin = 0.5;
                st1.Padding = 0.5;
                st1.BackgroundColor = Color.Black;
                st1.Spacing = 1;
                st1.Orientation = StackOrientation.Vertical;

                // All four panels are emptied before anything is added, so the labels and gesture
                // hookups from the previous build are dropped and are not repeated.
                viewInner1.Children.Clear();  
                viewInner2.Children.Clear();  
                viewInner3.Children.Clear();  
                viewInner4.Children.Clear();
                viewInner1.Children.Add(st, 0, 0);
                viewInner3.Children.Add(st1, 0, 0);
                StackLayout st4 = new StackLayout();
                st4.Margin = 0;
                st4.Padding = 0.5;
                st4.BackgroundColor = Color.Black;
                st4.Spacing = 0;
                st4.Orientation = StackOrientation.Horizontal;
                st1.Children.Add(st4);

                // The corner cell in viewInner4 shows the shown day in "ddd dd/MM" form. Sizes
                // scale with nSize over 20: at nSize 20 a name cell is 75 wide, a slot cell 25
                // wide, both 20 high, with a 15-point font.
                Label l1 = new Label();
                l1.TextColor = Color.Black;
                l1.Margin = 0.5;
                l1.VerticalTextAlignment = TextAlignment.Center;
                l1.HorizontalTextAlignment = TextAlignment.Start;
                l1.WidthRequest = 75 * nSize / 20;
                l1.HeightRequest = nSize;
                l1.BackgroundColor = Color.White;
                l1.FontSize = 15 * nSize / 20;
                l1.Text = dtDateFrom.Date.ToString("ddd dd/MM");
                viewInner4.Children.Add(l1, 0, 0);

                // The time header has one label per visible slot. Slot i covers minutes i*15 to
                // i*15+14, and the 96 slots cover a day. Only indexes m_nSegSt to m_nSegEn - 1 are
                // filled, so m_nSegEn must not exceed 96.
                Label[] timeLabels = new Label[96];
                for (int i = m_nSegSt; i < m_nSegEn; i++)
                {
                    timeLabels[i] = new Label();
                    timeLabels[i].TextColor = Color.Black;
                    timeLabels[i].Margin = 0.5;
                    // When i is a multiple of 4, the slot starts a full hour and gets a left
                    // margin of 1 instead of 0.5, which draws a heavier hour line. The grid cells
                    // below use the same rule.
                    if (i == (i / 4) * 4)
                        timeLabels[i].Margin = new Thickness(1, 0.5, 0.5, 0.5);
                    timeLabels[i].VerticalTextAlignment = TextAlignment.Center;
                    timeLabels[i].HorizontalTextAlignment = TextAlignment.Start;
                    timeLabels[i].FontSize = 8 * nSize / 20;
                    timeLabels[i].BackgroundColor = Color.White;
                    // For slot 37, the hour is 37 / 4 = 9 and the minutes are (37 - 36) * 15 = 15,
                    // so the label reads "09:15".
                    string szTemp = string.Format("{0:00}:{1:00}", i / 4, (i - (i / 4) * 4) * 15);
                    timeLabels[i].WidthRequest = 25 * nSize / 20;
                    timeLabels[i].HeightRequest = nSize;
                    timeLabels[i].Text = szTemp;
                    st4.Children.Add(timeLabels[i]);
                }

                // Mode 1 builds one block per client in lcr. It takes the contracts in cn with
                // their required numbers, the booked calls in cc, and the ranges in cr, each
                // filtered to dtDateFrom's date.
                if (m_nMode == 1)
                {
                    nCount = 1;
                    // Work Contracts
                    StackLayout st5 = new StackLayout();
                    st5.Margin = 0;
                    st5.Padding = 0.5;
                    st5.BackgroundColor = Color.Black;
                    st5.Spacing = 0;
                    st5.Orientation = StackOrientation.Vertical;
                    nUnderTot = 0;
                    nOverTot = 0;
                    nExtraTot = 0;
                    nUnacceptTot = 0;
                    nCancelledTot = 0;

                    foreach (var lc in lcr)
                    {
                        int nMax = 0;
                        int[] numSegs;

                        // With expand on, every overlapping item gets its own row through its pos.
                        // With expand off, all items of a client share a single row and the cells
                        // show sums instead.
                        if (expand)
                        {
                            // pos is worked out minute by minute. Each minute of a contract bumps
                            // that minute's count, and pos takes the deepest count it meets. A pos
                            // that is already larger lifts the count, so the item keeps one row
                            // through its whole span. An nLeave of 1439 is treated as 1440, so a
                            // contract ending at 23:59 also fills the last minute. Two overlapping
                            // contracts get pos 1 and 2, and nMax1 becomes 2.
                            int[] numCalls2 = new int[1440];
                            for (int j = 0; j < 1440; j++)
                                numCalls2[j] = 0;
                            int nMax1 = 0;
                            foreach (var c in lc.cn)
                            {
                                DateTime dt1 = DateTime.Parse(c.dtDay).Date;
                                if (dtDateFrom.Date == dt1)
                                {
                                    int nLeave = c.nSt + c.nDur;
                                    if (nLeave == 1439)
                                        nLeave = 1440;
                                    for (int j = c.nSt; j < nLeave; j++)
                                    {
                                        numCalls2[j]++;
                                        if (c.pos < numCalls2[j])
                                            c.pos = numCalls2[j];
                                        else if (c.pos > numCalls2[j])
                                            numCalls2[j] = c.pos;
                                        if (nMax1 < numCalls2[j])
                                            nMax1 = numCalls2[j];
                                    }
                                }
                            }
                            // Every minute is raised to the deepest contract layer, so calls
                            // always stack below all contract rows. With nMax1 at 2, a call that
                            // overlaps nothing else still gets pos 3.
                            for (int j = 0; j < 1440; j++)
                            {
                                numCalls2[j] = nMax1;
                            }
                            foreach (var c in lc.cc)
                            {
                                if (dtDateFrom.Date != DateTime.Parse(c.dtDay).Date)
                                    continue;
                                // Calls index by their arrive and leave minutes without the 1439
                                // adjustment, so leave must not exceed 1440 or the array index
                                // throws.
                                for (int j = c.arrive; j < c.leave; j++)
                                {
                                    numCalls2[j]++;
                                    if (c.pos < numCalls2[j])
                                        c.pos = numCalls2[j];
                                    else if (c.pos > numCalls2[j])
                                        numCalls2[j] = c.pos;
                                }
                            }
                            // nMax is the number of rows built for this client. It is at least 1,
                            // even when nothing falls on the shown day.
                            for (int j = 0; j < 1440; j++)
                            {
                                if (numCalls2[j] > nMax)
                                    nMax = numCalls2[j];
                            }
                            if (nMax == 0)
                                nMax = 1;
                        }
                        else
                        {
                            // In collapsed mode every contract and call is put on row 1, so the
                            // single row holds them all.
                            foreach (var c in lc.cn)
                            {
                                c.pos = 1;
                            }
                            foreach (var c in lc.cc)
                            {
                                c.pos = 1;
                            }
                            nMax = 1;
                        }

                        // numCalls[minute][row] records who occupies a cell; in mode 1 that is the
                        // employee. The expand check reads it before a call is placed. The other
                        // arrays are indexed by slot, although they are sized 1440. numSegs sums
                        // the required numbers, numSegs1 the actual calls, numExtraSegs the calls
                        // with no contract, numOverSegs the calls placed so far, and the two under
                        // arrays hold clocking marks.
                        string[][] numCalls = new string[1440][];
                        for (int j = 0; j < 1440; j++)
                        {
                            numCalls[j] = new string[nMax];
                            for (int k = 0; k < nMax; k++)
                                numCalls[j][k] = "";
                        }
                        numSegs = new int[1440];
                        int[] numSegs1 = new int[1440];
                        int[] numUnderSegs = new int[1440];
                        int[] numUnderSegList = new int[1440];
                        int[] numOverSegs = new int[1440];
                        int[] numExtraSegs = new int[1440];
                        for (int j = 0; j < 1440; j++)
                        {
                            numSegs[j] = 0;
                            numSegs1[j] = 0;
                            numUnderSegs[j] = 0;
                            numUnderSegList[j] = 0;
                            numOverSegs[j] = 0;
                            numExtraSegs[j] = 0;
                        }

                        // One grid row is built per layer i. Its name label goes into st, so the
                        // left column lines up with this row.
                        for (int i = 0; i < nMax; i++)
                        {
                            StackLayout st2 = new StackLayout();
                            st2.Margin = 0;
                            st2.Padding = 0.5;
                            st2.BackgroundColor = Color.Black;
                            st2.Spacing = 0;
                            st2.Orientation = StackOrientation.Horizontal;

                            Label l = new Label();
                            l.TextColor = Color.Black;
                            l.Margin = 0.5;
                            l.VerticalTextAlignment = TextAlignment.Center;
                            l.HorizontalTextAlignment = TextAlignment.Start;
                            l.WidthRequest = 75 * nSize / 20;
                            l.HeightRequest = nSize;
                            l.FontSize = 8 * nSize / 20;
                            l.Text = lc.szClient;
                            l.BackgroundColor = Color.White;
                            st.Children.Add(l);

                            // ls holds this row's slot cells by slot index. Entries outside
                            // m_nSegSt to m_nSegEn - 1 stay null, which is why every later write
                            // checks that range first. All cells share the same two tap
                            // recognizers, and savedColor is what the single tap restores.
                            MyLabel[] ls = new MyLabel[96];
                            Color bc = Color.Silver;

                            for (int j = m_nSegSt; j < m_nSegEn; j++)
                            {
                                ls[j] = new MyLabel();
                                ls[j].GestureRecognizers.Add(tapGestureRecognizer2);
                                ls[j].GestureRecognizers.Add(tapGestureRecognizer);
                                ls[j].Margin = 0.5;
                                if (j == (j / 4) * 4)
                                    ls[j].Margin = new Thickness(1, 0.5, 0.5, 0.5);

                                ls[j].VerticalTextAlignment = TextAlignment.Center;
                                ls[j].HorizontalTextAlignment = TextAlignment.Start;
                                ls[j].BackgroundColor = Color.White;
                                ls[j].savedColor = ls[j].BackgroundColor;
                                ls[j].WidthRequest = 25 * nSize / 20;
                                ls[j].HeightRequest = nSize;
                                ls[j].FontSize = 15 * nSize / 20;
                                ls[j].Text = "";
                                ls[j].seg = j;
                                st2.Children.Add(ls[j]);
                                if (j == currentSeg - 2)
                                    labelToScroll = ls[j];

                                foreach (var c in lc.cc)
                                {
                                    DateTime dt1 = DateTime.Parse(c.dtDay).Date;
                                    // Extra-call detection runs only on the first row, so each
                                    // slot is counted once. A call of the shown day with no
                                    // contract for that day turns the slot Salmon.
                                    if (i == 0 && dtDateFrom.Date == dt1)
                                    {
                                        // A call from arrive 540 to leave 600 covers slots 36 to
                                        // 39. The matching contract is looked up by comparing the
                                        // day strings, not parsed dates.
                                        if (j >= c.arrive / 15 && j < c.leave / 15)
                                        {
                                            bool bFound = false;
                                            foreach (var c2 in lc.cn)
                                            {
                                                if (c.dtDay == c2.dtDay && c2.nDID == c.contractid)
                                                    bFound = true;
                                            }
                                            if (!bFound)
                                            {
                                                numExtraSegs[j]++;
                                                ls[j].BackgroundColor = Color.Salmon;
                                            }
                                        }
                                    }
                                }
                            }

                            st5.Children.Add(st2);
                            nCount++;

                            // Contracts on this row (pos equal to i + 1) show nReq, the required
                            // number, in each visible slot. The first slot uses a 15-point font
                            // and the later slots a 10-point font.
                            foreach (var c in lc.cn)
                            {
                                if (c.pos == (i + 1))
                                {
                                    DateTime dt1 = DateTime.Parse(c.dtDay).Date;
                                    if (dtDateFrom.Date == dt1)
                                    {
                                        int nLeave = c.nSt + c.nDur;
                                        if (nLeave == 1439)
                                            nLeave = 1440;
                                        for (int j = c.nSt / 15; j < nLeave / 15; j++)
                                        {
                                            if (j >= m_nSegSt && j < m_nSegEn)
                                            {
                                                // nCalls counts every call that day booked against
                                                // this contract, across the contract's whole span
                                                // rather than per slot. numSegs and numSegs1 add up
                                                // the required and actual numbers, so contracts
                                                // overlapping in one slot add together.
                                                int nCalls = 0;
                                                if (j == c.nSt / 15)
                                                    ls[j].FontSize = 15 * nSize / 20;
                                                else
                                                    ls[j].FontSize = 10 * nSize / 20;
                                                ls[j].Text = c.nReq.ToString();
                                                ls[j].calltype = 1;
                                                foreach (var c2 in lc.cc)
                                                {
                                                    if (c.dtDay == c2.dtDay && c.nDID == c2.contractid)
                                                        nCalls++;
                                                }
                                                numSegs[j] = numSegs[j] + c.nReq;
                                                numSegs1[j] = numSegs1[j] + nCalls;
                                                string szTemp = c.St;
                                                string szTemp1 = c.En;
                                                // The description's time range follows segment
                                                // links. A next segment supplies the end time, and a
                                                // contract whose next segment is this one supplies
                                                // the start, so a split contract shows its full
                                                // span.
                                                foreach (var c1 in lc.cn)
                                                {
                                                    if (c1.nDID == c.nNextSegment && c.nNextSegment > 0)
                                                        szTemp1 = c1.En;
                                                    if (c.nDID == c1.nNextSegment && c1.nNextSegment > 0)
                                                        szTemp = c1.St;
                                                }
                                                string szDesc = lc.szClient + " - " + lc.szTelephone + "\r\n" + c.szDesc + " - Required Number: " + c.nReq.ToString() + ", Actual Number: " + nCalls.ToString() + "\r\n" + szTemp + " - " + szTemp1 + "\r\n"; 
                                                // The popup text has a bold 18-point "Contract
                                                // Details" heading, followed by the description in a
                                                // plain 15-point span.
                                                var x = new FormattedString();
                                                var y = new Span();
                                                y.FontAttributes = FontAttributes.Bold;
                                                y.FontSize = 18;
                                                y.Text = "Contract Details:\r\n";
                                                x.Spans.Add(y);
                                                y = new Span();
                                                y.FontAttributes = FontAttributes.None;
                                                y.FontSize = 15;
                                                y.Text = szDesc;
                                                x.Spans.Add(y);

                                                RotaException re = new RotaException();

                                                // If 2 are required and 1 call is booked, the slot
                                                // turns Red and nUnderTot rises by 1. An overbooked
                                                // slot turns Orange and adds the excess to nOverTot.
                                                // The total is added only on the contract's first
                                                // slot or, when that slot lies before m_nSegSt, on
                                                // the first visible slot, so each contract counts
                                                // once per row.
                                                if (nCalls < c.nReq)
                                                {
                                                    ls[j].BackgroundColor = Color.Red;
                                                    re.type = 0;
                                                    if (j == c.nSt / 15 || m_nSegSt == j)
                                                        nUnderTot += c.nReq - nCalls;
                                                }
                                                else if (nCalls > c.nReq)
                                                {
                                                    ls[j].BackgroundColor = Color.Orange;
                                                    re.type = 1;
                                                    if (j == c.nSt / 15 || m_nSegSt == j)
                                                        nOverTot += (nCalls - c.nReq);
                                                }
                                                else if (nCalls == c.nReq)
                                                {
                                                    ls[j].BackgroundColor = Color.Green;
                                                }
                                                // savedColor must follow every colour change,
                                                // because both tap handlers restore cells to it when
                                                // highlights are cleared.
                                                ls[j].savedColor = ls[j].BackgroundColor;
                                                re.szEmployee = "";
                                                // The tag stores the contract's slot span with an
                                                // exclusive end, like the loops. For example, nSt
                                                // 540 with nDur 45 gives segSt 36 and segEn 39.
                                                re.segSt = c.nSt / 15;
                                                re.segEn = (c.nSt + c.nDur) / 15;
                                                re.message = szDesc;
                                                re.button = "Edit";
                                                re.calltype = 1;
                                                re.rotaid = 0;
                                                re.contractid = c.nDID;
                                                re.szDisplayText = x;

                                                // nLock 1 marks a time-critical contract: its cells
                                                // get hot pink text and its tag a stand-out message.
                                                if (c.nLock == 1)
                                                {
                                                    re.standOutMessage = "Time Critical Call";
                                                    ls[j].TextColor = Color.HotPink;
                                                }
                                                else
                                                {
                                                    re.standOutMessage = "";
                                                    ls[j].TextColor = Color.Black;
                                                }

                                                // Tags accumulate, so a slot under several contracts
                                                // keeps one tag for each, and the popup lists them
                                                // all.
                                                ls[j].Tags.Add(re);
                                            }
                                        }
                                    }
                                }
                            }
                            // Collapsed mode recolours each slot from the sums and overrides the
                            // per-contract colours. If 3 are required and 1 is booked, the slot
                            // shows "2" in Red. Extra calls show Salmon only when required and
                            // actual match. A balanced non-zero slot turns Green, and a slot where
                            // both sums are zero keeps its colour.
                            if (!expand)
                            {
                                for (int j = m_nSegSt; j < m_nSegEn; j++)
                                {
                                    if (numSegs1[j] < numSegs[j])
                                    {
                                        ls[j].BackgroundColor = Color.Red;
                                    }
                                    else if (numSegs1[j] > numSegs[j])
                                        ls[j].BackgroundColor = Color.Orange;
                                    else if (numExtraSegs[j] > 0)
                                        ls[j].BackgroundColor = Color.Salmon;
                                    else if (numSegs1[j] == numSegs[j] && numSegs1[j] != 0)
                                    {
                                        ls[j].BackgroundColor = Color.Green;
                                    }
                                    ls[j].savedColor = ls[j].BackgroundColor;
                                    if (numSegs[j] != 0)
                                        ls[j].Text = (numSegs[j] - numSegs1[j]).ToString();
                                }
                            }

                            // Ranges in cr are painted PaleGreen and their text is cleared, on top
                            // of any contract colour already there. nEn acts as the exclusive end
                            // minute.
                            foreach (var c in lc.cr)
                            {
                                DateTime dt1 = DateTime.Parse(c.dtDay).Date;
                                if (dtDateFrom.Date == dt1)
                                {
                                    for (int j = c.nSt / 15; j < c.nEn / 15; j++)
                                    {
                                        if (j >= m_nSegSt && j < m_nSegEn)
                                        {
                                            ls[j].Text = "";
                                            ls[j].BackgroundColor = Color.PaleGreen;
                                            ls[j].savedColor = ls[j].BackgroundColor;
                                        }
                                    }
                                }
                            }

                            // Calls on this row (pos equal to i + 1) are placed slot by slot
                            // across their arrive-to-leave span.
                            foreach (var c in lc.cc)
                            {
                                DateTime dt1 = DateTime.Parse(c.dtDay).Date;
                                if (dtDateFrom.Date == dt1)
                                {
                                    if (c.pos == (i + 1))
                                    {
                                        for (int j = c.arrive / 15; j < (c.leave / 15); j++)
                                        {
                                            // In expand mode, placing stops at the first slot
                                            // where an earlier row already shows the same
                                            // employee, or where this row's cell is already taken.
                                            // The rest of that call is then not drawn, so one
                                            // person is never stacked twice. Cells are looked up
                                            // at minute j*15.
                                            if (expand)
                                            {
                                                bool bFound = false;
                                                for (int jj = 0; jj < i; jj++)
                                                {
                                                    if (numCalls[j * 15][jj] == c.szEmployee)
                                                    {
                                                        bFound = true;
                                                        break;
                                                    }
                                                }
                                                if (numCalls[j * 15][i] != "" || bFound)
                                                    break;
                                            }

                                            // The value from Int32Parse is cast to uint, so a
                                            // negative number keeps its high alpha byte. The
                                            // divisions below then peel off one byte at a time:
                                            // 0xFF336699 gives alpha 255, red 51, green 102 and
                                            // blue 153.
                                            uint intValue = (uint)Int32Parse(c.szColour);
                                            // get alpha
                                            uint alpha = intValue / 0x1000000;

                                            //get red
                                            uint red = intValue / 0x10000 - (alpha * 0x100);

                                            //get green
                                            uint green = (intValue / 0x100 - (alpha * 0x10000 + red * 0x100));

                                            //get blue
                                            uint blue = intValue - (alpha * 0x1000000 + red * 0x10000 + green * 0x100);

                                            if (j >= m_nSegSt && j < m_nSegEn)
                                            {
                                                string szDisplayTitle = "";
                                                // bc resets to White for each visible call slot, and
                                                // GetStateColor then sets it from the call's state
                                                // unless the call is cancelled. After the row, the
                                                // last value colours the name cell, which stays
                                                // Silver when no call slot is visible.
                                                bc = Color.White;
                                                bool bCancelled = false;

                                                // The length check comes before Substring so that a
                                                // short pay rate cannot throw. A pay rate starting
                                                // with "Cancelled" skips the state colour.
                                                if (c.szPayRate.Length >= 9)
                                                {
                                                    if (c.szPayRate.Substring(0, 9) == "Cancelled")
                                                    {
                                                        bCancelled = true;
                                                    }
                                                }

                                                if (!bCancelled)
                                                {
                                                    bc = GetStateColor(c.nState, c.arrive, c.dtIn, c.dtOut, bc);
                                                }

                                                // A clockarrive of 0 moves the displayed arrival
                                                // date back one day, and a clockleave of 0 moves the
                                                // departure date forward one day. Otherwise both use
                                                // the call's own day.
                                                DateTime dtStart = DateTime.Parse(c.dtDay).Date;
                                                DateTime dtEnd = dtStart;
                                                if (c.clockarrive == 0)
                                                    dtStart = dtStart.AddDays(-1);
                                                if (c.clockleave == 0)
                                                    dtEnd = dtEnd.AddDays(1);

                                                string message = lc.szClient + " - " + lc.szTelephone + "\r\n" + c.szEmployee + " - " + c.szTelephone + "/" + c.szMobile + "\r\n" + c.dtSt + " - " + c.dtEn + "\r\n";

                                                // The call's own colour replaces the status colour
                                                // only in expand mode, or in collapsed mode when the
                                                // slot is balanced and has no extra calls, so
                                                // shortfalls and excesses stay visible.
                                                if (expand || ((numSegs[j] == numSegs1[j]) && numExtraSegs[j] == 0))
                                                {
                                                    ls[j].BackgroundColor = Color.FromRgba((int)red, (int)green, (int)blue, (int)alpha);
                                                    ls[j].savedColor = ls[j].BackgroundColor;
                                                    ls[j].FontSize = 15 * nSize / 20;
                                                    ls[j].Text = "";
                                                }

                                                // The call details go on the cell whichever colour
                                                // wins, so a single tap can group every cell of this
                                                // rotaID.
                                                ls[j].calltype = 0;
                                                ls[j].employeeid = c.employeeid;
                                                ls[j].szEmployee = c.szEmployee;
                                                ls[j].segSt = c.arrive / 15;
                                                ls[j].rotaID = c.docid;

                                                // The first slot shows the clocking state: XX for no
                                                // clock-in or clock-out, X√ for departure only, √X
                                                // for arrival only, √√ for both. In numUnderSegs, 1
                                                // marks a missing clock-in. In numUnderSegList, 1
                                                // marks a missing clock-in or clock-out. A value of
                                                // 2 means clocked, and no later call lowers a 1 to a
                                                // 2.
                                                if (c.dtIn == "")
                                                {
                                                    message += "No Clockings Sent";
                                                    szDisplayTitle += "No Clockings Sent";
                                                    if (j == c.arrive / 15)
                                                    {
                                                        ls[j].Text = "XX";
                                                        numUnderSegs[j] = 1;
                                                        numUnderSegList[j] = 1;
                                                        if (c.dtOut != "")
                                                        {
                                                            message += "No Clock In Sent " + c.dtInNight + ", Departed : " + c.dtOutNight;
                                                            szDisplayTitle = "No Clock In Sent - " + dtEnd.Date.ToString("dd/MM") + " "  + c.dtOutNight;
                                                            ls[j].Text = "X√";
                                                            numUnderSegs[j] = 1;
                                                            if (numUnderSegList[j] != 1)
                                                                numUnderSegList[j] = 2;
                                                        }
                                                    }
                                                    // The second slot carries the employee name at half
                                                    // font. In collapsed mode, when more than one call
                                                    // is required there, it shows the actual count
                                                    // instead.
                                                    if (j == (c.arrive / 15) + 1)
                                                    {
                                                        if (expand || numSegs[j] <= 1)
                                                        {
                                                            ls[j].Text = c.szEmployee;
                                                            ls[j].FontSize = 15 * nSize / 40;
                                                        }
                                                        else if (!expand && numSegs[j] > 1)
                                                        {
                                                            ls[j].Text = numSegs1[j].ToString();
                                                            ls[j].FontSize = 15 * nSize / 20;
                                                        }
                                                    }
                                                }
                                                else if (c.dtOut == "")
                                                {
                                                    szDisplayTitle += dtStart.Date.ToString("dd/MM") + " " + c.dtInNight + " - No Clock Out Sent";
                                                    message += "Arrived : " + dtStart.Date.ToString("dd/MM") + " " + c.dtInNight + " - No Clock Out Sent";
                                                    if (j == c.arrive / 15)
                                                    {
                                                        ls[j].Text = "√X";
                                                        if (numUnderSegs[j] != 1)
                                                            numUnderSegs[j] = 2;
                                                        numUnderSegList[j] = 1;
                                                    }
                                                    if (j == (c.arrive / 15) + 1)
                                                    {
                                                        if (expand || numSegs[j] <= 1)
                                                        {
                                                            ls[j].Text = c.szEmployee;
                                                            ls[j].FontSize = 15 * nSize / 40;
                                                        }
                                                        else if (!expand && numSegs[j] > 1)
                                                        {
                                                            ls[j].Text = numSegs1[j].ToString();
                                                            ls[j].FontSize = 15 * nSize / 20;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // A clockarrive greater than clockleave is reported
                                                    // as an incorrect clocking sequence, in both the
                                                    // message and the title.
                                                    if (c.clockarrive > c.clockleave)
                                                    {
                                                        message += "Arrived : " + dtStart.Date.ToString("dd/MM") + " " + c.dtInNight + " - Incorrect Clocking Sequence";
                                                        szDisplayTitle += dtStart.Date.ToString("dd/MM") + " " + c.dtInNight + " - " + dtEnd.Date.ToString("dd/MM") + " " + c.dtOutNight + " - Incorrect Clocking Sequence";
                                                    }
                                                    else
                                                    { 
                                                        message += "Arrived : " + dtStart.Date.ToString("dd/MM") + " " + c.dtInNight + ", Departed : " + c.dtOutNight;
                                                        szDisplayTitle += dtStart.Date.ToString("dd/MM") + " " + c.dtInNight + " - " + dtEnd.Date.ToString("dd/MM") + " " + c.dtOutNight;
                                                    }

                                                    if (j == c.arrive / 15)
                                                    {
                                                        ls[j].Text = "√√";
                                                        if (numUnderSegs[j] != 1)
                                                            numUnderSegs[j] = 2;
                                                        if (numUnderSegList[j] != 1)
                                                            numUnderSegList[j] = 2;
                                                    }
                                                    if (j == (c.arrive / 15) + 1)
                                                    {
                                                        if (expand || numSegs[j] <= 1)
                                                        {
                                                            ls[j].Text = c.szEmployee;
                                                            ls[j].FontSize = 15 * nSize / 40;
                                                        }
                                                        else if (!expand && numSegs[j] > 1)
                                                        {
                                                            ls[j].Text = numSegs1[j].ToString();
                                                            ls[j].FontSize = 15 * nSize / 20;
                                                        }
                                                    }
                                                }

                                                RotaException re = new RotaException();
                                                re.szEmployee = c.szEmployee;
                                                re.segSt = c.arrive / 15;
                                                re.segEn = c.leave / 15;
                                                re.message = message;
                                                re.button = "Edit";
                                                re.type = 4;
                                                re.rotaid = c.docid;
                                                re.notes = c.szNotes;
                                                string szDesignation = "";
                                                // numOverSegs counts the calls placed in this slot
                                                // so far. They are numbered "Call 1", "Call 2" and
                                                // so on when the slot's actual count is above 1.
                                                numOverSegs[j]++;
                                                if (numSegs1[j] > 1)
                                                    szDesignation = "Call " + numOverSegs[j].ToString();

                                                re.szDisplayText = FormatCallInfo(lc,  c, szDisplayTitle, szDesignation);

                                                // Time-critical status comes from the call's
                                                // contract in this client's cn list. When no
                                                // contract matches, the text colour stays as it was.
                                                foreach (var cc in lc.cn)
                                                {
                                                    if (cc.nDID == c.contractid)
                                                    {
                                                        if (cc.nLock == 1)
                                                        {
                                                            ls[j].TextColor = Color.HotPink;
                                                            re.standOutMessage = "Time Critical Call";
                                                        }
                                                        else
                                                        {
                                                            ls[j].TextColor = Color.Black;
                                                        }
                                                    }
                                                }

                                                ls[j].Tags.Add(re);
                                            }
                                            // The employee is recorded even for slots outside the
                                            // visible range, so the expand check sees them along
                                            // the whole call.
                                            numCalls[j * 15][i] = c.szEmployee;
                                        }
                                    }
                                }
                            }
                            l.BackgroundColor = bc;
                        }
                    }
                    // The whole client block goes into one cell of viewInner2, which is the
                    // nesting the single-tap walk expects.
                    viewInner2.Children.Add(st5, 0, 0);
                }
                else if (m_nMode == 0)
                {
                    nCount = 1;
                    // Employee rota
                    StackLayout st5 = new StackLayout();
                    st5.Margin = 0;
                    st5.Padding = 0.5;
                    st5.BackgroundColor = Color.Black;
                    st5.Spacing = 0;
                    st5.Orientation = StackOrientation.Vertical;

                    // The sentinel makes the first entry start a heading, unless its job function
                    // is that same string. A heading is added whenever the job function changes,
                    // so ler must be grouped by job function to get one heading per group. An
                    // entry with employeeid 0 adds at most a heading and no row.
                    string szDesignationTitle = "zzzzzzzzz";
                    foreach (var ler in ler)
                    {
                        if (szDesignationTitle != ler.szJobFunction)
                        {
                            AddDesignationLine(ler.szJobFunction, ler.nGroupID, st5, st);
                        }
                        szDesignationTitle = ler.szJobFunction;
                        if (ler.employeeid != 0)
                        {
                            // With m_bShowWorking set, employees with no item of type "Call" get
                            // no row.
                            if (m_bShowWorking)
                            {
                                if (ler.cc.Count == 0)
                                    continue;

                                bool bFound = false;
                                foreach (var cc in ler.cc)
                                {
                                    if (cc.szType == "Call")
                                    { 
                                        bFound = true;
                                        break;
                                    }
                                }
                                if (!bFound)
                                { 
                                    continue;
                                }
                            }

                            int[] numSegs = new int[1440];
                            for (int j = 0; j < 1440; j++)
                                numSegs[j] = 0;
                            foreach (var c in ler.cc)
                            {
                                for (int j = c.arrive; j < c.leave; j++)
                                {
                                    numSegs[j]++;
                                }
                            }
                            // nMax is fixed at 1, so each employee has exactly one row. Items that
                            // overlap share its cells, and the one placed later paints over the
                            // earlier one.
                            int nMax = 1;
                            string[][] numCalls = new string[1440][];
                            for (int j = 0; j < 1440; j++)
                            {
                                numCalls[j] = new string[nMax];
                                for (int k = 0; k < nMax; k++)
                                    numCalls[j][k] = "";
                            }
                            for (int i = 0; i < nMax; i++)
                            {
                                StackLayout st2 = new StackLayout();
                                st2.Margin = 0;
                                st2.Padding = 0.5;
                                st2.BackgroundColor = Color.Black;
                                st2.Spacing = 0;
                                st2.Orientation = StackOrientation.Horizontal;

                                Label l = new Label();
                                l.Margin = 0.5;
                                l.VerticalTextAlignment = TextAlignment.Center;
                                l.HorizontalTextAlignment = TextAlignment.Start;
                                l.WidthRequest = 75 * nSize / 20;
                                l.HeightRequest = nSize;
                                l.FontSize = 8 * nSize / 20;
                                l.Text = ler.szEmployee;
                                l.BackgroundColor = Color.White;
                                st.Children.Add(l);

                                MyLabel[] ls = new MyLabel[96];
                                Color bc = Color.White;
                                for (int j = m_nSegSt; j < m_nSegEn; j++)
                                {
                                    ls[j] = new MyLabel();
                                    ls[j].GestureRecognizers.Add(tapGestureRecognizer2);
                                    ls[j].GestureRecognizers.Add(tapGestureRecognizer);
                                    ls[j].Margin = 0.5;
                                    if (j == (j / 4) * 4)
                                        ls[j].Margin = new Thickness(1, 0.5, 0.5, 0.5);

                                    // Slots within two of currentSeg are tinted LemonChiffon; with
                                    // currentSeg 40 that is slots 38 to 42.
                                    if (j >= currentSeg - 2 && j <= currentSeg + 2)
                                        ls[j].BackgroundColor = Color.LemonChiffon;
                                    else
                                        ls[j].BackgroundColor = Color.White;
                                    ls[j].savedColor = ls[j].BackgroundColor;
                                    if (j == currentSeg - 2)
                                        labelToScroll = ls[j];
                                    ls[j].WidthRequest = 25 * nSize / 20;
                                    ls[j].HeightRequest = nSize;
                                    ls[j].FontSize = 15 * nSize / 20;
                                    ls[j].Text = "";
                                    ls[j].seg = j;
                                    ls[j].employeeid = ler.employeeid;
                                    ls[j].szEmployee = ler.szEmployee; 

                                        st2.Children.Add(ls[j]);
                                }

                                st5.Children.Add(st2);
                                nCount++;

                                foreach (var c in ler.cc)
                                {
                                    DateTime dt1 = DateTime.Parse(c.dtDay).Date;
                                    if (dtDateFrom.Date == dt1)
                                    {
                                        // Every item of the day runs through this loop, whether it
                                        // is a call or not. Colour and tags are applied only to
                                        // visible slots, but the client name is recorded in
                                        // numCalls for all of them.
                                        for (int j = c.arrive / 15; j < (c.leave / 15); j++)
                                        {
                                            uint intValue = (uint)Int32Parse(c.szColour);
                                            // get alpha
                                            uint alpha = intValue / 0x1000000;

                                            //get red
                                            uint red = intValue / 0x10000 - (alpha * 0x100);

                                            //get green
                                            uint green = (intValue / 0x100 - (alpha * 0x10000 + red * 0x100));

                                            //get blue
                                            uint blue = intValue - (alpha * 0x1000000 + red * 0x10000 + green * 0x100);

                                            if (j >= m_nSegSt && j < m_nSegEn)
                                            {
                                                bool bCancelled = false;
                                                string szDisplayInfo = ler.szEmployee + " - " + ler.szTelephone + "/" + ler.szMobile + "\r\n" + c.szClient + " - " + c.szTelephone + "\r\n" + c.dtSt + " - " + c.dtEn + "\r\n";

                                                // A cancelled item gets an extra pay rate line in
                                                // its popup text and skips the state colour.
                                                if (c.szPayRate.Length >= 9)
                                                {
                                                    if (c.szPayRate.Substring(0, 9) == "Cancelled")
                                                    {
                                                        bCancelled = true;
                                                        szDisplayInfo = ler.szEmployee + " - " + ler.szTelephone + "/" + ler.szMobile + "\r\n" + c.szClient + " - " + c.szTelephone + "\r\n" + c.dtSt + " - " + c.dtEn + "\r\n" + c.szPayRate + "\r\n";
                                                    }
                                                }

                                                RotaException re = new RotaException();
                                                re.standOutMessage = "";
                                                string szDisplayTitle = "";

                                                // A call always paints its own colour. bc takes the
                                                // state colour for the name cell unless the call is
                                                // cancelled.
                                                if (c.szType == "Call")
                                                {
                                                    ls[j].BackgroundColor = Color.FromRgba((int)red, (int)green, (int)blue, (int)alpha);
                                                    ls[j].savedColor = ls[j].BackgroundColor;
                                                    if (!bCancelled)
                                                        bc = GetStateColor(c.nState, c.arrive, c.dtIn, c.dtOut, bc);

                                                    ls[j].FontSize = 15 * nSize / 20;
                                                    ls[j].Text = "";

                                                    DateTime dtStart = DateTime.Parse(c.dtDay).Date;
                                                    DateTime dtEnd = dtStart;
                                                    if (c.clockarrive == 0)
                                                        dtStart = dtStart.AddDays(-1);
                                                    if (c.clockleave == 0)
                                                        dtEnd = dtEnd.AddDays(1);

                                                    // The clocking marks follow the same rules as the
                                                    // client view, without the under counters. The
                                                    // second slot shows the client name.
                                                    if (c.dtIn == "")
                                                    {
                                                        szDisplayInfo += "No Clockings Sent";
                                                        szDisplayTitle = "No Clockings Sent";
                                                        if (j == c.arrive / 15)
                                                        {
                                                            ls[j].Text = "XX";
                                                            if (c.dtOut != "")
                                                            {
                                                                szDisplayInfo += "No Clock In Sent " + c.dtInNight + ", Departed : " + c.dtOutNight;
                                                                szDisplayTitle = "No Clock In Sent - " + dtEnd.Date.ToString("dd/MM") + " " + c.dtOutNight;
                                                                ls[j].Text = "X√";
                                                            }
                                                        }
                                                        if (j == (c.arrive / 15) + 1)
                                                        {
                                                            ls[j].Text = c.szClient;
                                                            ls[j].FontSize = 15 * nSize / 40;
                                                        }
                                                    }
                                                    else if (c.dtOut == "")
                                                    {
                                                        szDisplayTitle += dtStart.Date.ToString("dd/MM") + " " + c.dtInNight + " - No Clock Out Sent";
                                                        szDisplayInfo += "Arrived : " + dtStart.Date.ToString("dd/MM") + " " + c.dtInNight + " - No Clock Out Sent";
                                                        if (j == c.arrive / 15)
                                                            ls[j].Text = "√X";
                                                        if (j == (c.arrive / 15) + 1)
                                                        {
                                                            ls[j].Text = c.szClient;
                                                            ls[j].FontSize = 15 * nSize / 40;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (c.clockarrive > c.clockleave)
                                                        {
                                                            szDisplayInfo += "Arrived : " + dtStart.Date.ToString("dd/MM") + " " + c.dtInNight + " - Incorrect Clocking Sequence";
                                                            szDisplayTitle += dtStart.Date.ToString("dd/MM") + " " + c.dtInNight + " - " + dtEnd.Date.ToString("dd/MM") + " " + c.dtOutNight + " - Incorrect Clocking Sequence";

                                                        }
                                                        else
                                                        {
                                                            szDisplayInfo += "Arrived : " + dtStart.Date.ToString("dd/MM") + " " + c.dtInNight + ", Departed : " + c.dtOutNight;
                                                            szDisplayTitle += dtStart.Date.ToString("dd/MM") + " " + c.dtInNight + " - " + dtEnd.Date.ToString("dd/MM") + " " + c.dtOutNight;
                                                        }
                                                        if (j == c.arrive / 15)
                                                            ls[j].Text = "√√";
                                                        if (j == (c.arrive / 15) + 1)
                                                        {
                                                            ls[j].Text = c.szClient;
                                                            ls[j].FontSize = 15 * nSize / 40;
                                                        }
                                                    }

                                                    // The call fields on the cell let a single tap group
                                                    // every slot of the same rotaID, and they give the
                                                    // popup its rotaID and start slot.
                                                    ls[j].calltype = 0;
                                                    ls[j].segSt = c.arrive / 15;
                                                    ls[j].segEn = c.leave / 15;
                                                    ls[j].rotaID = c.docid;
                                                    // The time-critical flag is found by matching the
                                                    // call's clientid in lcr and then its contractid
                                                    // among that client's contracts, so lcr must be
                                                    // loaded even in the employee view.
                                                    foreach (var lcr in lcr)
                                                    {
                                                        if (c.clientid == lcr.clientid)
                                                        {
                                                            foreach (var cc in lcr.cn)
                                                            {
                                                                if (cc.nDID == c.contractid)
                                                                {
                                                                    if (cc.nLock == 1)
                                                                    {
                                                                        ls[j].TextColor = Color.HotPink;
                                                                        re.standOutMessage = "Time Critical Call";
                                                                    }
                                                                    else
                                                                    {
                                                                        ls[j].TextColor = Color.Black;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                }
                                                else
                                                {
                                                    szDisplayInfo = ler.szEmployee + " - " + ler.szTelephone + "/" + ler.szMobile + "\r\n" + c.szClient + "\r\n" + c.dtSt + " - " + c.dtEn + "\r\n";
                                                    ls[j].FontAttributes = FontAttributes.None;
                                                    // Precedence between items sharing a cell: a cell
                                                    // already marked as a call (calltype 0) keeps that
                                                    // mark. An absence takes calltype 1 unless the cell
                                                    // is a call. Any other type takes calltype 2 only
                                                    // when the cell is neither a call nor an absence.
                                                    // This holds whatever order the items arrive in,
                                                    // because a later call always repaints the cell.
                                                    if (ls[j].calltype != 0)
                                                    {
                                                        if (c.szType == "Absence")
                                                        {
                                                            ls[j].calltype = 1;
                                                            ls[j].BackgroundColor = Color.FromRgba((int)red, (int)green, (int)blue, (int)alpha);
                                                            ls[j].savedColor = ls[j].BackgroundColor;
                                                        }
                                                        else if (ls[j].calltype != 1)
                                                        {
                                                            ls[j].calltype = 2; 
                                                            ls[j].BackgroundColor = Color.FromRgba((int)red, (int)green, (int)blue, (int)alpha);
                                                            ls[j].savedColor = ls[j].BackgroundColor;
                                                        }
                                                    }
                                                }
                                                re.szEmployee = ler.szEmployee;
                                                {
                                                    
                                                    re.segSt = c.arrive / 15;
                                                    re.segEn = c.leave / 15;
                                                    re.message = szDisplayInfo;
                                                    re.notes = c.szNotes;
                                                    re.type = 4;
                                                    // The tag kind follows the item type. A call gets an
                                                    // Edit button unless szNoAction is "1". An absence
                                                    // gets a Remove button. Any other type gets calltype
                                                    // 2 and no button.
                                                    if (c.szType == "Call")
                                                    {
                                                        re.calltype = 0;
                                                        re.button = "Edit";
                                                        if (c.szNoAction == "1")
                                                            re.button = "";
                                                    }
                                                    else if (c.szType == "Absence")
                                                    {
                                                        re.calltype = 1;
                                                        re.button = "Remove";
                                                    }
                                                    else
                                                    {
                                                        re.calltype = 2;
                                                        re.button = "";
                                                    }
                                                    re.rotaid = c.docid;

                                                    re.szDisplayText = FormatEmployeeCallInfo(ler, c, szDisplayTitle, "");

                                                    ls[j].Tags.Add(re);
                                                }

                                            }

                                            numCalls[j * 15][i]= c.szClient;
                                        }
                                    }
                                }
                                // The name cell shows bc: White unless a visible, uncancelled call
                                // gave it a state colour through GetStateColor.
                                l.BackgroundColor = bc;
                            }
                        }
                    }
                    viewInner2.Children.Add(st5, 0, 0);
                }

                // The grid scrolls to labelToScroll only on the first build, while bFirst1 is set.
                // Later rebuilds leave the scroll position as it is.
                if (labelToScroll != null &&  bFirst1)
                {
                    scrollInner2.ScrollToAsync(labelToScroll, ScrollToPosition.Start, false);
                    bFirst1 = false;
                }
            }
            // nExceptions is resummed even when szIn is null, from whatever the total fields hold
            // at that point.
            nExceptions = nUnderTot + nOverTot + nUnacceptTot + nExtraTot + nCancelledTot;
            // InsertMode(0) runs on every path before the method returns true.
            InsertMode(0);

            return true;
        }
    }
}
