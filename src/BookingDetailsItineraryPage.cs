/*
 * Builds a read-only itinerary screen inside a scroll view. It shows a blue pickup banner, then
 * one row for each pickup detail segment that has text in parentheses, then a blue dropoff banner,
 * then the same kind of rows for the dropoff details. Each details string is split on '>' into
 * segments, and the text between the first '(' and the first ')' of a segment becomes that row's
 * value. Each row has a Copy button that goes through copyToClipboard and a Lookup button that
 * opens a web search for the value. Segments without both parentheses produce no row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace GarveVo
{
	public class BookingDetailsItineraryPage : ContentPage
	{
		/// <summary>
		/// Pickup and Dropoff appear as the banner text exactly as given. PickupDetails and
		/// DropoffDetails must be non-null because Split is called on them directly.
		/// </summary>
		public BookingDetailsItineraryPage(string Pickup, string PickupDetails, string Dropoff, string DropoffDetails)
		{
			Title = "Itinerary";

			Label pickupLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				TextColor = Color.White,
				Text = Pickup,
			};
			StackLayout pickupStackLayout = new StackLayout
			{
				Padding = new Thickness(15, 15),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#0090e6"),
				Children =
				{
					pickupLabel
				}
			};

			Label dropoffLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				TextColor = Color.White,
				Text = Dropoff,
			};
			StackLayout dropoffStackLayout = new StackLayout
			{
				Padding = new Thickness(15, 15),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#0090e6"),
				Children =
				{
					dropoffLabel
				}
			};

			// Split the details string into lines
			List<string> pickupDetailsList = PickupDetails.Split('>').ToList();
			// Empty segments come from leading, trailing or doubled '>' separators. For example,
			// ">A (X)>>" splits into "", "A (X)", "" and "", and only "A (X)" remains.
			pickupDetailsList.RemoveAll(str => string.IsNullOrEmpty(str));

			List<string> dropoffDetailsList = DropoffDetails.Split('>').ToList();
			dropoffDetailsList.RemoveAll(str => string.IsNullOrEmpty(str));

			// Construct page
			StackLayout stackLayout = new StackLayout
			{
				Children = {
					pickupStackLayout
				}
			};

			// Rows are appended in segment order right after the pickup banner, so they sit above
			// the dropoff banner that is added after this loop.
			foreach (string str in pickupDetailsList)
			{
				if (str.Contains("(") && str.Contains(")"))
				{
					// Extract the flight number
					int startIndex = str.IndexOf("(") + 1;
					int endIndex = str.IndexOf(")");
					// Takes the text between the first '(' and the first ')'. For "Arr (AB12)",
					// startIndex is 5 and endIndex is 9, so the length is 4 and output is "AB12".
					string output = str.Substring(startIndex, (endIndex - startIndex));

					Button copyButton = new Button
					{
						Text = "Copy",
						TextColor = Color.White,
						BackgroundColor = Color.FromHex("#cc4c00"),
						HorizontalOptions = LayoutOptions.End,
						VerticalOptions = LayoutOptions.Center,
						WidthRequest = 80
					};
					// output is declared inside the loop body, so each handler captures its own
					// row's value rather than the last one.
					copyButton.Clicked += (sender, e) =>
					{
						copyToClipboard(output);
					};

					Button lookupButton = new Button
					{
						Text = "Lookup",
						TextColor = Color.White,
						BackgroundColor = Color.FromHex("#ccb200"),
						HorizontalOptions = LayoutOptions.End,
						VerticalOptions = LayoutOptions.Center,
						WidthRequest = 80
					};
					lookupButton.Clicked += (sender, e) =>
					{
						// Hands the search URI to the platform through Device.OpenUri instead of
						// showing results in this page.
						Device.OpenUri(new System.Uri("http://google.com/search?q=" + output));
					};

					StackLayout flightStackLayout = new StackLayout
					{
						Padding = new Thickness(10, 10),
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Orientation = StackOrientation.Horizontal,
						HeightRequest = 40,
						BackgroundColor = Color.White,
						Children =
						{
							copyButton,
							lookupButton,
							new Label
							{
								Text = output,
								VerticalOptions = LayoutOptions.Center,
								TextColor = Color.Gray,
								FontSize = 12
							}
						}
					};

					stackLayout.Children.Add(flightStackLayout);
				}
			}

			// Construct page
			stackLayout.Children.Add(dropoffStackLayout);

			// Dropoff rows are built the same way as pickup rows; only the buttons' explicit
			// FontSize of 14 differs.
			foreach (string str in dropoffDetailsList)
			{
				// Extract the flight number
				if (str.Contains("(") && str.Contains(")"))
				{
					int startIndex = str.IndexOf("(") + 1;
					int endIndex = str.IndexOf(")");
					string output = str.Substring(startIndex, (endIndex - startIndex));

					Button copyButton = new Button
					{
						Text = "Copy",
						FontSize = 14,
						TextColor = Color.White,
						BackgroundColor = Color.FromHex("#cc4c00"),
						HorizontalOptions = LayoutOptions.End,
						VerticalOptions = LayoutOptions.Center,
						WidthRequest = 80,
					};
					copyButton.Clicked += (sender, e) =>
					{
						copyToClipboard(output);
					};

					Button lookupButton = new Button
					{
						Text = "Lookup",
						FontSize = 14,
						TextColor = Color.White,
						BackgroundColor = Color.FromHex("#ccb200"),
						HorizontalOptions = LayoutOptions.End,
						VerticalOptions = LayoutOptions.Center,
						WidthRequest = 80,
					};
					lookupButton.Clicked += (sender, e) =>
					{
						Device.OpenUri(new System.Uri("http://google.com/search?q=" + output));
					};


					StackLayout flightStackLayout = new StackLayout
					{
						Padding = new Thickness(10, 10),
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Orientation = StackOrientation.Horizontal,
						HeightRequest = 40,
						BackgroundColor = Color.White,
						Children =
						{
							copyButton,
							lookupButton,
							new Label
							{
								Text = output,
								VerticalOptions = LayoutOptions.Center,
								TextColor = Color.Gray,
								FontSize = 12
							}
						}
					};

					stackLayout.Children.Add(flightStackLayout);
				}
			}

			// Create a Scrollview
			ScrollView scrollView = new ScrollView
			{
				Content = stackLayout
			};

			// Return the page
			Content = scrollView;
		}

		public void copyToClipboard(string text)
		{
			// Resolves the platform's IClipboardService through DependencyService on every call,
			// so a platform implementation must be registered. The confirmation alert is shown
			// without being awaited.
			DependencyService.Get<IClipboardService>().CopyToClipboard(text);
			Acr.UserDialogs.UserDialogs.Instance.Alert("Copied to clipboard");
		}
	}
}
