/*
 * Drives the account flows end to end through Phone and the AppTest helpers: each test starts the
 * app against the seeded booking service, then logs in, signs up, edits an account or signs out.
 * It checks the lines gathered in Phone.Log and the page now on top. Start after Leave shows what
 * a new launch keeps, because Start builds a new Application while the property store file stays.
 * Records in Store are changed under Store.Lock before the app asks for them.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace GarveVo.Tests
{
	public class AccountTests : AppTest
	{
		[Fact]
		public void LogInOpensTheRolesHomePageAndTheNextStartStaysSignedIn()
		{
			LogIn("dave@contoso.example", "2222");
			// LastScreen is the newest "screen:" line, so this checks the home page and its tab
			// row right after login.
			Assert.Equal("screen: Metro Cabs: Jobs | Contacts | Account", LastScreen);
			var first = Application.Current;

			// Start runs without Reset, so the property store file written at login is still there
			// for the new Application to read.
			Start();

			Assert.NotSame(first, Application.Current);
			Assert.True(Shown("Jobs"));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void WrongAccessCodeOrAFailingServiceShowsAProblemAndStaysOnLogin(bool serviceFails)
		{
			// One case points the proxy at a server that answers 503 with an HTML page and sends a
			// valid code. The other keeps the real service and sends a wrong code. Both must end
			// in the same alert, still on Login.
			if (serviceFails)
				ServerFails();
			LogIn("dave@contoso.example", serviceFails ? "2222" : "9999");

			Assert.Contains("alert: There was a problem communicating with the server. Please try again later.", Phone.Log);
			Assert.Equal("Login", Title);
		}

		[Theory]
		[InlineData(true, "Jobs")]
		[InlineData(false, "Bookings")]
		public void SignUpThenLogInWithTheMailedCode(bool driver, string first)
		{
			// FillSignUp leaves the company empty, so it is typed here. The switch cell is set
			// inside Do so the change runs on the main thread.
			FillSignUp();
			Phone.Type("Company", "Fabrikam Tours");
			Phone.Do(() => Phone.Find<SwitchCell>().On = driver);

			Phone.Tap("Sign Up");

			Assert.Contains("alert: Success: Your registration has been succesful. We will e-mail you your access code shortly.", Phone.Log);
			Assert.Equal("Login", Title);
			Phone.Type("e-mail", "rita@example.test");
			// The access code is the last space-separated word of the one mail in Store.Mail.
			Phone.Type("Access code", Store.Mail.Single().Split(' ').Last());
			Phone.Tap("Login");
			// The InlineData pairs make a driver sign-up open on Jobs and any other sign-up open
			// on Bookings.
			Assert.Equal("screen: Metro Cabs: " + first + " | Contacts | Account", LastScreen);
		}

		[Fact]
		public void AccountEditIsSavedAndSignOutGoesToTheGuestHomePage()
		{
			LogIn("alice@metrocabs.example", "1111");
			Phone.Tap("Account");
			Assert.True(Shown("Alice"));
			Assert.False(Shown("Update"));
			Assert.False(Shown("Driver account"));

			// Tapping the field opens a prompt. Answer completes it with the new text, and Do lets
			// the app finish before returning.
			Phone.Tap("First Name");
			Phone.Answer("Alicia");
			Phone.Tap("Update");
			Assert.Contains("toast: Your account details have been updated.", Phone.Log);
			// Going back and reopening Account shows that the edit outlasts the page it was made
			// on.
			Phone.Back();
			Phone.Tap("Account");
			Assert.True(Shown("Alicia"));

			Phone.Tap("Sign-out");
			// Signing out shows the guest tabs. Leave then Start checks that the next launch still
			// sees the signed-out state.
			Assert.Equal("screen: Metro Cabs: My Trip | Contacts | Partner", LastScreen);
			Leave();
			Start();
			Assert.True(Shown("Partner"));
		}

		[Fact]
		public void DriverAccountTextsAndDatesAreSaved()
		{
			LogIn("dave@contoso.example", "2222");
			Phone.Tap("Account");
			Phone.Tap("Driver account");
			Assert.True(Shown("Dave P"));
			Assert.True(Shown("07-June-1985"));

			Phone.Tap("Professional name");
			Phone.Answer("Davey");
			// Tapping the date row focuses a DatePicker, which PickDate needs. PickDate sets the
			// date and closes the dialog by unfocusing.
			Phone.Tap("Date of birth");
			Phone.PickDate(new System.DateTime(1986, 7, 8));
			Phone.Tap("Update");
			Assert.Contains("toast: Your account details have been updated.", Phone.Log);

			Phone.Back();
			Phone.Tap("Driver account");
			Assert.True(Shown("Davey"));
			Assert.True(Shown("08-July-1986"));
			// This third date was not edited and must still show after the update.
			Assert.True(Shown("30-September-2027"));
		}

		[Fact]
		public void DriverAccountSignOutLastsToTheNextStart()
		{
			LogIn("dave@contoso.example", "2222");
			Phone.Tap("Account");
			Phone.Tap("Driver account");

			Phone.Tap("Sign-out");
			Assert.Equal("Login", Title);
			Leave();
			Start();

			Assert.True(Shown("Partner"));
		}

		[Fact]
		public void AccountsWithAnEmptyFieldStillLoad()
		{
			// Both fields are nulled together in one assignment chain, to check that pages load
			// with an empty value and that no "suspended" alert follows.
			lock (Store.Lock)
				Store.Users[1]["COMPANY"] = Store.Drivers[0]["DOB"] = null;
			LogIn("dave@contoso.example", "2222");

			Phone.Tap("Account");
			Assert.True(Shown("Porter"));
			Phone.Tap("Driver account");
			Assert.True(Shown("Dave P"));
			Assert.DoesNotContain(Phone.Log, line => line.Contains("suspended"));
		}

		[Fact]
		public void DriverAccountWithoutNetworkShowsAProblem()
		{
			LogIn("dave@contoso.example", "2222");
			Phone.Tap("Account");
			// Offline points the proxy at a port that was opened and closed again, so the next
			// request cannot connect.
			Offline();

			Phone.Tap("Driver account");

			Assert.Contains("alert: There was a problem communicating with the server. Please try again later.", Phone.Log);
			Assert.Equal("Driver Account", Title);
			// ShowScreen adds the loading text in brackets while a loading dialog is up, so its
			// absence shows the dialog was closed after the failure.
			Assert.DoesNotContain("(Please wait...)", LastScreen);
		}
	}
}
