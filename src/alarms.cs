/*
 * Shows alarm or task rows from the server for the areas chosen on an earlier page, one list at a
 * time. The constructor and the two tab buttons send a request that carries the stored area
 * string, naming either HandleReturn or HandleReturnTask as the success callback and HandleFail
 * for failure. Each success handler turns the returned rows into display objects and swaps both
 * ItemsSource and ItemTemplate on the shared cbAreas list. The button that is disabled marks which
 * list is on screen.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class alarms : ContentPage
	{
		/// <summary>
		/// Set once in the constructor and reused by both tap handlers, so switching tabs always
		/// queries the same areas.
		/// </summary>
		string m_selectedareas;

		/// <summary>
		/// InitializeComponent must run before BrandPage, because the XAML-named controls it
		/// colours are null until then.
		/// </summary>
		public alarms(string selectedareas)
		{
			m_selectedareas = selectedareas;

			InitializeComponent();
			BrandPage();
			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);

			// The first load shows alarms, so the Alarms button starts disabled.
			App.mp.CallServerFunctionRetry(this, "AndroidCareAlarmsWithArea?szAreas=" + selectedareas, false, HandleReturn, HandleFail, true);
			btnAlarms.IsEnabled = false;
			btnTasks.IsEnabled = true;
		}

		//The function react to the fail Response
		public bool HandleFail(FailData fd)
		{
			// Returns true after showing the alert; the list keeps whatever it showed before.
			DisplayAlert("Communications Problem", "Server not found", "Close");
			return true;
		}

		//Module to deal with the server response - needed to allow repeated calls
		public bool HandleReturn(string szIn)
		{
			// A null response leaves the current list and template untouched.
			if (szIn != null)
			{
				// Each inner array is one row, read by fixed column position below.
				string[][] m_szReturned = App.mp.getReturnedRows(szIn);
				List<AlarmsDisplay> m_data = new List<AlarmsDisplay>();

				DataTemplate template = new DataTemplate(typeof(CustomCell));

				// The rows are parsed but only shown when App.szAreaRows has been set; otherwise
				// the list is left as it was.
				if (App.szAreaRows != null)
				{
					foreach (string[] rows in m_szReturned)
					{
						AlarmsDisplay a = new AlarmsDisplay();

						// Each row needs at least seven fields, in the order employee, client,
						// description, status, action, from, to; a shorter row throws at the first
						// missing index.
						a.Employee = rows[0];
						a.Client = rows[1];
						a.Description = rows[2];
						a.Status = rows[3];
						a.Action = rows[4];
						a.From = rows[5];
						a.To = rows[6];

						m_data.Add(a);
					}

					// Source and template are replaced together so every CustomCell binds to
					// AlarmsDisplay properties; a task template over alarm objects would find no
					// matching properties.
					cbAreas.ItemsSource = m_data;
					cbAreas.ItemTemplate = template;
				}
			}
			return true;
		}

		//Module to deal with the server response - needed to allow repeated calls
		public bool HandleReturnTask(string szIn)
		{
			// Same flow as HandleReturn, but for three-field task rows shown with CustomCellTask.
			if (szIn != null)
			{
				string[][] m_szReturned = App.mp.getReturnedRows(szIn);
				List<TaskDisplay> m_data = new List<TaskDisplay>();

				DataTemplate template = new DataTemplate(typeof(CustomCellTask));

				if (App.szAreaRows != null)
				{
					foreach (string[] rows in m_szReturned)
					{
						TaskDisplay a = new TaskDisplay();

						// For example, the row {"A", "B", "C"} gives Client "A", Action "B", At
						// "C".
						a.Client = rows[0];
						a.Action = rows[1];
						a.At = rows[2];

						m_data.Add(a);
					}

					cbAreas.ItemsSource = m_data;
					cbAreas.ItemTemplate = template;
				}
			}
			return true;
		}

        /// <summary>
        /// Applies the name and hex colour held on App.mp; Color.FromHex parses strings such as
        /// "#FF0000".
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnAlarms.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnTasks.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        //Go back to menu
        void Back_Tapped(object sender, EventArgs e)
		{ 	Navigation.PopAsync();
		}

		void Alarms_Tapped(object sender, EventArgs e)
		{
			// Reloads alarms from the server on every tap rather than reusing an earlier result.
			App.mp.CallServerFunctionRetry(this, "AndroidCareAlarmsWithArea?szAreas=" + m_selectedareas, false, HandleReturn, HandleFail, true);
			btnAlarms.IsEnabled = false;
			btnTasks.IsEnabled = true;
		}

		void Tasks_Tapped(object sender, EventArgs e)
		{
			// Switches the shared list to tasks once the reply arrives, and flips the enabled
			// buttons so Tasks shows as the current tab.
			App.mp.CallServerFunctionRetry(this, "AndroidTaskAlarmsWithArea?szAreas=" + m_selectedareas, false, HandleReturnTask, HandleFail, true);
			btnAlarms.IsEnabled = true;
			btnTasks.IsEnabled = false;
		}

		/// <summary>
		/// Row layout for alarms: each label binds by property name to an AlarmsDisplay, so
		/// renaming a property without changing its path here leaves that label blank.
		/// </summary>
		class CustomCell : ViewCell
		{
			Label employeeText;
			Label clientText;
			Label descriptionText;
			Label statusText;
			Label actionText;
			Label fromText;
			Label toText;

			public CustomCell()
			{
				employeeText = new Label
				{
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Start,
					HorizontalTextAlignment = TextAlignment.Start,
					Margin = new Thickness(2, 0, 2, 0),
					FontSize = 11,
				};
				employeeText.SetBinding(Label.TextProperty, "Employee");

				clientText = new Label
				{
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Start,
					HorizontalTextAlignment = TextAlignment.Start,
					Margin = new Thickness(2, 0, 2, 0),
					FontSize = 11,
				};
				clientText.SetBinding(Label.TextProperty, "Client");

				descriptionText = new Label
				{
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Start,
					HorizontalTextAlignment = TextAlignment.Start,
					Margin = new Thickness(2, 0, 2, 0),
					FontSize = 11,
				};
				descriptionText.SetBinding(Label.TextProperty, "Description");

				statusText = new Label
				{
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Start,
					HorizontalTextAlignment = TextAlignment.Start,
					Margin = new Thickness(2, 0, 2, 0),
					FontSize = 11
				};
				statusText.SetBinding(Label.TextProperty, "Status");

				actionText = new Label
				{
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Start,
					HorizontalTextAlignment = TextAlignment.Start,
					Margin = new Thickness(2, 0, 2, 0),
					FontSize = 11,
				};
				actionText.SetBinding(Label.TextProperty, "Action");

				fromText = new Label
				{
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Start,
					HorizontalTextAlignment = TextAlignment.Start,
					Margin = new Thickness(2, 0, 2, 0),
					FontSize = 11,
				};
				fromText.SetBinding(Label.TextProperty, "From");

				toText = new Label
				{
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Start,
					HorizontalTextAlignment = TextAlignment.Start,
					Margin = new Thickness(2, 0, 2, 0),
					FontSize = 11,
				};
				toText.SetBinding(Label.TextProperty, "To");

				var grid = new Grid();
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());

				// Each label goes in row 0 at its field's position, from 0 to 6, so the columns
				// read left to right in the server's field order.
				grid.Children.Add(employeeText, 0, 0);
				grid.Children.Add(clientText, 1, 0);
				grid.Children.Add(descriptionText, 2, 0);
				grid.Children.Add(statusText, 3, 0);
				grid.Children.Add(actionText, 4, 0);
				grid.Children.Add(fromText, 5, 0);
				grid.Children.Add(toText, 6, 0);

				View = grid;
			}
		}

		/// <summary>
		/// Row layout for tasks, binding Client, Action and At on a TaskDisplay.
		/// </summary>
		class CustomCellTask : ViewCell
		{
			Label clientText;
			Label actionText;
			Label atText;

			public CustomCellTask()
			{
				clientText = new Label
				{
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Start,
					HorizontalTextAlignment = TextAlignment.Start,
					Margin = new Thickness(2, 0, 2, 0),
					FontSize = 11,
				};
				clientText.SetBinding(Label.TextProperty, "Client");

				actionText = new Label
				{
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Start,
					HorizontalTextAlignment = TextAlignment.Start,
					Margin = new Thickness(2, 0, 2, 0),
					FontSize = 11,
				};
				actionText.SetBinding(Label.TextProperty, "Action");

				atText = new Label
				{
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Start,
					HorizontalTextAlignment = TextAlignment.Start,
					Margin = new Thickness(2, 0, 2, 0),
					FontSize = 11,
				};
				atText.SetBinding(Label.TextProperty, "At");

				var grid = new Grid();
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());

				grid.Children.Add(clientText, 0, 0);
				grid.Children.Add(actionText, 1, 0);
				grid.Children.Add(atText, 2, 0);

				View = grid;
			}
		}

		/// <summary>
		/// Plain holder for one alarm row; its property names are the binding paths CustomCell
		/// uses.
		/// </summary>
		class AlarmsDisplay
		{
			public string Employee { get; set; }
			public string Client { get; set; }
			public string Description { get; set; }
			public string Status { get; set; }
			public string Action { get; set; }
			public string From { get; set; }
			public string To { get; set; }
		}

		/// <summary>
		/// Plain holder for one task row; its property names are the binding paths CustomCellTask
		/// uses.
		/// </summary>
		class TaskDisplay
		{
			public string Client { get; set; }
			public string Action { get; set; }
			public string At { get; set; }
		}
	}
}
