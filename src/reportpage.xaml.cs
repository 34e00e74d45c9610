/*
 * Requests a report for the selected areas and date range from the server, then draws each table
 * in the HTML reply as a grid of labels. The constructor joins the selected areas into a quoted,
 * comma-separated list, encrypts each query value, and starts a retried server call with
 * HandleReturn and HandleFail as callbacks. HandleReturn cuts the reply after the closing body
 * tag, parses it as XML and replaces mainPanel's contents with one Grid per table. The back button
 * pops the page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;

namespace HomeCareLogger.Views {
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute (global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class reportpage : global::Xamarin.Forms.ContentPage {
		public reportpage(System.DateTime dateFrom, System.DateTime dateTo)
		{
			InitializeComponent ();
			global::Xamarin.Forms.NavigationPage.SetHasNavigationBar (this, false);
			NavigationPage.SetHasBackButton (this, false);
			BrandPage ();
			string szList = "";
			for (int index1 = 0; index1 < App.mp.selectedAreas.Count; index1++)
			{
				szList = szList + "'" + App.mp.selectedAreas[index1] + "',";
			}
			// Drops the trailing comma, so areas A and B give "'A','B'" rather than "'A','B',";
			// with no areas the list stays empty and is sent as is.
			if (szList.Length > 0)
				szList = szList.Substring(0, szList.Length - 1);
			App.mp.CallServerFunctionRetry(this, "ClientVCarer?area=" + App.Encrypt(szList) + "&from=" + 
				App.Encrypt(dateFrom.ToString("yyyy-MM-dd HH:mm:ss")) +
				"&to=" + App.Encrypt(dateTo.ToString("yyyy-MM-dd HH:mm:ss")), false, HandleReturn, HandleFail, true);
		}
		public void BrandPage()
		{
			lblCompany.Text = App.mp.m_szName;
			btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		}
		public bool HandleFail(FailData fd)
		{
			DisplayAlert("Communications Problem", "Server not found", "Close");
			return true;
		}
		public bool HandleReturn(string szIn)
		{
			if (szIn != null)
			{
				//we're going to assume that this is going to be in <html><body> html
				string szTemp = szIn;
				int nPos = szTemp.IndexOf("</body>");
				if (nPos != -1)
				{
					// Adding 7, the length of "</body>", keeps the tag itself and discards
					// everything after it.
					szTemp = szTemp.Substring(0, nPos + 7);
					XDocument xdocument = XDocument.Parse(szTemp);
					IEnumerable<XNode> bodyElements = xdocument.Descendants();
					// The first descendant of the document is its root element, so childElements
					// holds every element under the root at any depth.
					XNode item = bodyElements.ElementAt(0);
					IEnumerable<XNode> childElements = ((XElement)item).Descendants();
					mainPanel.Children.Clear();
					foreach (XElement item2 in childElements)
					{
						if (item2.Name == "table")
						{
							int nRow = 0;
							Grid reportGrid = new Grid();
							// The black background shows through the 2-unit spacing and padding
							// around the white labels, drawing the cell borders.
							reportGrid.BackgroundColor = Color.Black;
							reportGrid.Margin = new Thickness(0);
							reportGrid.RowSpacing = 2;							
							reportGrid.ColumnSpacing = 2;
							reportGrid.Padding = new Thickness(1);
							// Both the row and cell loops match elements at any depth.
							foreach (XElement tableRow in item2.Descendants())
							{
								if (tableRow.Name == "tr")
								{
									RowDefinition rowDef = new RowDefinition();
									rowDef.Height = new GridLength(1, GridUnitType.Auto);
									reportGrid.RowDefinitions.Add(rowDef);									
									int nCol = 0;
									foreach (XElement tableRowData in tableRow.Descendants())
									{
										if (tableRowData.Name == "td")
										{
											Label colData = new Label();
											colData.TextColor = Color.Black;
											foreach (XAttribute tdAttrib in tableRowData.Attributes())
											{
												// A cell is bold only when its Column attribute has
												// the value "Column".
												if (tdAttrib.Name == "Column" && tdAttrib.Value == "Column")
												{
													//select bold
													colData.FontAttributes = FontAttributes.Bold;
												}
											}
											// Columns are created only while reading the first
											// row, so the first row's cell count sets the number
											// of column definitions.
											if (nRow == 0)
											{
												ColumnDefinition colDef = new ColumnDefinition();
												colDef.Width= new GridLength(1, GridUnitType.Auto);
												reportGrid.ColumnDefinitions.Add(colDef);
											}
											colData.VerticalTextAlignment = TextAlignment.Center;
											colData.HorizontalTextAlignment = TextAlignment.Start;
											// Value joins the text of all nodes inside the cell.
											colData.Text = tableRowData.Value;
											colData.BackgroundColor = Color.White;
											reportGrid.Children.Add(colData, nCol, nRow);						
											nCol++;
										}
									}
									nRow++;
								}
							}
							mainPanel.Children.Add(reportGrid);
						}
					}
				}
			}
			return true;
		}
		string GetHtmlShell()
		{
			string szShell = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" ><head>" +
				"    <title>Timesheet Report</title></head></html>";
			return szShell;
		}
		void Back_Tapped(object sender, System.EventArgs e)
		{
			Navigation.PopAsync();
		}
	}
}
