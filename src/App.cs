/*
 * Chooses the first screen at launch from the app's persisted Properties dictionary. If a user,
 * pass and account type are all stored, the main page opens with those values. Otherwise guest
 * values are written and the main page opens in guest mode.
 */
using Xamarin.Forms;

namespace GarveVo
{
	public class App : Application
	{
		public App()
		{
		}

		protected override void OnStart()
		{
			if (Application.Current.Properties.ContainsKey("user") && Application.Current.Properties.ContainsKey("pass") && Application.Current.Properties.ContainsKey("accountType"))
			{
				var user = Application.Current.Properties["user"] as string;
				var pass = Application.Current.Properties["pass"] as string;
				var accountType = Application.Current.Properties["accountType"] as string;
				// This branch runs only when all three keys exist; each "as string" cast yields
				// null if a stored value is not a string.
				MainPage = new NavigationPage(new MainPage(user,pass,accountType)) { BarBackgroundColor = Color.FromHex("#0080cc"), BarTextColor = Color.White };
			}
			else
			{
				Application.Current.Properties["accountType"] = "Guest";
				Application.Current.Properties["user"] = "";
				Application.Current.Properties["pass"] = "";
				// The guest branch passes the literal text "null" for user and pass, while the
				// stored entries are empty strings.
				MainPage = new NavigationPage(new MainPage("null","null","Guest")) { BarBackgroundColor = Color.FromHex("#0080cc"), BarTextColor = Color.White };
			}
		}

		protected override void OnSleep()
		{
		}

		protected override void OnResume()
		{
		}
	}
}
