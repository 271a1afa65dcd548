using System;
using System.Linq;
using Xamarin.Forms;
using System.Net.Http;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Plugin.Messaging;

namespace GarveVo
{
	public class AgentDetailsPage : ContentPage
	{
		Label lblName;
		TableView tableView;
		TextCell cellName, cellEmail, cellPhone, cellFax, cellAddress;
		String idSurname;

		public AgentDetailsPage(String surname)
		{
			this.idSurname = surname;
			this.Title = "Agent";

			Image img = new Image
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Opacity = 0.8,
			};
			img.Source = "iconUser.png";

			lblName = new Label
			{
				Text = surname,
				TextColor = Color.White,
				FontSize = 24,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.Center,
			};

			StackLayout headerLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#0090e6"),
				MinimumHeightRequest = 160,
				Padding = new Thickness(10, 10)
			};
			headerLayout.Children.Add(img);
			headerLayout.Children.Add(lblName);

			Button btnCall = new Button
			{
				Text = "Call  ",
				TextColor = Color.White,
				Image = "iconPhone.png",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 30,
				BackgroundColor = Color.FromHex("#cc4c00"),
				Padding = new Thickness(10, 0, 10, 0),
			};

			btnCall.Clicked += (sender, e) =>
			{
				var kk = cellPhone.Detail;

				Device.OpenUri(new Uri("tel:" + kk));
			};

			Button btnEmail = new Button
			{
				Text = "E-mail",
				TextColor = Color.White,
				Image = "iconEmail.png",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 30,
				BackgroundColor = Color.FromHex("#ccb200"),
				Padding = new Thickness(10, 0, 10, 0),
			};

			btnEmail.Clicked += (sender, e) =>
			{
				var kk = cellEmail.Detail;

				Device.OpenUri(new Uri("mailto:" + kk));
			};

			StackLayout btnLayout = new StackLayout
			{
				HeightRequest = 40,
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(10, 10)
			};
			btnLayout.Children.Add(btnCall);
			btnLayout.Children.Add(btnEmail);

			cellName = new TextCell
			{
				Text = "Company Name",
			};
			cellEmail = new TextCell
			{
				Text = "E-mail",
			};
			cellPhone = new TextCell
			{
				Text = "Phone",
			};
			cellAddress = new TextCell
			{
				Text = "Address",
			};
			cellFax = new TextCell
			{
				Text = "Fax",
			};

			cellName.Tapped += (sender, e) =>
			{
				copyToClipboard(cellName.Detail);
			};

			cellEmail.Tapped += (sender, e) =>
			{
				copyToClipboard(cellEmail.Detail);
			};

			cellPhone.Tapped += (sender, e) =>
			{
				copyToClipboard(cellPhone.Detail);
			};

			cellAddress.Tapped += (sender, e) =>
			{
				copyToClipboard(cellAddress.Detail);
			};

			cellFax.Tapped += (sender, e) =>
			{
				copyToClipboard(cellFax.Detail);
			};

			tableView = new TableView
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				Intent = TableIntent.Form,
				Root = new TableRoot
				{
					new TableSection("TAP CELLS TO COPY") {
						cellName,
						cellEmail,
						cellPhone,
						cellAddress,
						cellFax,
					}
				}
			};

			Content = new StackLayout
			{
				Children = {
					headerLayout,
					btnLayout,
					tableView,
				}
			};
		}

		protected override void OnAppearing()
		{
			if (cellEmail.Detail == null)
			{
				doLoad();
			}
		}

		public async void doLoad()
		{
			tableView.IsVisible = false;

			UserDialogs.Instance.ShowLoading("Please wait");

			//server
			var useremail = Application.Current.Properties["user"];
			var userpass = Application.Current.Properties["pass"];

			using var client = new HttpClient();

			string s = "Json/agentDetails?agentname=" + Uri.EscapeDataString(idSurname);
			client.BaseAddress = new Uri("http://booking.tours.example/");
			HttpResponseMessage response = null;
			try
			{
				response = await client.GetAsync(s);
			}
			catch (Exception)
			{
			}

			string dats = response == null || !response.IsSuccessStatusCode ? null : response.Content.ReadAsStringAsync().Result;

			UserDialogs.Instance.HideLoading();

			if (dats == null || dats == "null")
			{
				UserDialogs.Instance.Alert("Server communication error");
			}
			else
			{
				var rawDados = JObject.Parse(dats);

				cellName.Detail = rawDados["FULLNAME"].ToString();
				cellEmail.Detail = rawDados["EMAIL"].ToString();
				cellPhone.Detail = rawDados["PHONE"].ToString();
				cellFax.Detail = rawDados["FAX"].ToString();
				cellAddress.Detail = rawDados["ADDRESS"].ToString();

				lblName.Text = rawDados["AGENTNAME"].ToString();

				tableView.IsVisible = true;
			}
		}

		public void copyToClipboard(String text)
		{
			DependencyService.Get<IClipboardService>().CopyToClipboard(text);

			UserDialogs.Instance.Toast("Copied to clipboard");
		}
	}
}
