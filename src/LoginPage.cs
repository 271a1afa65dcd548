/*
 * Builds a login form with an e-mail entry and a numeric access-code entry. The Login button hands
 * both values to doLogin, which sends them to the server as a GET query. It reads the account TYPE
 * from the JSON reply and stores user, pass and type in the app Properties. It then saves them and
 * replaces the app's root page with a new MainPage. The Sign Up button pushes SignupPage onto the
 * current stack instead.
 */
using System;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace GarveVo
{
	public class LoginPage : ContentPage
	{
		public LoginPage()
		{
			var stack = new StackLayout
			{
				Padding = new Thickness(30, 50),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			Title = "Login";

            var usernameEntry = new Entry
            {
                Placeholder = "e-mail",
                PlaceholderColor = Color.Gray,
				Keyboard = Keyboard.Email,
                HeightRequest = (45),
                WidthRequest = (300),
                HorizontalTextAlignment = TextAlignment.Center
            };

            var passwordEntry = new Entry
            {
                Placeholder = "Access code",
                PlaceholderColor = Color.Gray,
                IsPassword = true,
				Keyboard = Keyboard.Numeric,
                HeightRequest = (45),
                WidthRequest = (300),
                HorizontalTextAlignment = TextAlignment.Center
            };

            var loginButton = new Button
            {
                Text = "Login",
                BackgroundColor = Color.FromHex("#0080cc"),
                TextColor = Color.White,
                HeightRequest = (45),
                WidthRequest = (300),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            var noAccountLabel = new Label
            {
                Text = "Don't have an access code?",
                TextColor = Color.Gray,
                FontSize = (13),
                WidthRequest = (300),
                HorizontalTextAlignment = TextAlignment.Center
            };

            var signUpButton = new Button
            {
                Text = "Sign Up",
                BackgroundColor = Color.FromHex("#008e97"),
                TextColor = Color.White,
                HeightRequest = (45),
                WidthRequest = (300),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center
            };

			stack.Children.Add(usernameEntry);
			stack.Children.Add(passwordEntry);
			stack.Children.Add(loginButton);
            stack.Children.Add(noAccountLabel);
            stack.Children.Add(signUpButton);

			Content = stack;
            

			// doLogin is async void, so this handler does not wait for it; a second tap while a
			// request is running starts another one.
			loginButton.Clicked += (s, e) =>
			{
				doLogin(usernameEntry.Text, passwordEntry.Text);
			};

                signUpButton.Clicked += (s, e) =>
                {
                    Navigation.PushAsync(new SignupPage());
                };
		}

		public async void doLogin(string user,string pass)
		{
			UserDialogs.Instance.ShowLoading("Signing In");

			using var httpClient = new System.Net.Http.HttpClient();
            string url = "Json/login?user=" + Uri.EscapeDataString(user ?? "") + "&code=" + Uri.EscapeDataString(pass ?? "");
            httpClient.BaseAddress = new Uri("http://book.metrocabs.example/");

            System.Net.Http.HttpResponseMessage response = null;
			// A network failure is caught and shown in alerts; response then stays null, which
			// leads to the empty-text branch below.
			try
			{
                response = await httpClient.GetAsync(url);
			}
			catch (Exception e)
			{
				UserDialogs.Instance.Alert(e.ToString());
				UserDialogs.Instance.Alert(e.ToString());
			}

			var responseText = "";
			// A non-success status code also leaves responseText empty; .Result blocks until the
			// body has been read.
			if (response != null && response.IsSuccessStatusCode)
			{
				responseText = response.Content.ReadAsStringAsync().Result;
			}

			UserDialogs.Instance.HideLoading();

			// Empty text covers three cases: an exception, a non-success status, and a successful
			// reply with an empty body.
			if (responseText == "")
            {
                UserDialogs.Instance.Alert("There was a problem communicating with the server. Please try again later.");
            }else{
                // The body is parsed as a JSON object, and its TYPE value becomes the account
                // type, e.g. {"TYPE":"Driver"} gives "Driver". A body that is not a JSON object
                // makes Parse throw, and a missing TYPE key makes the ToString call throw.
                JObject jsonResponse = JObject.Parse(responseText);
                string accountType = jsonResponse["TYPE"].ToString();

				Application.Current.Properties["user"] = user;
				Application.Current.Properties["pass"] = pass;
				Application.Current.Properties["accountType"] = accountType;

				// The properties are saved before switching pages, so the next OnStart finds all
				// three keys and skips the guest path.
				await Application.Current.SavePropertiesAsync();

				var nav = new NavigationPage(new MainPage(user, pass, accountType));
				nav.BarBackgroundColor = Color.FromHex("#0080cc");
				nav.BarTextColor = Color.White;

				// Replacing MainPage discards the whole navigation stack, so Back cannot return to
				// the login form.
				Application.Current.MainPage = nav;
            }
        }
	}
}
