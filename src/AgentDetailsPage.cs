/*
 * Shows one agent's contact details, fetched by name from a JSON endpoint, in a header, a row of
 * action buttons and a table of tappable cells. The constructor builds every view and wires the
 * handlers. OnAppearing then starts doLoad, which fills each cell's Detail and the header label.
 * The Call and E-mail buttons and the cell tap handlers all read those Detail values, so they
 * carry data only after a successful load. Tapping a cell passes its Detail to copyToClipboard.
 */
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
		/// <summary>
		/// Each cell's Detail stays null until doLoad succeeds; OnAppearing uses cellEmail's Detail
		/// as the sign that data has been loaded.
		/// </summary>
		TextCell cellName, cellEmail, cellPhone, cellFax, cellAddress;
		/// <summary>
		/// Name given by the caller; it is the first header text and the query value doLoad sends.
		/// </summary>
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

			// Builds the tel: URI from the phone cell's Detail as it stands at click time, so the
			// number shown in the table is the one dialled.
			btnCall.Clicked += (sender, e) =>
			{
				Device.OpenUri(new Uri("tel:" + cellPhone.Detail));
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
				Device.OpenUri(new Uri("mailto:" + cellEmail.Detail));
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

			// Each cell copies its own current Detail when tapped.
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
			// Loads only while cellEmail.Detail is null. After a successful load it holds a
			// string, so returning to the page keeps the fetched data; after a failed load it
			// stays null, and the next appearance tries again.
			if (cellEmail.Detail == null)
			{
				doLoad();
			}
		}

		/// <summary>
		/// Declared async void so OnAppearing can start it without awaiting. The table stays hidden
		/// and a loading dialog stays up until the request is settled.
		/// </summary>
		public async void doLoad()
		{
			tableView.IsVisible = false;

			UserDialogs.Instance.ShowLoading("Please wait");

			//server
			using var client = new HttpClient();

			// EscapeDataString percent-encodes the name, so "De Vries" is sent as "De%20Vries" and
			// cannot break the query string.
			string url = "Json/agentDetails?agentname=" + Uri.EscapeDataString(idSurname);
			client.BaseAddress = new Uri("http://booking.tours.example/");
			HttpResponseMessage response = null;
			// Any exception from GetAsync is swallowed and leaves response null, which the next
			// step treats like a failed status.
			try
			{
				response = await client.GetAsync(url);
			}
			catch (Exception)
			{
			}

			// A null response or a non-success status gives null json; otherwise the body is read
			// by blocking on Result.
			string json = response == null || !response.IsSuccessStatusCode ? null : response.Content.ReadAsStringAsync().Result;

			UserDialogs.Instance.HideLoading();

			// A body that is the literal text "null" gets the same error alert as a failed
			// request.
			if (json == null || json == "null")
			{
				UserDialogs.Instance.Alert("Server communication error");
			}
			else
			{
				// All five detail keys and AGENTNAME must be present, because the indexer returns
				// null for a missing key and ToString on it would throw.
				var o = JObject.Parse(json);

				cellName.Detail = o["FULLNAME"].ToString();
				cellEmail.Detail = o["EMAIL"].ToString();
				cellPhone.Detail = o["PHONE"].ToString();
				cellFax.Detail = o["FAX"].ToString();
				cellAddress.Detail = o["ADDRESS"].ToString();

				// Replaces the constructor's surname in the header with the server's AGENTNAME.
				lblName.Text = o["AGENTNAME"].ToString();

				tableView.IsVisible = true;
			}
		}

		/// <summary>
		/// Looks up IClipboardService through DependencyService on each call, copies the text and
		/// confirms it with a toast.
		/// </summary>
		public void copyToClipboard(String text)
		{
			DependencyService.Get<IClipboardService>().CopyToClipboard(text);

			UserDialogs.Instance.Toast("Copied to clipboard");
		}
	}
}
