/*
 * Lets the user request a care plan report for one client and shows the reply as on-screen tables.
 * Create_Tapped sends the date range, client ID and report type to the server through
 * App.mp.CallServerFunctionRetry. The server's answer comes back to HandleReturn, and a failed
 * call comes back to HandleFail. HandleReturn turns each HTML table in the reply into a Grid of
 * labels inside mainPanel.
 */
using System;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Linq;
using HomeCareLogger;

namespace HomeCareLogger.Views
{
	public partial class carereports : ContentPage
	{
		/// <summary>
		/// Client ID, sent encrypted as clientID.
		/// </summary>
		string m_szID = "";
		/// <summary>
		/// Sent unencrypted as the type parameter; a value of 1 also hides the date controls.
		/// </summary>
		int m_type;

		public carereports(string szID, string szSite, int type)
		{	
			InitializeComponent();

			m_szID = szID;
			m_type = type;

			lblSite.Text = szSite;
			
			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);
			
			BrandPage();

			// The default range covers seven days, today included: if today is the 10th, the range
			// runs from the 4th to the 10th.
			DateFrom.Date = DateTime.Now.Date.AddDays(-6);
			DateTo.Date = DateTime.Now.Date;

			// The pickers are only hidden, so Create_Tapped still sends these default dates.
			if (type == 1)
			{
				lblFrom.IsVisible = false;
				lblTo.IsVisible = false;
				DateFrom.IsVisible = false;
				DateTo.IsVisible = false;
			}
		}

		public void BrandPage()
		{
			lblCompany.Text = App.mp.m_szName;
			btnCreate.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		}

		/// <summary>
		/// Reports any failed call as a missing server and always returns true.
		/// </summary>
		public bool HandleFail(FailData fd)
		{
		    DisplayAlert("Communications Problem", "Server not found", "Close");
			return true;
		}

		public bool HandleReturn(string szIn)
		{
			if (szIn != null)
			{
				string xml2 = szIn;
				// If the reply has no closing body tag, the panel keeps its old content.
				int pos = xml2.IndexOf("</body>");
				if (pos != -1)
				{
					// Adding 7, the length of "</body>", keeps the tag itself and drops the
					// trailing text so the reply parses as XML.
					xml2 = xml2.Substring(0, pos + 7);
					
					XDocument doc = XDocument.Parse(xml2);
					IEnumerable<XNode> nodes = doc.Descendants();
					
					// The first descendant of the document is its root element.
					var nodeDet = nodes.ElementAt(0) as XElement;

					mainPanel.Children.Clear();

					IEnumerable<XNode> nodes2 = nodeDet.Descendants();
					IEnumerator<XNode> inode2 = nodes2.GetEnumerator();
					while (inode2.MoveNext())
					{
						var nodeTable = inode2.Current as XElement;

						if (nodeTable.Name == "table")
						{
							int iRowNo = 0;
							Grid grid1 = new Grid();
							grid1.BackgroundColor = Color.White;
							grid1.Margin = new Thickness(0, 0, 0, 0);
							grid1.ColumnSpacing = (double)0.0;

							foreach (XElement nodeRow in nodeTable.Descendants())
							{
								if (nodeRow.Name == "tr")
								{
									RowDefinition rowDef = new RowDefinition();
									rowDef.Height = new GridLength(1, GridUnitType.Auto);
									grid1.RowDefinitions.Add(rowDef);

									int iColNo = 0;
									foreach (XElement nodeCol in nodeRow.Descendants())
									{
										if (nodeCol.Name == "td")
										{
											Label lbl2 = new Label();
											lbl2.TextColor = Color.Black;
									
											foreach (XAttribute attr in nodeCol.Attributes()) 
											{
												// A cell is shown bold only when it carries
												// Column="Column".
												if ((attr.Name == "Column") && (attr.Value == "Column"))
												{
													lbl2.FontAttributes = FontAttributes.Bold;
												}
											}

											// Only first-row cells add columns, so the header row
											// sets the column count, each column with an equal
											// star width.
											if (iRowNo == 0)
											{
												ColumnDefinition colDefNo = new ColumnDefinition();
												colDefNo.Width = new GridLength(1, GridUnitType.Star);
												grid1.ColumnDefinitions.Add(colDefNo);
											}
									
											lbl2.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;
											lbl2.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start;
									
											// Value joins all the text nested in the cell.
											lbl2.Text = nodeCol.Value;
											
											// The label is placed at column iColNo and row iRowNo.
											grid1.Children.Add(lbl2, iColNo, iRowNo);
											
											iColNo = iColNo + 1;
										}
									}
					
									iRowNo = iRowNo + 1;
								}
							}
							mainPanel.Children.Add(grid1);
						}
					}
				}
			}
			sendMail = false;

			return true;
		}

		string GetHtmlShell()
		{
			string szOutput = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" ><head>    <title>Timesheet Report</title></head></html>";
			
			return szOutput;
		}

		void Back_Tapped(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}

		void Create_Tapped(object sender, EventArgs e)
		{
			sendMail = false;
			// Both dates are sent at midnight in yyyy-MM-dd HH:mm:ss form and encrypted with
			// App.Encrypt, as is the client ID.
			App.mp.CallServerFunctionRetry(this, "GetCarePlanReport?dateFrom=" + App.Encrypt(DateFrom.Date.ToString("yyyy-MM-dd HH:mm:ss")) + "&dateTo=" + App.Encrypt(DateTo.Date.ToString("yyyy-MM-dd HH:mm:ss")) + "&clientID=" + App.Encrypt(m_szID) + "&type=" + m_type.ToString(), false, HandleReturn, HandleFail, true);
		}
		
		bool sendMail;
		string [][] szEmailRows;
	}
}
