/*
 * Shows the signed-in user's account details in an editable table, loads them from the server with
 * the stored credentials, and sends edited values back. The user name, password and account type
 * are read from App.Current.Properties once, when the page is built. OnAppearing calls doLoad
 * until the details have arrived. doLoad fills the cells and sets userID, which doUpdate needs, so
 * an update only carries a real id after a successful load. Tapping a cell prompts for a new value
 * and reveals the Update button.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Acr.UserDialogs;

namespace GarveVo
{
	public class AccountPage : ContentPage
	{
		/// <summary>
		/// The label sits in each cell's Text and the current value in its Detail; doUpdate reads
		/// the values straight from Detail, so the cells are the only store of edited data.
		/// </summary>
		TextCell cellName;
		TextCell cellSurname;
		TextCell cellEmail;
		TextCell cellPhone;
        TextCell cellCompany;
        TextCell cellDriver;

        /// <summary>
        /// Set only by a successful doLoad from the server's ID field; before that it is null, and
        /// UrlEncode sends it as an empty id.
        /// </summary>
        string userID;
		/// <summary>
		/// With "as string", a stored value that is not a string becomes null here, and UrlEncode
		/// then sends it as empty.
		/// </summary>
		string user = App.Current.Properties["user"] as string;
		string pass = App.Current.Properties["pass"] as string;
		string accountType = App.Current.Properties["accountType"] as string;
		Button updateBtn;

		public AccountPage()
		{
			Title = "Account";

			var logoutButton = new ToolbarItem
			{
				Text = "Sign-out",
				Order = ToolbarItemOrder.Secondary,
			};

			// Sign-out resets the stored credentials to a guest and replaces the whole root page,
			// discarding this page's navigation stack.
			logoutButton.Clicked += (sender, e) =>
			{
                App.Current.Properties["accountType"] = "Guest";
                App.Current.Properties["user"] = "";
                App.Current.Properties["pass"] = "";
                App.Current.MainPage = new NavigationPage(new MainPage("null", "null", "Guest")) { BarBackgroundColor = Color.FromHex("#0080cc"), BarTextColor = Color.White };
                return;
            };

			ToolbarItems.Add(logoutButton);

			var relativeLayout = new RelativeLayout();

			cellName = new TextCell { Text = "First Name" };

			cellSurname = new TextCell { Text = "Surname" };

			cellEmail = new TextCell { Text = "E-mail" };

			cellPhone = new TextCell { Text = "Phone" };

			cellCompany = new TextCell { Text = "Company" };
			cellDriver = new TextCell { Text = "Driver account" };

			// The Update button appears after any prompt closes, even a cancelled one, because
			// getNewText then hands back the unchanged detail.
			cellName.Tapped += async (sender, e) =>
			{
				cellName.Detail = await getNewText(cellName.Text, cellName.Detail);
				updateBtn.IsVisible = true;
			};

			cellSurname.Tapped += async (sender, e) =>
			{
				cellSurname.Detail = await getNewText(cellSurname.Text, cellSurname.Detail);
				updateBtn.IsVisible = true;
			};

			cellEmail.Tapped += async (sender, e) =>
			{
				cellEmail.Detail = await getNewText(cellEmail.Text, cellEmail.Detail);
				updateBtn.IsVisible = true;
			};

			cellPhone.Tapped += async (sender, e) =>
			{
				cellPhone.Detail = await getNewText(cellPhone.Text, cellPhone.Detail);
				updateBtn.IsVisible = true;
			};

			cellCompany.Tapped += async (sender, e) =>
			{
				cellCompany.Detail = await getNewText(cellCompany.Text, cellCompany.Detail);
				updateBtn.IsVisible = true;
			}; 
            
            // The driver cell opens a separate page and leaves the Update button as it is.
            cellDriver.Tapped += async (sender, e) =>
            {
                await Navigation.PushAsync(new AccountDriverPage());
            };


			TableView tableView = new TableView { VerticalOptions = LayoutOptions.StartAndExpand, RowHeight = 60, Intent = TableIntent.Settings };

			TableRoot root = new TableRoot
			{
								new TableSection ("TAP CELLS TO EDIT")
				{
					cellName,
					cellSurname,
					cellEmail,
					cellPhone,
					cellCompany,

				},

			};

			tableView.Root = root;


            // For Driver accounts this second section is appended after the root is already
            // assigned to the table.
            if (accountType == "Driver")
            {
                root.Add(new TableSection("")
                {
                    cellDriver,
                });
            }

			updateBtn = new Button { Text = "Update", BackgroundColor = Color.FromHex("#cc001a"), TextColor = Color.White, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand};
			updateBtn.CornerRadius = 0;
			updateBtn.IsVisible = false;

			updateBtn.Clicked += (sender, e) =>
			{
				doUpdate(userID, cellName.Detail, cellSurname.Detail, cellEmail.Detail, cellPhone.Detail, cellCompany.Detail);
			};

			relativeLayout.Children.Add(tableView,
			   Constraint.Constant(0),
			   Constraint.Constant(0),
			   Constraint.RelativeToParent((parent) =>
			   {
				   return parent.Width;
			   }),
			   Constraint.RelativeToParent((parent) =>
			   {
				   return parent.Height;
			   }));

			// The button covers the bottom tenth of the page on top of the full-height table; for
			// a parent height of 600 it sits at y = 540 with height 60.
			relativeLayout.Children.Add(updateBtn,
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) =>
				{
					return parent.Height - (parent.Height / 10);
				}),
				Constraint.RelativeToParent((parent) =>
				{
					return parent.Width;
				}),
				Constraint.RelativeToParent((parent) =>
				{
					return (parent.Height / 10);
				}));

			Content = relativeLayout;
		}

		/// <summary>
		/// Returns the entered text when confirmed, which may be empty, or the original detail when
		/// cancelled.
		/// </summary>
		public async System.Threading.Tasks.Task<string> getNewText(string title, string detail)
		{
			var result = await UserDialogs.Instance.PromptAsync(new PromptConfig
			{
				Title = title,
				Text = detail,
				IsCancellable = true

			});

			return result.Ok ? result.Text : detail;
		}

		/// <summary>
		/// Email's Detail stays null until a load succeeds, so coming back to the page does not
		/// reload, while a failed load is retried on the next appearance.
		/// </summary>
		protected override void OnAppearing()
		{
			if (cellEmail.Detail == null)
			{
				doLoad();
			}
		}

		/// <summary>
		/// A null value becomes an empty string; otherwise reserved characters are percent-escaped,
		/// e.g. "a b&amp;c" becomes "a%20b%26c".
		/// </summary>
		static string UrlEncode(string value)
		{
			return value == null ? "" : Uri.EscapeDataString(value);
		}

		public async void doLoad()
		{
			UserDialogs.Instance.ShowLoading("Please wait");

			using var client = new HttpClient();
			var url = "Json/login?user=" + UrlEncode(user) + "&code=" + UrlEncode(pass) + "";

			client.BaseAddress = new Uri("http://booking.example/");

			HttpResponseMessage response = null;

			// A network exception is shown, and then the generic server message follows too,
			// because contents stays empty.
			try
			{
				response = await client.GetAsync(url);
			}
			catch (System.Exception excep)
			{
				UserDialogs.Instance.Alert(excep.ToString());
			}

			string contents = "";

			if (response != null && response.IsSuccessStatusCode) {
				contents = response.Content.ReadAsStringAsync().Result;
			}


			UserDialogs.Instance.HideLoading();

			if (contents == "")
			{
				UserDialogs.Instance.Alert("There was a problem communicating with the server. Please try again later.");
				return;
			} else if (contents == "null") {
				UserDialogs.Instance.Alert("Sorry, your user account might have been suspended. Please contact Northwind Coaches.");
			

				var loginPage = new NavigationPage(new LoginPage());

				loginPage.BarBackgroundColor = Color.FromHex("#0080cc");
				loginPage.BarTextColor = Color.White;

				App.Current.MainPage = loginPage;

			}
			else {
				var o = JObject.Parse(contents);

				userID = o["ID"].ToString();
				cellName.Detail = o["NAME"].ToString();
				cellSurname.Detail = o["SURNAME"].ToString();
				cellEmail.Detail = o["EMAIL"].ToString();
				cellPhone.Detail = o["PHONE"].ToString();
				cellCompany.Detail = o["COMPANY"].ToString();
			}
		}

		/// <summary>
		/// Unlike doLoad, the body is read whatever the status code; success is judged only by the
		/// body containing "Success".
		/// </summary>
		public async void doUpdate(string id, string name, string surname, string email, string phone, string company)
		{
			UserDialogs.Instance.ShowLoading("Updating");

			using var client = new HttpClient();
			var url = "Json/updateUser?id=" + UrlEncode(id) + "&name=" + UrlEncode(name) + "&surname=" + UrlEncode(surname) + "&email=" + UrlEncode(email) + "&phone=" + UrlEncode(phone) + "&company=" + UrlEncode(company) + "";

			client.BaseAddress = new Uri("http://booking.example/");

			// Hidden before the request, so it can't be pressed again until another field is
			// edited, even if the update fails.
			updateBtn.IsVisible = false;

			HttpResponseMessage response = null;

			try
			{
				response = await client.GetAsync(url);
			}
			catch (System.Exception excep)
			{
				UserDialogs.Instance.Alert(excep.ToString());
			}

			string contents = "";

			if (response != null) {
				contents = response.Content.ReadAsStringAsync().Result;
			}


			UserDialogs.Instance.HideLoading();

			if (contents == "")
			{
				UserDialogs.Instance.Alert("There was a problem communicating with the server. Please try again later.");
				return;
			} else if (contents.Contains("Success")) {
				UserDialogs.Instance.Toast("Your account details have been updated." );

			} else {
				UserDialogs.Instance.Alert("There was a problem communicating with the server. Please try again later.");
				return;
			}

		}

	
}
}
