/*
 * Tests the Contacts area by driving the app through a simulated phone: logging in as a role,
 * tapping items and switching tabs, then checking the last rendered screen text, the phone's log
 * of alerts, toasts and opened URIs, and the clipboard. Server data comes from a shared Store,
 * changed only under Store.Lock, and inherited helpers switch between working, failing and offline
 * network states. The tests cover which tabs each role gets, loading lists as tabs are shown and
 * recovering after failures, per-contact call, text, mail and copy actions, search, and how the
 * emergency number depends on local office hours.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace GarveVo.Tests
{
	public class ContactTests : AppTest
	{
		[Theory]
		[InlineData("alice@metrocabs.example", "1111", "screen: Drivers: [Drivers] | Agents | Guides | Users | ")]
		[InlineData("dave@contoso.example", "2222", "screen: Drivers: [Drivers] | Users | ")]
		[InlineData(null, null, "screen: Call: [Call] | If need to get in touch")]
		public void ContactsHaveTheTabsOfTheRole(string email, string code, string screen)
		{
			// A null email starts the app as a guest without logging in, so Contacts shows the
			// Call screen instead of contact tabs.
			if (email == null)
				Start();
			else
				LogIn(email, code);

			Phone.Tap("Contacts");

			// StartsWith is used because the screen text goes on with the list contents after the
			// tab bar.
			Assert.StartsWith(screen, LastScreen);
		}

		[Fact]
		public void AdminTabsLoadTheirListsWhenShown()
		{
			LogIn("alice@metrocabs.example", "1111");
			Phone.Tap("Contacts");
			// Opening Contacts shows the Drivers list straight away, and each later tab shows its
			// own list once selected.
			Assert.True(Shown("Khan"));

			Phone.ShowTab("Agents");
			Assert.True(Shown("Northwind Holidays"));
			Phone.ShowTab("Guides");
			Assert.True(Shown("Bennett"));
			Phone.ShowTab("Users");
			Assert.True(Shown("Alice Morgan"));
		}

		[Fact]
		public void ListsThatFailToLoadShowAProblemAndLoadWhenShownAgain()
		{
			LogIn("alice@metrocabs.example", "1111");
			ServerFails();
			Phone.Tap("Contacts");
			Phone.ShowTab("Users");
			// Two alerts are expected: one for the Drivers list loaded on opening Contacts and one
			// for the Users tab.
			Assert.Equal(2, Phone.Log.Count(line => line == "alert: There was a problem communicating with the server. Please try again later."));

			Online();
			Phone.ShowTab("Drivers");
			Assert.True(Shown("Porter"));
			Phone.ShowTab("Users");
			Assert.True(Shown("Alice Morgan"));
		}

		[Fact]
		public void ContactsWithAnEmptyFieldStillShow()
		{
			// Clearing one optional field per contact type checks that a null value neither hides
			// the list entry nor breaks its detail page.
			lock (Store.Lock)
				Store.Drivers[0]["ADDRESS"] = Store.Agents[0]["FAX"] = Store.Guides[0]["ADDRESS"] = Store.Users[2]["PHONE"] = null;
			LogIn("alice@metrocabs.example", "1111");
			Phone.Tap("Contacts");

			foreach (var (tab, name, detail) in new[] { ("Drivers", "Porter", "Dave P Porter"), ("Agents", "Fabrikam Tours", "Fabrikam Tours Ltd"), ("Guides", "Rossi", "Marco Rossi") })
			{
				Phone.ShowTab(tab);
				Phone.Tap(name);
				Assert.True(Shown(detail), detail);
				Phone.Back();
			}
			Phone.ShowTab("Users");
			Assert.True(Shown("Olivia Grant"));
		}

		[Theory]
		[InlineData("Drivers", "Porter")]
		[InlineData("Agents", "Fabrikam Tours")]
		[InlineData("Guides", "Rossi")]
		[InlineData("Users", "Olivia Grant")]
		public void ContactDetailsWithoutNetworkOrWithAFailingServiceShowAnError(string tab, string name)
		{
			LogIn("alice@metrocabs.example", "1111");
			Phone.Tap("Contacts");
			Phone.ShowTab(tab);

			// The first tap fails with no network and the second with a failing server, so both
			// paths must raise the same alert, counted at the end.
			Offline();
			Phone.Tap(name);
			Phone.Back();
			ServerFails();
			Phone.Tap(name);

			Assert.Equal(2, Phone.Log.Count(line => line == "alert: Server communication error"));
			// After the error no "Please wait" indicator may stay on screen.
			Assert.DoesNotContain("(Please wait...)", LastScreen);
		}

		[Fact]
		public void UserNoLongerThereShowsAnError()
		{
			LogIn("alice@metrocabs.example", "1111");
			Phone.Tap("Contacts");
			Phone.ShowTab("Users");
			// User "3" is removed after the list has loaded, so the tap opens an entry whose
			// details the server no longer has.
			lock (Store.Lock)
				Store.Users.RemoveAll(u => u["ID"] == "3");

			Phone.Tap("Olivia Grant");

			Assert.Contains("alert: Server communication error", Phone.Log);
		}

		[Fact]
		public void DriverSeesOnlyTheirCompanysDriversAndUsers()
		{
			LogIn("dave@contoso.example", "2222");
			Phone.Tap("Contacts");

			Assert.True(Shown("Porter"));
			Assert.True(Shown("Hughes"));
			Assert.False(Shown("Khan"));
			Phone.ShowTab("Users");
			Assert.True(Shown("Carl Hughes"));
			Assert.False(Shown("Alice Morgan"));
		}

		[Fact]
		public void SearchFiltersTheListByName()
		{
			LogIn("alice@metrocabs.example", "1111");
			Phone.Tap("Contacts");
			Assert.False(Shown("Search"));

			Phone.Tap("iconSearch.png");
			Phone.Type("Search", "HUG");
			Assert.True(Shown("Hughes"));
			Assert.False(Shown("Porter"));

			Phone.Type("Search", "");
			Assert.True(Shown("Porter"));
		}

		[Fact]
		public void DriverDetailsCallTextMailAndCopy()
		{
			LogIn("alice@metrocabs.example", "1111");
			Phone.Tap("Contacts");
			Phone.Tap("Porter");

			Assert.True(Shown("Dave P Porter"));
			Assert.True(Shown("A&T Travel"));
			Assert.Equal(new Uri("http://booking.example/Images/drivers/porter.jpg"), ((UriImageSource)Phone.Find<Image>().Source).Uri);
			Phone.Tap("Call  ");
			// The space in the stored number is escaped in the URI: "+44 7700900002" becomes
			// tel:+44%207700900002.
			Assert.Equal("open: tel:+44%207700900002", Phone.Log[^1]);
			Phone.Tap("Text  ");
			Assert.Equal("open: sms:+44%207700900002", Phone.Log[^1]);
			Phone.Tap("E-mail");
			Assert.Equal("open: mailto:dave@contoso.example", Phone.Log[^1]);
			Phone.Tap("PCO license");
			Assert.Equal("PCO12345", Clipboard);
			Assert.Equal("toast: Copied to clipboard", Phone.Log[^1]);

			Phone.Back();
			Phone.Tap("Hughes");
			// Hughes has no photo URL, so the detail page falls back to the bundled user icon.
			Assert.Equal("iconUser.png", ((FileImageSource)Phone.Find<Image>().Source).File);
		}

		[Fact]
		public void OperatorSeesOnlyTheDriversNickname()
		{
			LogIn("olivia@fabrikam.example", "3333");
			OpenDay("Bookings", Day1, "MC10101");

			Phone.Tap("Contact");

			Assert.Equal("Driver", Title);
			Assert.True(Shown("Dave P"));
			Assert.False(Shown("Porter"));
			Assert.False(Shown("E-mail"));
		}

		[Fact]
		public void AgentDetailsCallMailAndCopy()
		{
			LogIn("alice@metrocabs.example", "1111");
			Phone.Tap("Contacts");
			Phone.ShowTab("Agents");
			Phone.Tap("Fabrikam Tours");

			Assert.True(Shown("Fabrikam Tours Ltd"));
			Phone.Tap("Call  ");
			Assert.Equal("open: tel:+44%202079460200", Phone.Log[^1]);
			Phone.Tap("E-mail");
			Assert.Equal("open: mailto:desk@fabrikam.example", Phone.Log[^1]);
			Phone.Tap("Fax");
			Assert.Equal("+44 2079460201", Clipboard);
		}

		[Fact]
		public void GuideDetailsTextAndCopy()
		{
			LogIn("alice@metrocabs.example", "1111");
			Phone.Tap("Contacts");
			Phone.ShowTab("Guides");
			Phone.Tap("Rossi");

			Assert.True(Shown("Marco Rossi"));
			Assert.True(Shown("Blue Badge"));
			Phone.Tap("Text  ");
			Assert.Equal("open: sms:+44%207700900101", Phone.Log[^1]);
			Phone.Tap("Home address");
			Assert.Equal("7 Borough Road, London", Clipboard);
		}

		[Theory]
		[InlineData("alice@metrocabs.example", "1111", "Olivia Grant", true)]
		[InlineData("dave@contoso.example", "2222", "Carl Hughes", false)]
		public void UserDetailsShowTheAccessCodeToAdminsOnly(string email, string code, string user, bool admin)
		{
			LogIn(email, code);
			Phone.Tap("Contacts");
			Phone.ShowTab("Users");

			Phone.Tap(user);

			Assert.True(Shown(user));
			Assert.Equal(admin, Shown("Access code"));
			Phone.Tap("E-mail");
			Assert.StartsWith("open: mailto:", Phone.Log[^1]);
		}

		[Fact]
		public void EmergencyCallRingsTheOfficeInOfficeHoursElseTheMobile()
		{
			// Office hours are weekdays from 9:00 to 17:30, with both ends included.
			static bool office(DateTime t) => t.DayOfWeek != DayOfWeek.Saturday && t.DayOfWeek != DayOfWeek.Sunday && t.TimeOfDay >= new TimeSpan(9, 0, 0) && t.TimeOfDay <= new TimeSpan(17, 30, 0);
			// The hours are the phone's own: it is in a zone where, on a weekday, they differ from UTC's on the same day.
			var utc = DateTime.UtcNow;
			// Searches offsets from -12 to +14 hours for one that keeps the UTC date but flips the
			// office-hours result; for example, at 08:00 UTC on a Monday, +1 gives 09:00 and is
			// picked. FirstOrDefault gives 0 when no such offset exists, such as at weekends.
			var hours = Enumerable.Range(-12, 27).FirstOrDefault(h => utc.AddHours(h).Date == utc.Date && office(utc.AddHours(h)) != office(utc));
			var zone = Environment.GetEnvironmentVariable("TZ");
			// Etc/GMT zone names invert the sign, so an offset of +1 hour becomes "Etc/GMT-1".
			Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (hours > 0 ? "-" : "+") + Math.Abs(hours));
			// Clearing the cache makes TimeZoneInfo read the new TZ value again instead of reusing
			// the old local zone.
			TimeZoneInfo.ClearCachedData();
			try
			{
				Start();
				Phone.Tap("Contacts");

				// The expected number is worked out from the phone's local time, taken just before
				// the tap.
				var now = DateTime.Now;
				Phone.Tap("Emergency call");

				Assert.Equal(office(now) ? "open: tel:+44%202079460123" : "open: tel:+44%207700900123", Phone.Log[^1]);
			}
			finally
			{
				// Puts back the previous TZ value, even when the test fails, so other tests run in
				// the usual zone.
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}
	}
}
