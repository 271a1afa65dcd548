/*
 * Tests how the app starts: a fresh launch shows the guest home page, a session saved in the
 * application properties opens the role's home page after a restart, and sign-up rejects an
 * incomplete form or a failed registration while staying on the Sign Up page.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace GarveVo.Tests
{
	public class StartTests : AppTest
	{
		[Fact]
		public void FirstStartShowsTheGuestHomePage()
		{
			Start();

			Assert.Equal("screen: Metro Cabs: My Trip | Contacts | Partner", LastScreen);
		}

		[Theory]
		[InlineData("Driver", "Jobs")]
		[InlineData("Admin", "Bookings")]
		public async Task SavedSessionOpensOnTheRolesHomePage(string accountType, string first)
		{
			Start();
			Application.Current.Properties["user"] = "someone@metrocabs.example";
			Application.Current.Properties["pass"] = "1234";
			Application.Current.Properties["accountType"] = accountType;
			// The properties are saved before the second Start so that the restart finds the saved
			// session.
			await Application.Current.SavePropertiesAsync();

			Start();

			Assert.Equal("screen: Metro Cabs: " + first + " | Contacts | Account", LastScreen);
		}

		[Fact]
		public void SignUpWithAnEmptyFieldAsksForAllFields()
		{
			FillSignUp();

			Phone.Tap("Sign Up");

			Assert.Equal("alert: Error: Please fill in all fields", Phone.Log[^1]);
			Assert.Equal("Sign Up", Title);
		}

		[Fact]
		public void SignUpWithoutNetworkSaysItFailedAndStays()
		{
			FillSignUp();
			// FillSignUp leaves Company empty, so filling it completes the form and lets the tap
			// reach the offline network failure.
			Phone.Type("Company", "Fabrikam Tours");
			Offline();

			Phone.Tap("Sign Up");

			Assert.Equal("alert: Error: Your registration has not been successful. Please try again later.", Phone.Log[^1]);
			Assert.Equal("Sign Up", Title);
		}
	}
}
