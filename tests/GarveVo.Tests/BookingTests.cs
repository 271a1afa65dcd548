/*
 * Checks the booking and job lists, search, booking details and their actions for each role,
 * through Phone and the AppTest helpers. Each test logs in with a seeded account and opens a day
 * with the date picker. It then reads the shown texts, the ListView's ItemsSource cast to Booking,
 * or the newest Phone.Log lines, where alerts, opened URIs, text messages and choices are written.
 * Some tests change Store's records under its lock, or switch to Offline or ServerFails, just
 * before the step whose outcome they check.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace GarveVo.Tests
{
	public class BookingTests : AppTest
	{
		/// <summary>
		/// Refs keeps the list's order, so assertions on it check order as well as membership.
		/// </summary>
		static string[] Refs() => Phone.Find<ListView>().ItemsSource.Cast<Booking>().Select(b => b.REF).ToArray();

		[Fact]
		public void AdminSeesTheDaysBookingsAndReloadsThem()
		{
			LogIn("alice@metrocabs.example", "1111");
			Phone.Tap("Bookings");
			Assert.True(Shown("There's no services on the selected day"));

			// The list opens on today, which has no seeded bookings. The date button shows today
			// as dd-MMMM-yyyy, and tapping it focuses the picker that PickDate then fills.
			Phone.Tap(DateTime.Now.ToString("dd-MMMM-yyyy"));
			Phone.PickDate(Day1);

			Assert.False(Shown("There's no services on the selected day"));
			Assert.Equal(new[] { "MC10101", "MC10102", "MC10103", "MC10104" }, Refs());
			Assert.True(Shown("Viano | Porter"));
			Assert.True(Shown("14-Mar-2026"));
			// Find returns the first label showing that status, and each status has its own
			// background colour.
			Assert.Equal(Color.FromHex("#ccb200"), Phone.Find<Label>("PENDING").BackgroundColor);
			Assert.Equal(Color.FromHex("#0080cc"), Phone.Find<Label>("ACCEPTED").BackgroundColor);
			Assert.Equal(2, Phone.Find<ListView>().ItemsSource.Cast<Booking>().Count(b => b.STATUS == "ALLOCATED"));
			// This role is not shown the price, while the driver test below is.
			Assert.False(Shown("£85.00"));

			// The record is changed under the lock and the list is pulled, which shows the list is
			// fetched again rather than kept.
			lock (Store.Lock)
				Store.Bookings.First(b => b["REF"] == "MC10103")["STATUS"] = "COMPLETED";
			Phone.PullToRefresh(Phone.Find<ListView>());

			Assert.Equal(Color.FromHex("#00CC4C"), Phone.Find<Label>("COMPLETED").BackgroundColor);
		}

		[Fact]
		public void DriverSeesTheirJobsAndTheOpenOnes()
		{
			LogIn("dave@contoso.example", "2222");
			Phone.Tap("Jobs");
			Assert.True(Shown("No jobs available"));

			Phone.Tap(DateTime.Now.ToString("dd-MMMM-yyyy"));
			Phone.PickDate(Day1);

			var jobs = Phone.Find<ListView>().ItemsSource.Cast<Booking>().ToList();
			Assert.Equal(new[] { "MC10101", "MC10102" }, jobs.Select(b => b.REF));
			// The driver sees only the job allocated to them and the available one, not the other
			// bookings of that day.
			Assert.Equal(new[] { "ALLOCATED", "AVAILABLE" }, jobs.Select(b => b.STATUS));
			Assert.Equal(Color.FromHex("#80CC00"), Phone.Find<Label>("AVAILABLE").BackgroundColor);
			Assert.True(Shown("£85.00"));
			Assert.True(Shown("Viano"));

			// The date button now shows the picked day, so it is tapped by that text to pick the
			// next day.
			Phone.Tap("14-March-2026");
			Phone.PickDate(Day2);
			Assert.Equal(new[] { "READY", "P.O.B.", "COMPLETED", "ACCEPTED" }, Phone.Find<ListView>().ItemsSource.Cast<Booking>().Select(b => b.STATUS));
		}

		[Fact]
		public void OperatorSeesTheirCompanysBookings()
		{
			LogIn("olivia@fabrikam.example", "3333");

			OpenDay("Bookings", Day1);

			// The operator gets only two of the four bookings the admin sees on the same day.
			Assert.Equal(new[] { "MC10101", "MC10103" }, Refs());
			Assert.True(Shown("CONFIRMED"));
		}

		[Fact]
		public void UserWhoseCodeNoLongerMatchesIsToldTheAccountMayBeSuspended()
		{
			LogIn("alice@metrocabs.example", "1111");
			// The stored access code changes after login, so the next list request no longer
			// matches and the app warns that the account may be suspended.
			lock (Store.Lock)
				Store.Users.First(u => u["ID"] == "1")["ACCESS"] = "1112";

			Phone.Tap("Bookings");

			Assert.Contains("alert: Sorry, your user account might have been suspended. Please contact Example Transfers.", Phone.Log);
		}

		[Fact]
		public void AFailingServiceShowsAProblemInPlaceOfTheList()
		{
			LogIn("alice@metrocabs.example", "1111");
			ServerFails();

			Phone.Tap("Bookings");

			Assert.Contains("alert: There was a problem communicating with the server. Please try again later.", Phone.Log);
			Assert.Equal("Bookings", Title);
		}

		[Fact]
		public void AdminSearchesByNameAndByBothRefs()
		{
			LogIn("alice@metrocabs.example", "1111");
			Phone.Tap("Bookings");
			Phone.Tap("iconSearch.png");
			Phone.Tap("Select a date");
			Phone.PickDate(Day1);
			Assert.True(Shown("14-March-2026"));

			// The slider set to 6.6 reads back as 7, so it keeps whole steps, and 7 is labelled
			// Next month.
			Phone.Do(() => Phone.Find<Slider>().Value = 6.6);
			Assert.Equal(7, Phone.Find<Slider>().Value);
			Assert.True(Shown("Next month"));
			// An empty field name matches the first entry, entry cell or search bar that shows an
			// empty text.
			Phone.Type("", "smith");
			Phone.Tap("Search");
			Assert.Equal(new[] { "MC10101", "MC10108" }, Refs());

			Phone.Back();
			// Each picker index brings up its own reference field, which Type then finds by its
			// text.
			Phone.Do(() => Phone.Find<Picker>().SelectedIndex = 1);
			Phone.Type("Summit Voyages Ref", "10104");
			Phone.Do(() => Phone.Find<Slider>().Value = 0);
			Assert.True(Shown("Past year"));
			Phone.Tap("Search");
			Assert.Equal(new[] { "MC10104" }, Refs());

			Phone.Back();
			Phone.Do(() => Phone.Find<Picker>().SelectedIndex = 2);
			Phone.Type("Touroperator's Ref", "NWH77");
			Phone.Do(() => Phone.Find<Slider>().Value = 8);
			Phone.Tap("Search");
			Assert.Equal(new[] { "MC10102", "MC10104", "MC10106", "MC10109" }, Refs());
		}

		[Fact]
		public void OperatorSearchFindsOnlyTheirCompanysBookings()
		{
			LogIn("nina@northwind.example", "5555");
			Phone.Tap("Bookings");
			Phone.Tap("iconSearch.png");
			Phone.Tap("Select a date");
			Phone.PickDate(Day1);
			Phone.Do(() => Phone.Find<Slider>().Value = 8);

			// With the admin's last search settings, this operator gets the same four refs.
			Phone.Tap("Search");

			Assert.Equal(new[] { "MC10102", "MC10104", "MC10106", "MC10109" }, Refs());
		}

		[Fact]
		public void GuestFindsTheirTripByReferenceOrSurname()
		{
			Start();
			Phone.Tap("My Trip");
			Phone.Tap(DateTime.Now.ToString("dd-MMMM-yyyy"));
			Phone.PickDate(Day1);

			Phone.Type("Reference number", "MC10");
			Phone.Tap("Search");
			// The page itself refuses a four-character reference: the warning is the newest log
			// line and the search page stays on top.
			Assert.Equal("alert: Warning: The reference number must be 5 characters or more", Phone.Log[^1]);
			Assert.IsType<ClientSearchPage>(Phone.Screen);

			// Lower case finds the upper-case reference.
			Phone.Type("Reference number", "mc10101");
			Phone.Tap("Search");
			Assert.Equal("My Trip", Title);
			Assert.Equal(new[] { "MC10101" }, Refs());

			Phone.Back();
			// The switch is found by its "[off]" text. Turning it on swaps the reference field for
			// a name field.
			Phone.Do(() => Phone.Find<Switch>("[off]").IsToggled = true);
			Assert.False(Shown("Reference number"));
			Phone.Type("Name", "Ga");
			Phone.Tap("Search");
			Assert.Equal("alert: Warning: The name must contain 3 characters or more", Phone.Log[^1]);

			Phone.Type("Name", "garcia");
			Phone.Tap("Search");
			Assert.Equal(new[] { "MC10102" }, Refs());
		}

		[Theory]
		[InlineData("alice@metrocabs.example", "1111", "Bookings", "Allocated Vehicle|Mercedes Viano|Porter|Tour Operator|2 phone numbers|2 files|Remarks|View Booking|ACCEPT", "")]
		[InlineData("dave@contoso.example", "2222", "Jobs", "2 phone numbers|2 files|Remarks|ACCEPT", "Allocated Vehicle|Porter|Tour Operator|View Booking")]
		[InlineData("olivia@fabrikam.example", "3333", "Bookings", "Allocated Vehicle|Allocated|View Booking", "Porter|Tour Operator|Available contacts|Signs and Attachments|Remarks|ACCEPT")]
		public void BookingDetailsShowTheSectionsOfTheRole(string email, string code, string home, string shown, string hidden)
		{
			LogIn(email, code);

			OpenDay(home, Day1, "MC10101");

			Assert.Equal("Journey", Title);
			Assert.All(shown.Split('|'), text => Assert.True(Shown(text), text));
			// Without RemoveEmptyEntries, the admin row's empty list would yield one empty text.
			// That text would match any element with no text and fail Assert.False.
			Assert.All(hidden.Split('|', StringSplitOptions.RemoveEmptyEntries), text => Assert.False(Shown(text), text));
			Assert.True(Shown("Viano"));
			Assert.True(Shown("7"));
			Assert.True(Shown("6"));
		}

		[Fact]
		public void DriverTakesAnOpenJobThroughEveryStatus()
		{
			LogIn("dave@contoso.example", "2222");
			OpenDay("Jobs", Day1, "MC10102");

			// Each button moves the job one status on and must show the new status. After
			// COMPLETED, no report button is left.
			foreach (var (button, status) in new[] { ("ACCEPT", "ACCEPTED"), ("REPORT READY", "READY"), ("REPORT P.O.B.", "P.O.B."), ("REPORT COMPLETED", "COMPLETED") })
			{
				Phone.Tap(button);
				Assert.True(Shown(status), status);
			}
			Assert.False(Shown("REPORT COMPLETED"));
			// Accepting the open job writes this driver into the service's record.
			Assert.Equal("Porter", Store.Bookings.First(b => b["REF"] == "MC10102")["DRIVER"]);

			Phone.Back();
			// Back shows the new status in the list without a pull to refresh.
			Assert.Equal("COMPLETED", Phone.Find<ListView>().ItemsSource.Cast<Booking>().Single(b => b.REF == "MC10102").STATUS);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void StatusTheServiceRefusesOrNeverGetsShowsAProblem(bool offline)
		{
			LogIn("dave@contoso.example", "2222");
			OpenDay("Jobs", Day1, "MC10101");
			// Deleting the booking makes the service refuse the change, and Offline makes it
			// unreachable. Either way the alert is the newest log line and ACCEPT is still
			// offered.
			lock (Store.Lock)
				Store.Bookings.RemoveAll(b => b["REF"] == "MC10101");
			if (offline)
				Offline();

			Phone.Tap("ACCEPT");

			Assert.Equal("alert: There was a problem communicating with the server. Please try again later.", Phone.Log[^1]);
			Assert.True(Shown("ACCEPT"));
		}

		[Fact]
		public void DriverWhoseEmailHasAPlusSeesAndTakesJobs()
		{
			// The user and driver records get the same address with a plus, which must survive the
			// requests for jobs to be found and taken.
			lock (Store.Lock)
				Store.Users[1]["EMAIL"] = Store.Drivers[0]["EMAIL"] = "dave+jobs@contoso.example";
			LogIn("dave+jobs@contoso.example", "2222");
			OpenDay("Jobs", Day1, "MC10102");

			Phone.Tap("ACCEPT");

			Assert.True(Shown("REPORT READY"));
		}

		[Fact]
		public void ShareSendsTheDetailsByMailOrText()
		{
			LogIn("alice@metrocabs.example", "1111");
			OpenDay("Bookings", Day1, "MC10101");
			// The text the share action builds. The mail body is compared after unescaping the
			// logged URI, and both checks only test its start.
			var details = "Date: 14-Mar-2026\nTime: 09:30\nName: Smith/Johnson (4 Pax) \nType: Arrival\nFrom: Heathrow T5: >Flight (BA0117) from New York>Meet in arrivals hall\nTo: The Savoy: >Strand, London\nVhcl: Viano\nRem: Lead guest";

			Phone.Tap("iconShare.png");
			// The share icon opens an action sheet, and Answer picks its button by text.
			Phone.Answer("E-mail");
			Assert.StartsWith("open: mailto:?subject=booking details&body=" + details, Uri.UnescapeDataString(Phone.Log[^1]));

			Phone.Tap("iconShare.png");
			Phone.Answer("Text");
			Assert.StartsWith("sms to : " + details, Phone.Log[^1]);
		}

		[Fact]
		public void ItineraryCopiesAndLooksUpEachFlight()
		{
			LogIn("alice@metrocabs.example", "1111");
			OpenDay("Bookings", Day1, "MC10101");
			Phone.Tap("i");
			Assert.True(Shown("BA0117"));

			Phone.Tap("Copy");
			Assert.Equal("BA0117", Clipboard);
			Assert.Equal("alert: Copied to clipboard", Phone.Log[^1]);
			// Copy puts the flight number on the clipboard with an alert, and Lookup opens a web
			// search for it.
			Phone.Tap("Lookup");
			Assert.Equal("open: http://google.com/search?q=BA0117", Phone.Log[^1]);

			// Two Backs leave the itinerary and the details, so the second booking's own flight is
			// copied.
			Phone.Back();
			Phone.Back();
			Phone.Tap("MC10102");
			Phone.Tap("i");
			Phone.Tap("Copy");
			Assert.Equal("EZY8021", Clipboard);
		}

		[Fact]
		public void BookingContactsCallOrTextEachNumberInTheRemarks()
		{
			LogIn("dave@contoso.example", "2222");
			OpenDay("Jobs", Day1, "MC10101");

			Phone.Tap("Contact");

			Assert.True(Shown("+44 7700900555"));
			Assert.True(Shown("+44 2079460555"));
			Phone.Tap("Call");
			// The first number listed is used, with its space escaped as %20 in the tel: and sms:
			// URIs.
			Assert.Equal("open: tel:+44%207700900555", Phone.Log[^1]);
			Phone.Tap("Text");
			Assert.Equal("open: sms:+44%207700900555", Phone.Log[^1]);
		}

		[Fact]
		public void AttachmentsOpenTheChosenFile()
		{
			LogIn("alice@metrocabs.example", "1111");
			OpenDay("Bookings", Day1, "MC10101");

			Phone.Tap("Open");
			// The choose line lists the attachments, then Cancel. A file name opens its upload
			// URL, while Cancel leaves the choose line newest, so nothing was opened.
			Assert.Equal("choose: Please select file: sign-smith.pdf | voucher-101.pdf | Cancel", Phone.Log[^1]);
			Phone.Answer("voucher-101.pdf");
			Assert.Equal("open: http://book.example/files/uploads/voucher-101.pdf", Phone.Log[^1]);

			Phone.Tap("Open");
			Phone.Answer("Cancel");
			Assert.StartsWith("choose:", Phone.Log[^1]);
		}

		[Fact]
		public void NameBoardResizesOnDragAndClosesOnTap()
		{
			LogIn("alice@metrocabs.example", "1111");
			OpenDay("Bookings", Day1, "MC10101");

			Phone.Tap("Smith/Johnson");
			var name = Phone.Find<Label>("Smith\nJohnson");
			// Drag reports Started, -20, -40 and Completed, which leaves the board's font size at
			// 62.
			Phone.Drag(name, -40);
			Assert.Equal(62, name.FontSize);

			// Tapping the label closes the board back to the Journey page.
			Phone.Tap(name);
			Assert.Equal("Journey", Title);
		}

		[Fact]
		public void ViewBookingListsTheBookingFoundByItsRef()
		{
			LogIn("alice@metrocabs.example", "1111");
			OpenDay("Bookings", Day1, "MC10103");

			// View Booking opens the Bookings list holding only this booking's ref.
			Phone.Tap("View Booking");

			Assert.Equal("Bookings", Title);
			Assert.Equal(new[] { "MC10103" }, Refs());
		}

		[Fact]
		public void DatesGoToTheServiceAsDayMonthYear()
		{
			Start();
			var pages = new[] { (Func<DateTime, string>)new BookingListPage("DateMode", "").convertDate, new SearchPage().convertDate };

			foreach (var convert in pages)
				for (var month = 1; month <= 12; month++)
				{
					// The day is month + 2, so day and month never match: March gives 5-Mar-2026
					// in the invariant d-MMM-yyyy form that each page's convertDate must return.
					var date = new DateTime(2026, month, month + 2);
					Assert.Equal(date.ToString("d-MMM-yyyy", CultureInfo.InvariantCulture), convert(date));
				}
		}
	}
}
