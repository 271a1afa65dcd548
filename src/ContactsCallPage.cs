/*
 * Shows one button that dials a contact number, choosing between a business-hours number and an
 * after-hours number from the device clock. getNumber makes the choice, and the click handler
 * passes the result to the platform as a tel: URI.
 */
using System;
using Plugin.Messaging;
using Xamarin.Forms;

namespace GarveVo
{
	public class ContactsCallPage : ContentPage
	{
		public ContactsCallPage()
		{
			Title = "Call";

			// Call button
			Button callButton = new Button
			{
				Text = "Emergency call",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("#cc0080"),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 300
			};
			callButton.Clicked += (sender, e) =>
				{
					string number = getNumber();
					Device.OpenUri(new System.Uri("tel:" + number));
				};

			// Construct page
			StackLayout contactsCallStackLayout = new StackLayout
			{
				Padding = new Thickness(10),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children =
				{
					new Label
					{
						Text = "If need to get in touch, please push the button below.",
						FontSize = 12,
						TextColor = Color.Accent,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center
					},
					callButton
				}
			};

			// Return the page
			Content = contactsCallStackLayout;
		}

		/// <summary>
		/// Convert.ToDateTime on a time-only string gives today's date at that time, so the check
		/// is against today's 09:00 to 17:30 window in local time. For example, Tuesday 12:00 picks
		/// the business-hours number, while Tuesday 18:00 or any time on a weekend picks the
		/// after-hours one.
		/// </summary>
		public string getNumber()
		{
			DateTime myDateTime = DateTime.Now;
			string afterHoursNumber = "+44 7700900123";
			string duringHoursNumber = "+44 2079460123";
			string chosenNumber = afterHoursNumber;
			DateTime openingTime = Convert.ToDateTime("09:00:00 AM");
			DateTime closingTime = Convert.ToDateTime("05:30:00 PM");
			// DayOfWeek.ToString returns the enum's English names regardless of culture, so the
			// string comparisons below hold everywhere.
			var day = myDateTime.DayOfWeek.ToString();
			if ((day != "Saturday") && (day != "Sunday") && (myDateTime >= openingTime) && (myDateTime <= closingTime))
			{
				chosenNumber = duringHoursNumber;
			}
			return chosenNumber;
		}

		void go(object sender, EventArgs e)
		{
			string number = getNumber();
			Device.OpenUri(new System.Uri("tel:" + number));
		}
	}
}
