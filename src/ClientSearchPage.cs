/*
 * Builds the guest search form. A date button is backed by a hidden DatePicker, and there are two
 * search modes, reference or name, each with a switch and an entry, plus a Search button. The
 * switch handlers keep the two switches opposite and show only the active mode's entry. Search
 * checks the active entry's length. It then calls doSearch, which encodes the mode, the value and
 * the picked date into a relative query URL and pushes a BookingListPage with it.
 */
using System;
using Xamarin.Forms;

namespace GarveVo
{
	public class ClientSearchPage : ContentPage
	{
		public ClientSearchPage()
		{

			Title = "My Trip";

			// Date selection
			DatePicker datepicker = new DatePicker
			{
				IsVisible = false,
				Format = "dd-MMMM-yyyy",
			};

			// Starts with today's date as its text. The picker's Date also defaults to today, so
			// the label and the date used by a search agree before anything is picked.
			var btnDate = new Button
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 45,
				Text = DateTime.Now.ToString("dd-MMMM-yyyy"),
				Image = "iconCalendar.png",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("#0090e6"),
				BorderColor = Color.FromHex("#0090e6"),
			};

			// The label is refreshed when the picker loses focus, which happens when its dialog
			// closes. Until then the button keeps showing the previous date.
			datepicker.Unfocused += (object sender, FocusEventArgs e) =>
			{
				btnDate.Text = datepicker.Date.ToString("dd-MMMM-yyyy");
			};

			btnDate.Clicked += (object sender, EventArgs e) =>
			{
				// Unfocusing first lets a repeat click reopen the picker dialog even if the picker
				// still counts as focused.
				datepicker.Unfocus();
				datepicker.Focus();
			};

			StackLayout panel = new StackLayout
			{
				Padding = new Thickness(0, 20, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					datepicker,
					btnDate,
				}
			};

			// Search by booking reference
			Label refLabel = new Label
			{
				Text = "Search by Agency of Northwind confirmation Ref",
				TextColor = Color.Accent,
				FontSize = 12,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			};
			Switch refSwitch = new Switch
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				IsToggled = true
			};
			Entry refEntry = new Entry
			{
				Placeholder = "Reference number",
				HeightRequest = 45
			};
			StackLayout refStackLayout = new StackLayout
			{
				Padding = new Thickness(0, 10, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					new StackLayout
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Orientation = StackOrientation.Horizontal,
						Children =
						{
							refLabel,
							refSwitch
						}
					},
					refEntry
				}
			};

			// Search by name
			Label nameLabel = new Label
			{
				Text = "Search by lead passenger's surname of group name",
				TextColor = Color.Accent,
				FontSize = 12,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			};
			Switch nameSwitch = new Switch
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				IsToggled = false
			};
			Entry nameEntry = new Entry
			{
				Placeholder = "Name",
				HeightRequest = 45,
				IsVisible = false
			};
			StackLayout nameStackLayout = new StackLayout
			{
				Padding = new Thickness(0, 10, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					new StackLayout
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Orientation = StackOrientation.Horizontal,
						Children =
						{
							nameLabel,
							nameSwitch
						}
					},
					nameEntry
				}
			};
			// Each handler sets the other switch to the opposite value. That fires the other
			// handler, which sets this switch to the value it already has, so no further Toggled
			// event fires and the chain stops.
			nameSwitch.Toggled += (sender, e) =>
			{
				if (e.Value == true)
				{
					nameEntry.IsVisible = true;
					refSwitch.IsToggled = false;
					refEntry.IsVisible = false;
				}
				else
				{
					nameEntry.IsVisible = false;
					refSwitch.IsToggled = true;
					refEntry.IsVisible = true;
				}
			};
			refSwitch.Toggled += (sender, e) =>
			{
				if (e.Value == true)
				{
					refEntry.IsVisible = true;
					nameSwitch.IsToggled = false;
					nameEntry.IsVisible = false;
				}
				else
				{
					refEntry.IsVisible = false;
					nameSwitch.IsToggled = true;
					nameEntry.IsVisible = true;
				}
			};

			// Search button
			Button searchButton = new Button
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 45,
				Text = "Search",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("#008e97"),
				BorderColor = Color.FromHex("#008e97"),
			};
			searchButton.Clicked += (sender, e) =>
			{
				// Reference mode is checked first. Because the handlers keep the switches
				// opposite, only one of these branches runs per click.
				if (refSwitch.IsToggled == true)
				{
					// A null Text means the entry was never typed in. For example, "AB12" (4
					// characters) triggers the warning and "AB123" goes through.
					if (refEntry.Text == null || refEntry.Text.Length < 5)
					{
						DisplayAlert("Warning", "The reference number must be 5 characters or more", "OK");
						return;
					}
					else
					{
						// Search by ref
						doSearch("ref", refEntry.Text, datepicker.Date);
					}
				}
				else if (nameSwitch.IsToggled == true)
				{
					// Name mode needs at least 3 characters; for example, "Li" triggers the
					// warning.
					if (nameEntry.Text == null || nameEntry.Text.Length < 3)
					{
						DisplayAlert("Warning", "The name must contain 3 characters or more", "OK");
						return;
					}
					else
					{
						// Search by name
						doSearch("name", nameEntry.Text, datepicker.Date);
					}
				}
			};
			StackLayout searchStackLayout = new StackLayout
			{
				Padding = new Thickness(0, 20, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					searchButton
				}
			};

			// Construct page
			StackLayout stackLayout = new StackLayout
			{
				Padding = new Thickness(10),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					panel,
					refStackLayout,
					nameStackLayout,
					searchStackLayout,
				}
			};

			// Create a Scrollview
			ScrollView scrollView = new ScrollView
			{
				Content = stackLayout
			};

			// Return the page
			Content = scrollView;
		}

		/// <summary>
		/// Only srchVal is escaped. mode is one of the two fixed strings passed by the Search
		/// handler, and the date uses the same day-monthname-year format as the button, with the
		/// month name taken from the current culture.
		/// </summary>
		public void doSearch (string mode, string srchVal, DateTime theDate)
		{
			string srchURL = "Json/searchGuest?mode=" + mode + "&srchVal=" + Uri.EscapeDataString(srchVal) + "&date=" + theDate.ToString("dd-MMMM-yyyy");
			// The push is not awaited, and the URL is passed on as a relative path together with
			// the "SearchMode" string.
			Navigation.PushAsync(new BookingListPage("SearchMode", srchURL));
		}
	}
}
