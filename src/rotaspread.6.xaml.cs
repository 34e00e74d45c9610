/*
 * Rebuilds the rota grid that sets one selected client against one selected employee, day by day
 * from dtDateFrom for m_nDays days, with one cell per 15-minute segment from m_nSegSt up to
 * m_nSegEn. For each day the client's contract row comes first, then the client's calls (one row
 * each when expand is set, otherwise folded into the contract row), then a single employee row.
 * Row headers go into stackRotaHeader1 and stackRotaHeader2, while the cells go into one block
 * that ends up in viewInner2. Cells are MyLabel instances whose calltype, rotaID, seg, dt,
 * savedColor and Tags carry what the shared single-tap and double-tap handlers later read.
 * orientation chooses whether time runs across (1) or down, and it swaps which grid holds the time
 * bar and which holds the row headers. With either picker unselected the method returns false and
 * leaves the current grid as it is; both exits call InsertMode(0).
 */
using Xamarin.Forms;
using System;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Extensions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;

namespace HomeCareLogger.Views
{
	public partial class rotaspread : ContentPage
	{
		/// <summary>
		/// currentSeg picks the cell scrolled to on the first build, which is the cell two segments
		/// before it. For example, currentSeg 36 scrolls to segment 34, which is 08:30.
		/// </summary>
		public bool HandleReturnClient(int currentSeg)
        {
			// One single-tap handler instance is shared by every cell. It reads the tapped
			// MyLabel's calltype and repaints every cell, using savedColor to undo earlier
			// highlighting and tagged to mark the highlighted ones.
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.NumberOfTapsRequired = 1;
			tapGestureRecognizer.Tapped += async (s, e) =>
			{
				// Nothing is highlighted while m_bRead is set, and single taps do nothing in
				// insert mode.
				if (m_bRead) return;

				if (!bInsertMode)
				{
					// The sender is the cell itself, because the recognizer is attached to each
					// MyLabel.
					MyLabel l = (MyLabel)s;
					if (l.calltype == 0)
					{
						// The four nested loops walk block, line, row and cell, exactly the
						// nesting built later in this method. The casts rely on viewInner2 holding
						// only that nesting; any other child type would throw
						// InvalidCastException.
						foreach (StackLayout s1 in viewInner2.Children)
							foreach (StackLayout s2 in s1.Children)
								foreach (StackLayout s3 in s2.Children)
									foreach (MyLabel m in s3.Children)
									{
										// Cells of another calltype are reset. Cells of calltype 0
										// with the tapped rotaID are marked, so every segment of
										// the same call lights up across all days and rows. Cells
										// of calltype 0 with a different rotaID keep their current
										// colour.
										if (l.calltype != m.calltype)
										{
											m.BackgroundColor = m.savedColor;
											m.tagged = false;
										}
										else if (l.rotaID == m.rotaID)
                                        {
											m.BackgroundColor = Color.DarkSlateGray;
											m.tagged = true;
                                        }
									}
					}
					else if (l.calltype == 1)
					{
						// calltype 1 is used both by contract cells and by absence cells in the
						// employee row. This branch therefore lights up any calltype-1 cell on the
						// same date that falls inside one of the tapped cell's tag ranges.
						foreach (StackLayout s1 in viewInner2.Children)
							foreach (StackLayout s2 in s1.Children)
								foreach (StackLayout s3 in s2.Children)
									foreach (MyLabel m in s3.Children)
									{
										if (l.calltype != m.calltype)
										{
											m.BackgroundColor = m.savedColor;
											m.tagged = false;
										}
										else
										{
											foreach (RotaException r in l.Tags)
											{
												int segEn = r.segEn;
												// Contract tags store segEn as (nSt + nDur) / 15
												// without the 1439 stretch used when drawing, so a
												// contract ending at minute 1439 gets segEn 95.
												// Mapping that to 96 keeps segment 95 (23:45) inside
												// the half-open range. For example, segSt 92 and
												// segEn 95 highlight cells 92 to 95.
												if (r.segEn == 95) segEn = 96;
												if (r.segSt <= m.seg && segEn > m.seg && l.dt == m.dt)
												{
													m.BackgroundColor = Color.DarkSlateGray;
													m.tagged = true;
												}
											}
										}
									}
					}
					else if (l.calltype == -1)
					{
						// calltype -1 clears every highlight and puts back each cell's saved
						// colour.
						foreach (StackLayout s1 in viewInner2.Children)
							foreach (StackLayout s2 in s1.Children)
								foreach (StackLayout s3 in s2.Children)
									foreach (MyLabel m in s3.Children)
									{
										m.BackgroundColor = m.savedColor;
										m.tagged = false;
									}
					}
				}
			};

			var doubleTapGestureRecognizer = new TapGestureRecognizer();
			doubleTapGestureRecognizer.NumberOfTapsRequired = 2;

			// A double tap lists the cell's entries and their actions, or in insert mode places the
			// Allocate or Reallocate chosen before.
			doubleTapGestureRecognizer.Tapped += ClickAlloc;

			// Returning false tells the caller that no rebuild happened.
			if (cbClients.SelectedIndex == -1 || cbEmployees.SelectedIndex == -1)
            {
				InsertMode(0);
				return false;
			}

			Label currentLabel = null;

			// The exception totals are zeroed at the start of every rebuild.
			nExceptions = 0;
				nUnderTot = 0;
				nOverTot = 0;
				nExtraTot = 0;
				nUnacceptTot = 0;
				nCancelledTot = 0;

			int nScreenWidth = (int)Application.Current.MainPage.Width;

			// The two scroll views mirror each other's offsets. Each handler sets the other view's
			// block flag before scrolling it, so the mirrored Scrolled event does not bounce back
			// and start a loop. UnblockScroll is relied on to clear the flags again. They are
			// hooked by the first rebuild only.
			if (!bScrollHooked)
			{
				bScrollHooked = true;
				scrollInner2.Scrolled += new EventHandler<ScrolledEventArgs>((object sender, ScrolledEventArgs e) =>
				{
					if (bBlockScroll2) return;

					bBlockScroll3 = true;
					scrollInner3.ScrollToAsync(e.ScrollX, e.ScrollY, false);
					UnblockScroll();
				});

				scrollInner3.Scrolled += new EventHandler<ScrolledEventArgs>((object sender, ScrolledEventArgs e) =>
				{
					if (bBlockScroll3) return;

					bBlockScroll2 = true;
					scrollInner2.ScrollToAsync(e.ScrollX, e.ScrollY, false);
					UnblockScroll();
				});
			}

			int i = 0;

			// Construct visualisation for stuff

			var stackRotaHeader1 = new StackLayout();
			stackRotaHeader1.Margin = 0.5;
			stackRotaHeader1.BackgroundColor = Color.Black;
			stackRotaHeader1.Spacing = 1;

			var stackRotaHeader2 = new StackLayout();
			stackRotaHeader2.Margin = 0.5;
			stackRotaHeader2.BackgroundColor = Color.Black;
			stackRotaHeader2.Spacing = 1;

			var stackRotaHeader = new StackLayout();
			stackRotaHeader.Margin = 0.5;
			stackRotaHeader.BackgroundColor = Color.Black;
			stackRotaHeader.Spacing = 1;

			stackRotaHeader.Children.Add(stackRotaHeader1);
			stackRotaHeader.Children.Add(stackRotaHeader2);

			var viewRotaInner = new StackLayout();
			viewRotaInner.Margin = 0.5;
			viewRotaInner.Padding = 0.5;
			viewRotaInner.BackgroundColor = Color.Black;
			viewRotaInner.Spacing = 1;

			// All four grids are emptied first, so calling this method again replaces the grid
			// rather than adding to it.
			viewInner1.Children.Clear();
			viewInner2.Children.Clear();
			viewInner3.Children.Clear();
			viewInner4.Children.Clear();

			// With orientation 1, time is laid out across the screen: row headers stack down in
			// viewInner1 and the time bar sits in viewInner3. Otherwise the two swap places and
			// the headers run across.
			if (orientation == 1)
			{
				stackRotaHeader1.Orientation = StackOrientation.Vertical;
				stackRotaHeader2.Orientation = StackOrientation.Vertical;
				stackRotaHeader.Orientation = StackOrientation.Vertical;
				viewRotaInner.Orientation = StackOrientation.Vertical;

				viewInner1.Children.Add(stackRotaHeader,0,0);
				viewInner3.Children.Add(viewRotaInner, 0, 0);
			}
			else
			{
				stackRotaHeader1.Orientation = StackOrientation.Horizontal;
				stackRotaHeader2.Orientation = StackOrientation.Horizontal;
				stackRotaHeader.Orientation = StackOrientation.Horizontal;
				viewRotaInner.Orientation = StackOrientation.Vertical;

				viewInner3.Children.Add(stackRotaHeader, 0, 0);
				viewInner1.Children.Add(viewRotaInner, 0, 0);
			}

			// Header Bar
			var stackT = new StackLayout();
			stackT.Margin = 0;
			stackT.Padding = 0.5;
			stackT.BackgroundColor = Color.Black;
			stackT.Spacing = 0;
			// The time bar runs along the time axis, so it is horizontal when rows are horizontal.
			if (orientation == 1)
			{
				stackT.Orientation = StackOrientation.Horizontal;
            }
			else
            {
				stackT.Orientation = StackOrientation.Vertical;
			}

			viewRotaInner.Children.Add(stackT);

			Button refreshButton = new Button();

			if (orientation == 1)
            {
				// Sizes scale with nSize. For nSize 20 the button is 75 wide by 35 high in
				// orientation 1, and 79 wide by 33 high otherwise.
				refreshButton.WidthRequest = 75 * nSize / 20;
				refreshButton.HeightRequest = nSize * 7 / 4;
			}
			else
            {
				refreshButton.HeightRequest = 25 * nSize / 20 + 8;
				refreshButton.WidthRequest = nSize * 15 / 4 + 4;
			}

			refreshButton.BackgroundColor = Color.White;
			refreshButton.FontSize = 15 * nSize / 30;
			refreshButton.Text = "Refresh";
			refreshButton.BorderColor = Color.Black;

			// The white fill set just above is replaced at once by the app colour from
			// App.mp.m_szColour.
			refreshButton.BackgroundColor = Color.FromHex(App.mp.m_szColour);

			// The Refresh button reuses the NameText_Clicked handler.
			refreshButton.Clicked += NameText_Clicked;


			var stackRotaHeaderLine1 = new StackLayout();
			stackRotaHeaderLine1.Margin = 0;
			stackRotaHeaderLine1.Padding = 0.5;
			stackRotaHeaderLine1.BackgroundColor = Color.Black;
			stackRotaHeaderLine1.Spacing = 0;
			stackRotaHeaderLine1.Orientation = StackOrientation.Horizontal;

			stackRotaHeaderLine1.Children.Add(refreshButton);

			viewInner4.Children.Add(stackRotaHeaderLine1, 0, 0);

			// labels is indexed by segment number, so m_nSegSt and m_nSegEn must lie within 0 to
			// 96. Slots outside the visible range stay null.
			Label[] labels = new Label[96];

			for (i = m_nSegSt; i < m_nSegEn; i++)
			{
				labels[i] = new Label();
				labels[i].TextColor = Color.Black;
				labels[i].Margin = 0.5;

				// i equals (i / 4) * 4 only when i is a multiple of 4, which is a whole hour.
				// Those labels get a 1-unit leading margin, which draws a thicker hour line; the
				// cells below use the same test.
				if (i == (i / 4) * 4)
				{
					if (orientation == 1)
						labels[i].Margin = new Thickness(1, 0.5, 0.5, 0.5);
					else
						labels[i].Margin = new Thickness(0.5, 1, 0.5, 0.5);
				}

				labels[i].VerticalTextAlignment = TextAlignment.Center;
				labels[i].HorizontalTextAlignment = TextAlignment.Start;
				labels[i].FontSize = 8 * nSize / 20;
				labels[i].BackgroundColor = Color.White;

				// Segment i starts at hour i / 4 and minute (i mod 4) * 15, so segment 37 is
				// labelled "09:15".
				String szLabel = (i / 4).ToString("00") + ":" + ((i - 4 * (i / 4)) * 15).ToString("00");

				if (orientation == 1)
				{
					labels[i].WidthRequest = 25 * nSize / 20;
					labels[i].HeightRequest = nSize;
				}
				else
				{
					labels[i].HeightRequest = 25 * nSize / 20;
					labels[i].WidthRequest = nSize * 15 / 4;
				}

				labels[i].Text = szLabel;

				stackT.Children.Add(labels[i]);
			}

			i = 1;

			// Header Line1
			var stackRotaHeaderLine2 = new StackLayout();
			stackRotaHeaderLine2.Margin = 0;
			stackRotaHeaderLine2.Padding = 0.5;
			stackRotaHeaderLine2.BackgroundColor = Color.Black;
			stackRotaHeaderLine2.Spacing = 0;


			// Header Line2
			var stackRotaHeaderLine3 = new StackLayout();
			stackRotaHeaderLine3.Margin = 0;
			stackRotaHeaderLine3.Padding = 0.5;
			stackRotaHeaderLine3.BackgroundColor = Color.Black;
			stackRotaHeaderLine3.Spacing = 0;

			// Constructing Header Block
			var stackRotaHeaderBlock = new StackLayout();
			stackRotaHeaderBlock.Margin = 0.5;
			stackRotaHeaderBlock.Padding = 0.5;
			stackRotaHeaderBlock.BackgroundColor = Color.Black;
			stackRotaHeaderBlock.Spacing = 1;

			stackRotaHeaderBlock.Children.Add(stackRotaHeaderLine2);
			stackRotaHeaderBlock.Children.Add(stackRotaHeaderLine3);

			if (orientation == 1)
            {
				stackRotaHeaderLine2.Orientation = StackOrientation.Vertical;
				stackRotaHeaderLine3.Orientation = StackOrientation.Vertical;
				stackRotaHeaderBlock.Orientation = StackOrientation.Vertical;
			}
			else
            {
				stackRotaHeaderLine2.Orientation = StackOrientation.Horizontal;
				stackRotaHeaderLine3.Orientation = StackOrientation.Horizontal;
				stackRotaHeaderBlock.Orientation = StackOrientation.Horizontal;
			}

			// The client picker index maps straight into lcr, while the employee picker index goes
			// through xref to find the record in ler.
			ClientRecord cli = lcr[cbClients.SelectedIndex];
			EmployeeRecord emp = ler[xref[cbEmployees.SelectedIndex]];

			// There is one pass per day. mp is the day being drawn, and it is matched against each
			// entry's parsed dtDay.
			for (int j = 0; j < m_nDays; j++)
			{
				var date = dtDateFrom.Date;
				DateTime mp = date.AddDays(j);

				int[] rotaSpace = new int[1440];
				for (i = 0; i < 1440; i++)
					rotaSpace[i] = 0;

				int nRows = 0;

				// First Contract High
				for (i = 0; i < cli.cn.Count; i++)
				{
					// Every contract gets row 0 whatever its day, so all contracts share the first
					// row. The date check while drawing picks out the ones for mp.
					ContractCall cal = cli.cn[i];

					cal.pos = nRows;
				}

				int nRowHigh = nRows;

				// Then store index for clients

				if (expand)
				{
					// In expanded mode row 0 holds only contracts, and each client call on mp gets
					// its own row, numbered from 1 up.
					nRows = nRows + 1;

					// All days of client display
					foreach (ClientCall calc in cli.cc)
					{
						DateTime tcli = DateTime.Parse(calc.dtDay);
						if (mp == tcli.Date)
						{
							calc.pos = nRows;
							nRows++;
						}
					}

					 // Sequential order for calls displayed
					for (int o1 = 0; o1 < cli.cc.Count; o1++)
					{
						// This nested pass swaps row numbers between two same-day calls whenever
						// the outer one arrives later than the inner one. Only the pos values
						// move; the list order of cli.cc stays as it is.
						ClientCall co1 = cli.cc[o1];
						DateTime to1 = DateTime.Parse(co1.dtDay);
						if (mp == to1.Date)
						{
							for (int o2 = 0; o2 < cli.cc.Count; o2++)
							{
								ClientCall co2 = cli.cc[o2];
								DateTime to2 = DateTime.Parse(co2.dtDay);
								if (mp == to2.Date)
								{
									if (co1.arrive > co2.arrive)
									{
										int newpos = co1.pos;
										co1.pos = co2.pos;
										co2.pos = newpos;
									}
								}
							}
						}
					}

					// One client row is kept even on a day without calls, so with no calls nRows
					// goes from 1 to 2.
					if (nRows < 2)
						nRows = 2;

				}
				else
				{
					// In collapsed mode nRows is still 0 here. Every client call of the day is
					// therefore drawn on row 0 together with the contracts, and only that one row
					// is counted.
					foreach (ClientCall calc in cli.cc)
					{
						DateTime tcli = DateTime.Parse(calc.dtDay);
						if (mp == tcli.Date)
						{
							calc.pos = nRows;
						}
					}
					nRows++;

					if (nRows < 1)
						nRows = 1;
				}

				 // Then store index for employees
				foreach (EmployeeCall calc in emp.cc)
				{
						// Every employee call, whatever its day, goes on the single row after the
						// client rows. Its date is checked when drawing.
						calc.pos = nRows;
				}

				// nRotaHigh is the employee row index and nRows becomes the total row count.
				// Expanded with three calls on the day, that gives contracts at 0, calls at 1 to 3
				// and the employee row at 4, five rows in all; collapsed, it gives row 0 and
				// employee row 1. pos lives on the shared records and is rewritten for each day,
				// so after the loop it holds the last day's layout.
				int nRotaHigh = nRows;

				nRows++;


				for (int k = 0; k < nRows; k++)
				{
					// Each row gets a header label and a row of cells. Both are appended in row
					// order, so header k lines up with row k.
					var stackRotaRow = new StackLayout();
					stackRotaRow.Margin = 0;
					stackRotaRow.Padding = 0.5;
					stackRotaRow.BackgroundColor = Color.Black;
					stackRotaRow.Spacing = 0;
					if (orientation == 1)
						stackRotaRow.Orientation = StackOrientation.Horizontal;
					else
						stackRotaRow.Orientation = StackOrientation.Vertical;

					var plancallLabel = new Label();
					plancallLabel.TextColor = Color.Black;
					plancallLabel.Margin = 0.5;
					plancallLabel.VerticalTextAlignment = TextAlignment.Center;
					plancallLabel.HorizontalTextAlignment = TextAlignment.Start;

					if (orientation == 1)
					{
						plancallLabel.WidthRequest = 75 * nSize / 20;
						plancallLabel.HeightRequest = nSize;
					}
					else
					{
						plancallLabel.HeightRequest = 25 * nSize / 20;
						plancallLabel.WidthRequest = nSize * 15 / 4;
					}

					plancallLabel.FontSize = 8 * nSize / 20;

					date = dtDateFrom.Date;
					date = date.AddDays(j);

					string szDate = date.ToString("ddd dd/MM");

					// Row 0 and the client rows go to the first header and line stacks, and the
					// employee row goes to the second. The employee row is therefore always drawn
					// after the client block.
					if (k == 0)
					{
						plancallLabel.Text = szDate + ", " + cli.szClient;
						plancallLabel.BackgroundColor = Color.Silver;

						stackRotaHeader1.Children.Add(plancallLabel);
					}
					else if (k == nRotaHigh)
						{
						plancallLabel.Text = szDate + ", " + emp.szEmployee;
						plancallLabel.BackgroundColor = Color.LightSeaGreen;

						stackRotaHeader2.Children.Add(plancallLabel);
					}
					else
					{
						plancallLabel.Text = szDate + ", " + cli.szClient;
						plancallLabel.BackgroundColor = Color.LightSkyBlue;

						stackRotaHeader1.Children.Add(plancallLabel);
					}

					// labelsCall is indexed by segment like labels. Cells exist only from m_nSegSt
					// to m_nSegEn - 1, so every write below is either guarded by that range or
					// stays inside those loop bounds.
					var labelsCall = new MyLabel[96];

					for (i = m_nSegSt; i < m_nSegEn; i++)
					{
						labelsCall[i] = new MyLabel();

						labelsCall[i].Margin = 0.5;

						if (i == (i / 4) * 4)
                        {
							if (orientation == 1)
								labelsCall[i].Margin = new Thickness(1, 0.5, 0.5, 0.5);
							else
								labelsCall[i].Margin = new Thickness(0.5, 1, 0.5, 0.5);
						}

						labelsCall[i].BackgroundColor = Color.White;
						// savedColor is what the single-tap handler restores, and it is updated
						// whenever a later step repaints the cell.
						labelsCall[i].savedColor = labelsCall[i].BackgroundColor;

						if (orientation == 1)
						{
							labelsCall[i].WidthRequest = 25 * nSize / 20;
							labelsCall[i].HeightRequest = nSize;
						}
						else
						{
							labelsCall[i].HeightRequest = 25 * nSize / 20;
							labelsCall[i].WidthRequest = nSize * 15 / 4;
						}
						labelsCall[i].FontSize = 15 * nSize / 20;
						labelsCall[i].Text = "";
						// seg and dt are what the calltype-1 highlight matches against a tag's
						// segment range and date.
						labelsCall[i].seg = i;
						labelsCall[i].dt = mp;

						// Both recognizers are single instances shared by every cell, so their
						// handlers find the cell through the sender.
						labelsCall[i].GestureRecognizers.Add(tapGestureRecognizer);
						labelsCall[i].GestureRecognizers.Add(doubleTapGestureRecognizer);

						stackRotaRow.Children.Add(labelsCall[i]);

						// The first cell two segments before currentSeg, in the first row drawn,
						// becomes the scroll target; later rows and days don't replace it.
						if (i == currentSeg-2 && currentLabel == null)
							currentLabel = labelsCall[i];
					}

					i++;

					if (k == 0)
						stackRotaHeaderLine2.Children.Add(stackRotaRow);
					else if (k == nRotaHigh)
						stackRotaHeaderLine3.Children.Add(stackRotaRow);
					else
						stackRotaHeaderLine2.Children.Add(stackRotaRow);

					// Shade field for those areas where it is covered


					foreach (RespiteCall r in cli.cr)
                    {
						// Respite shading applies to client and contract rows but not to the
						// employee row. Segments nSt / 15 up to nEn / 15 - 1 are painted, so
						// minutes 600 to 720 fill segments 40 to 47 (10:00 to 11:45). The colour
						// is saved further down unless another step repaints the cell.
						if (k != nRotaHigh)
						{
							DateTime tr = DateTime.Parse(r.dtDay);
							if (mp == tr.Date)
							{
								for (int l = r.nSt / 15; l < r.nEn / 15; l++)
								{
									if (l >= m_nSegSt && l < m_nSegEn)
									{
										labelsCall[l].Text = "";
										labelsCall[l].BackgroundColor = Color.PaleGreen;
									}
								}
							}
						}
					}


					// These per-row tallies are indexed by segment number even though they have
					// 1440 slots. reqDetail sums required numbers, conDetail counts client calls
					// linked to each contract, cliDetail numbers calls as they are drawn, and
					// unvisDetail counts calls with no matching contract.
					int[] reqDetail = new int[1440];
					int[] conDetail = new int[1440];
					int[] cliDetail = new int[1440];
					int[] unaccDetail = new int[1440];
					int[] ordDetail = new int[1440];
					int[] unvisDetail = new int[1440];
					for (int l = 0; l < 1440; l++)
                    {
						reqDetail[l] = 0;
						conDetail[l] = 0;
						cliDetail[l] = 0;
						unaccDetail[l] = 0;
						ordDetail[l] = 0;
						unvisDetail[l] = 0;
					}

					for (int ll = m_nSegSt; ll < m_nSegEn; ll++)
                    {
						bool bTitle = false;
						foreach (ClientCall calc in cli.cc)
						{
							// On row 0 only, a client call on mp that covers this segment, and
							// whose contractid matches no contract with the same dtDay string, is
							// counted in unvisDetail and painted Salmon.
							if (k == 0)
                            {
								DateTime todf = DateTime.Parse(calc.dtDay);
								if (mp == todf.Date && ll >= calc.arrive / 15 && ll < calc.leave / 15)
                                {
									bool bHasContract = false;
									foreach (ContractCall contractIn in cli.cn)
									{
										if (calc.dtDay == contractIn.dtDay && contractIn.nDID == calc.contractid)
											bHasContract = true;
									}

									if (!bHasContract)
                                    {
										unvisDetail[ll]++;
										labelsCall[ll].BackgroundColor = Color.Salmon;
									}
								}
							}
						}

						foreach (ContractCall contractIn in cli.cn)
						{
							int r = 0;
							// Because every contract has pos 0, this block only fills row 0.
							if (k == contractIn.pos)
							{
								int leave = contractIn.nSt + contractIn.nDur;
								// A contract ending at minute 1439 is stretched to 1440, so that
								// 1440 / 15 = 96 takes in segment 95. With 1439 / 15 = 95, the
								// loop would stop before 95 and leave the last quarter-hour blank.
								if (leave == 1439)
									leave = 1440;

								if (ll >= contractIn.nSt / 15 && ll < leave / 15)
								{
									DateTime todis = DateTime.Parse(contractIn.dtDay);
									if (mp == todis.Date)
									{
										// The row header takes the description of the contract
										// covering this segment; with several contracts, the last
										// one drawn wins.
										plancallLabel.Text = szDate + ", " + cli.szClient + ", " + contractIn.szDesc;
										plancallLabel.BackgroundColor = Color.Silver;

										if (ll == contractIn.nSt / 15) bTitle = true;

										labelsCall[ll].calltype = 1;

										// r counts client calls whose dtDay string equals the
										// contract's and whose contractid is its nDID. Here the
										// dates are compared as strings, not parsed.
										foreach (ClientCall co1 in cli.cc)
										{
											if (contractIn.dtDay == co1.dtDay)
											{
												if (contractIn.nDID == co1.contractid)
													r++;
											}
										}

										// Overlapping contracts add up: two contracts needing 1
										// and 2 on the same segment give reqDetail 3.
										reqDetail[ll]+= contractIn.nReq;
										conDetail[ll]+= r;

										string conTimeSt = contractIn.St;
										string conTimeEn = contractIn.En;

										// Linked contracts show their joint span. If this
										// contract's nNextSegment names another, the end time
										// comes from that one; if another names this one, the
										// start time comes from it. Only one link is followed each
										// way.
										foreach (ContractCall call in cli.cn)
										{
											if (call.nDID == contractIn.nNextSegment && contractIn.nNextSegment > 0)
												conTimeEn = call.En;
											if (contractIn.nDID == call.nNextSegment && call.nNextSegment > 0)
												conTimeSt = call.St;
										}

										string szMessage = cli.szClient + " - " + cli.szTelephone + "\r\n" + contractIn.szDesc + " - Required Number: " + contractIn.nReq.ToString() + ", Actual Number: " + r.ToString() + "\r\n" + conTimeSt + " - " + conTimeEn + "\r\n";

										FormattedString f = new FormattedString();
										Span s = new Span();
										s.FontAttributes = FontAttributes.Bold;
										s.FontSize = 18;
										s.Text = "Contract Details:\r\n";
										f.Spans.Add(s);

										s = new Span();
										s.FontAttributes = FontAttributes.None;
										s.FontSize = 15;
										s.Text = szMessage;
										f.Spans.Add(s);

										// type 0 marks fewer calls than required and type 1 marks
										// more. When the numbers match, type keeps whatever the
										// constructor gives it.
										RotaException re = new RotaException();
										if (r < contractIn.nReq)
											re.type = 0;
										else if (r > contractIn.nReq)
											re.type = 1;

										re.szEmployee = "";
										// segEn here is not stretched for 1439, which is why the
										// tap handler maps 95 to 96.
										re.segSt = contractIn.nSt / 15;
										re.segEn = (contractIn.nSt + contractIn.nDur) / 15;
										re.message = szMessage;
										re.button = "Edit";
										re.calltype = 1;
										re.rotaid = 0;
										re.contractid = contractIn.nDID;
										re.szDisplayText = f;

										if (contractIn.nLock == 1)
                                        {
											re.standOutMessage = "Time Critical Call";
											labelsCall[ll].TextColor = Color.HotPink;
                                        }
										else
											re.standOutMessage = "";

										// Each covered segment gets its own RotaException, so a
										// two-hour contract adds eight tags, one per cell.
										labelsCall[ll].Tags.Add(re);
									}
								}
							}
						}

						// Colour priority per segment is Red when short, Orange when over, Salmon
						// for an unmatched call, and Green when balanced and non-zero. Otherwise
						// the cell keeps white or the respite green.
						if (conDetail[ll] < reqDetail[ll])
						{
							labelsCall[ll].BackgroundColor = Color.Red;
						}
						else if (conDetail[ll] > reqDetail[ll])
						{
							labelsCall[ll].BackgroundColor = Color.Orange;
						}
						else if (unvisDetail[ll] > 0)
						{
							labelsCall[ll].BackgroundColor = Color.Salmon;
						}
						else if (conDetail[ll] == reqDetail[ll] && conDetail[ll] != 0)
						{
							labelsCall[ll].BackgroundColor = Color.Green;
						}

						// Saving here makes single-tap deselection return the cell to this status
						// colour.
						labelsCall[ll].savedColor = labelsCall[ll].BackgroundColor;

						if (reqDetail[ll] != 0)
						{
							if (bTitle)
								labelsCall[ll].FontSize = 15 * nSize / 20;
							else
								labelsCall[ll].FontSize = 10 * nSize / 20;

							// Expanded rows show the required number, while collapsed rows show
							// the shortfall. With 2 required, 1 call shows "1" and 3 calls show
							// "-1".
							if (expand)
								labelsCall[ll].Text = reqDetail[ll].ToString();
							else
								labelsCall[ll].Text = (reqDetail[ll] - conDetail[ll]).ToString();
						}
					}

					// Client calls are drawn on the row their pos selects; in collapsed mode that
					// is row 0, on top of the contract status.
					foreach (ClientCall calc in cli.cc)
					{
						if (k == calc.pos)
						{
							DateTime todaf = DateTime.Parse(calc.dtDay);
							if (mp == todaf.Date)
							{

								plancallLabel.Text = szDate + ", " + cli.szClient;
								plancallLabel.BackgroundColor = Color.LightSkyBlue;

								int leave = calc.leave;
								// This is the same 1439 stretch as for contracts, so a call ending
								// at minute 1439 fills segment 95.
								if (leave == 1439)
									leave = 1440;

								for (int l = calc.arrive / 15; l < leave / 15; l++)
								{
									// szColour packs four bytes: the top one becomes alpha and the
									// other three become red, green and blue in order. For
									// example, 0xFF336699 gives alpha 0xFF, red 0x33, green 0x66
									// and blue 0x99. The uint cast keeps the bit pattern of a
									// negative Int32.
									uint code = (uint)Int32Parse(calc.szColour);
									uint r = code / 0x1000000;
									uint g = (code / 0x10000) - r * 256;
									uint b = (code / 0x100) - r * 0x10000 - g * 256;
									uint a = code - r * 0x1000000 - g * 0x10000 - b * 256;

									if (l >= m_nSegSt && l < m_nSegEn)
									{
										// In collapsed mode the call colour is painted only where
										// the segment is balanced and has no unmatched call, so
										// the red, orange and salmon warnings stay visible under
										// calls.
										if (expand || (reqDetail[l] == conDetail[l] && unvisDetail[l] == 0))
                                        {
											labelsCall[l].BackgroundColor = Color.FromRgba((int)g, (int)b, (int)a, (int)r);
											labelsCall[l].FontSize = 15 * nSize / 20;
											labelsCall[l].Text = "";
											labelsCall[l].savedColor = labelsCall[l].BackgroundColor;
                                        }

										string szMessage = cli.szClient + " - " + cli.szTelephone + "\r\n" + calc.szEmployee + " - " + calc.szTelephone + "/" + calc.szMobile + "\r\n" + calc.dtSt + " - " + calc.dtEn + "\r\n" + calc.szNotes + "\r\n";
									

										// Marking the cell calltype 0 with the call's docid lets a
										// single tap light up all of this call's cells.
										labelsCall[l].calltype = 0;
										labelsCall[l].rotaID = calc.docid;
										labelsCall[l].szEmployee = calc.szEmployee;

										string arrLeave = string.Empty;

										DateTime tocall = DateTime.Parse(calc.dtDay).Date;

										DateTime callWithin15Arr = tocall;
										DateTime callWithin15Leave = tocall;

										// A clockarrive of 0 dates the arrival one day earlier,
										// and a clockleave of 0 dates the departure one day later,
										// in the texts built below.
										if (calc.clockarrive == 0) callWithin15Arr = callWithin15Arr.AddDays(-1);
										if (calc.clockleave == 0) callWithin15Leave = callWithin15Leave.AddDays(1);

										// The call's first segment shows two marks, clock-in then
										// clock-out, with √ when sent and X when not: XX, X√, √X
										// or √√. The second segment shows the employee name or, in
										// collapsed mode with more than one required, the
										// linked-call count.
										if (calc.dtIn == "")
                                        {
											szMessage = szMessage + "No Clockings Sent";
											arrLeave = "No Clockings Sent";
											if (l == calc.arrive / 15)
											{
												labelsCall[l].Text = "XX";
												// unaccDetail and ordDetail treat 1 as sticky over
												// 2. Once a call on the segment sets 1, later calls
												// on the same segment don't lower it to 2.
												unaccDetail[l] = 1;
												ordDetail[l] = 1;
												if (calc.dtOut != "")
												{
													szMessage = szMessage + "No Clock In Sent " + calc.dtInNight + ", Departed : " + calc.dtOutNight;
													arrLeave = "No Clock In Sent - " + callWithin15Leave.Date.ToString("dd/MM") + " " + calc.dtOutNight;
													labelsCall[l].Text = "X√";
													unaccDetail[l] = 1;
													if (ordDetail[l] != 1)
														ordDetail[l] = 2;
												}
											}
                                            if (l == calc.arrive / 15 + 1)
                                            {
												if (expand || reqDetail[l] <= 1)
												{
													labelsCall[l].Text = calc.szEmployee;
													labelsCall[l].FontSize = 15 * nSize / 40;
												}
												else if (!expand && reqDetail[l] > 1)
                                                {
													labelsCall[l].Text = conDetail[l].ToString();
													labelsCall[l].FontSize = 15 * nSize / 20;
												}
											}
										}
										else if (calc.dtOut == "")
										{
											szMessage = szMessage + "Arrived : " + callWithin15Arr.ToString("dd/MM") + " " + calc.dtInNight + " - No Clock Out Sent";
											arrLeave = callWithin15Arr.Date.ToString("dd/MM") + " " + calc.dtInNight + " - No Clock Out Sent";
											if (l == calc.arrive / 15)
											{
												labelsCall[l].Text = "√X";
												if (unaccDetail[l] != 1)
													unaccDetail[l] = 2;
												ordDetail[l] = 1;
											}
											if (l == calc.arrive / 15 + 1)
											{
												if (expand || reqDetail[l] <= 1)
												{
													labelsCall[l].Text = calc.szEmployee;
													labelsCall[l].FontSize = 15 * nSize / 40;
												}
												else if (!expand && reqDetail[l] > 1)
												{
													labelsCall[l].Text = conDetail[l].ToString();
													labelsCall[l].FontSize = 15 * nSize / 20;
												}
											}
										}
										else
										{
											if (calc.clockarrive > calc.clockleave)
											{
												szMessage = szMessage + "Arrived : " + callWithin15Arr.ToString("dd/MM") + " " + calc.dtInNight + " - Incorrect Clocking Sequence";
												arrLeave = callWithin15Arr.ToString("dd/MM") + " " + calc.dtInNight + " - " + callWithin15Leave.ToString("dd/MM") + " " + calc.dtOutNight + " - Incorrect Clocking Sequence";
											}
											else
											{
												szMessage = szMessage + "Arrived : " + callWithin15Arr.ToString("dd/MM") + " " + calc.dtInNight + ", Departed : " + calc.dtOutNight;
												arrLeave = callWithin15Arr.ToString("dd/MM") + " " + calc.dtInNight + " - " + callWithin15Leave.ToString("dd/MM") + " " + calc.dtOutNight;
											}
											if (l == calc.arrive / 15)
											{
												labelsCall[l].Text = "√√";
												if (unaccDetail[l] != 1)
													unaccDetail[l] = 2;
												if (ordDetail[l] != 1)
													ordDetail[l] = 2;
											}

											if (l == calc.arrive / 15 + 1)
											{
												if (expand || reqDetail[l] <= 1)
												{
													labelsCall[l].Text = calc.szEmployee;
													labelsCall[l].FontSize = 15 * nSize / 40;
												}
												else if (!expand && reqDetail[l] > 1)
												{
													labelsCall[l].Text = conDetail[l].ToString();
													labelsCall[l].FontSize = 15 * nSize / 20;
												}
											}
										}

										RotaException re = new RotaException();
										re.szEmployee = calc.szEmployee;
										re.segSt = calc.arrive / 15;
										re.segEn = calc.leave / 15;
										re.message = szMessage;
										re.button = "Edit";
										re.calltype = 0;
										re.type = 4;
										re.notes = calc.szNotes;
										re.rotaid = calc.docid; 
										string szCon = "";
										// cliDetail numbers the calls drawn on this segment. Where
										// more than one call is linked, which only happens on row
										// 0 where conDetail is filled, each call gets "Call 1",
										// "Call 2" and so on.
										cliDetail[l]++;
										if (conDetail[l] > 1)
                                        {
											szCon = "Call " + cliDetail[l].ToString();
                                        }

										// A call linked to a contract with nLock 1 is flagged
										// "Time Critical Call" and its text is shown in HotPink.
										foreach (ContractCall con in cli.cn)
										{
											if (con.nDID == calc.contractid && con.nLock == 1)
											{
												re.standOutMessage = "Time Critical Call";
												labelsCall[l].TextColor = Color.HotPink;
											}
										}

										re.szDisplayText = FormatCallInfo(cli, calc, arrLeave, szCon);

										labelsCall[l].Tags.Add(re);
									}
								}
							}
						}
					}


					// Employee entries all share row nRotaHigh, and only those dated mp are drawn.
					// Unlike client calls, leave is not stretched from 1439, so such an entry
					// stops before segment 95.
					foreach (EmployeeCall calc in emp.cc)
					{
						if (k == calc.pos)
						{
							DateTime toemp = DateTime.Parse(calc.dtDay);
							if (mp == toemp.Date)
							{

								plancallLabel.Text = szDate + ", " + emp.szEmployee;
								plancallLabel.BackgroundColor = Color.LightSeaGreen;

								for (int l = calc.arrive / 15; l < calc.leave / 15; l++)
								{
									uint code = (uint)Int32Parse(calc.szColour);
									uint r = code / 0x1000000;
									uint g = (code / 0x10000) - r * 256;
									uint b = (code / 0x100) - r * 0x10000 - g * 256;
									uint a = code - r * 0x1000000 - g * 0x10000 - b * 256;

									if (l >= m_nSegSt && l < m_nSegEn)
									{
										string szMessage = emp.szEmployee + " - " + emp.szTelephone + "/" + emp.szMobile + "\r\n" + calc.szClient + " - " + calc.szTelephone + "\r\n" + calc.dtSt + " - " + calc.dtEn + "\r\n" + calc.szNotes + "\r\n";

										// The length check stops Substring(0, 9) from throwing on
										// short pay-rate text. A pay rate starting with
										// "Cancelled" is added to the message.
										if (calc.szPayRate.Length >= 9)
										{
											if (calc.szPayRate.Substring(0, 9) == "Cancelled")
												szMessage = emp.szEmployee + " - " + emp.szTelephone + "/" + emp.szMobile + "\r\n" + calc.szClient + " - " + calc.szTelephone + "\r\n" + calc.dtSt + " - " + calc.dtEn + "\r\n" + calc.szPayRate + "\r\n" + calc.szNotes + "\r\n";
										}

										string arrLeave = "";
										string doubEM = "";

										// A "Call" entry is always painted in its own colour, over
										// anything drawn earlier in the segment.
										if (calc.szType == "Call")
										{
											// doubEM names another employee who has a client call
											// on the same day and contract. If there are several,
											// the last one in cli.cc wins.
											foreach (ClientCall clcal in cli.cc)
											{
												if (clcal.employeeid != emp.employeeid && clcal.dtDay == calc.dtDay && clcal.contractid == calc.contractid)
												{
													doubEM = clcal.szEmployee+"\r\n";
												}
											}

											labelsCall[l].BackgroundColor = Color.FromRgba((int)g, (int)b, (int)a, (int)r);
											labelsCall[l].savedColor = labelsCall[l].BackgroundColor;
											labelsCall[l].FontSize = 15 * nSize / 20;
											labelsCall[l].Text = "";
											labelsCall[l].rotaID = calc.docid;

											DateTime tocall = DateTime.Parse(calc.dtDay).Date;

											DateTime callWithin15Arr = tocall;
											DateTime callWithin15Leave = tocall;

											if (calc.clockarrive == 0) callWithin15Arr = callWithin15Arr.AddDays(-1);
											if (calc.clockleave == 0) callWithin15Leave = callWithin15Leave.AddDays(1);

											if (calc.dtIn == "")
											{
												szMessage = szMessage + "No Clockings Sent";
												arrLeave = "No Clockings Sent";
												if (l == calc.arrive / 15)
												{
													labelsCall[l].Text = "XX";
													if (calc.dtOut != "")
													{
														szMessage = szMessage + "No Clock In Sent " + calc.dtInNight + ", Departed : " + calc.dtOutNight;
														arrLeave = "No Clock In Sent - " + callWithin15Leave.Date.ToString("dd/MM") + " " + calc.dtOutNight;
														labelsCall[l].Text = "X√";
													}
												}
												if (l == calc.arrive / 15 + 1)
												{
													labelsCall[l].Text = calc.szClient;
													labelsCall[l].FontSize = 15 * nSize / 40;
												}
											}
											else if (calc.dtOut == "")
											{
												szMessage = szMessage + "Arrived : " + callWithin15Arr.ToString("dd/MM") + " " + calc.dtInNight + " - No Clock Out Sent";
												arrLeave = callWithin15Arr.Date.ToString("dd/MM") + " " + calc.dtInNight + " - No Clock Out Sent";
												if (l == calc.arrive / 15)
												{
													labelsCall[l].Text = "√X";
												}
												if (l == calc.arrive / 15 + 1)
												{
													labelsCall[l].Text = calc.szClient;
													labelsCall[l].FontSize = 15 * nSize / 40;
												}
											}
											else
											{
												if (calc.clockarrive > calc.clockleave)
												{
													szMessage = szMessage + "Arrived : " + callWithin15Arr.ToString("dd/MM") + " " + calc.dtInNight + " - Incorrect Clocking Sequence";
													arrLeave = callWithin15Arr.ToString("dd/MM") + " " + calc.dtInNight + " - " + callWithin15Leave.ToString("dd/MM") + " " + calc.dtOutNight + " - Incorrect Clocking Sequence";
												}
												else
												{
													szMessage = szMessage + "Arrived : " + callWithin15Arr.ToString("dd/MM") + " " + calc.dtInNight + ", Departed : " + calc.dtOutNight;
													arrLeave = callWithin15Arr.ToString("dd/MM") + " " + calc.dtInNight + " - " + callWithin15Leave.ToString("dd/MM") + " " + calc.dtOutNight;
												}

												if (l == calc.arrive / 15)
												{
													labelsCall[l].Text = "√√";
												}

												if (l == calc.arrive / 15 + 1)
												{
													labelsCall[l].Text = calc.szClient;
													labelsCall[l].FontSize = 15 * nSize / 40;
												}
											}

											// Only Call entries store segSt and segEn on the cell
											// itself.
											labelsCall[l].calltype = 0;
											labelsCall[l].segSt = calc.arrive / 15;
											labelsCall[l].segEn = calc.leave / 15;
											labelsCall[l].szEmployee = emp.szEmployee;
										}
										else
										{
											// Non-call entries rebuild the message without the
											// client telephone.
											szMessage = emp.szEmployee + " - " + emp.szTelephone + "/" + emp.szMobile + "\r\n" + calc.szClient + "\r\n" + calc.dtSt + " - " + calc.dtEn + "\r\n" + calc.szNotes + "\r\n";

											labelsCall[l].FontAttributes = FontAttributes.None;
											labelsCall[l].szEmployee = emp.szEmployee;
											// When entries overlap, a cell already at calltype 0
											// keeps its type and colour. An Absence takes the cell
											// as calltype 1, and any other type takes it as
											// calltype 2 only if the cell is not already calltype
											// 1.
											if (labelsCall[l].calltype != 0)
											{
												if (calc.szType == "Absence")
												{
													labelsCall[l].calltype = 1;
													labelsCall[l].rotaID = calc.docid;
													labelsCall[l].BackgroundColor = Color.FromRgba((int)g, (int)b, (int)a, (int)r);
													labelsCall[l].savedColor = labelsCall[l].BackgroundColor;
												}
												else if (labelsCall[l].calltype != 1)
												{
													labelsCall[l].calltype = 2;
													labelsCall[l].BackgroundColor = Color.FromRgba((int)g, (int)b, (int)a, (int)r);
													labelsCall[l].savedColor = labelsCall[l].BackgroundColor;
												}
											}
										}

										RotaException re = new RotaException();
										re.szEmployee = emp.szEmployee;
										re.segSt = calc.arrive / 15;
										re.segEn = calc.leave / 15;
										re.message = szMessage;

										// The button caption follows the entry type: Edit for
										// calls unless szNoAction is "1", Remove for absences, and
										// none for other types.
										if (calc.szType == "Call")
										{
											re.calltype = 0;
											re.button = "Edit";
											if (calc.szNoAction == "1")
												re.button = "";
										}
										else if (calc.szType == "Absence")
										{
											re.calltype = 1;
											re.button = "Remove";
										}
										else
										{
											re.calltype = 2;
											re.button = "";
										}

										re.type = 4;
										re.rotaid = calc.docid;
										re.notes = calc.szNotes;

										foreach (ContractCall con in cli.cn)
										{
											if (con.nDID == calc.contractid && con.nLock == 1)
											{
												re.standOutMessage = "Time Critical Call";
												labelsCall[l].TextColor = Color.HotPink;
											}
										}

										re.szDisplayText = FormatEmployeeCallInfo(emp, calc, arrLeave, doubEM);

										labelsCall[l].Tags.Add(re);
									}
								}
							}
						}
					}
				}
			}

			// The whole block is attached once, after every day has been built.
			viewInner2.Children.Add(stackRotaHeaderBlock, 0, 0);

			// Only the first build scrolls to the target cell; clearing bFirst1 stops later
			// rebuilds from scrolling.
			if (currentLabel != null && bFirst1 == true)
			{
				scrollInner2.ScrollToAsync(currentLabel, ScrollToPosition.Start, false);
				bFirst1 = false;
			}

			// Insert mode is switched off on both exits.
			InsertMode(0);
			return true;
		}

	}
}
