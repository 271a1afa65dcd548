/*
 * Shows one driver, looked up by surname. The page has a header with photo and name, call and text
 * buttons, and a table of cells that copy their value when tapped. The account type, read from the
 * application properties when the page is built, decides which cells and buttons appear and how
 * the name is shown. The constructor only builds the layout. doLoad runs on every appearance: it
 * hides the table, fetches the driver JSON, fills every cell's Detail and shows the table again.
 * The call, text and e-mail buttons read the phone and e-mail cells' Detail, so they act on
 * whatever the last load put there.
 */
using System;
using System.Linq;
using System.Net.Http;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Messaging;
using Xamarin.Forms;

namespace GarveVo
{
    public class DriverDetailsPage : ContentPage
    {
        Label lblName;
        TableView tableView;

        TextCell cellName, cellSurname, cellEmail, cellPhone, cellPco, cellCompany, cellAddress, cellVehicle, cellVehReg;
        string idSurname, accountType;
        Image iconContact;

        public DriverDetailsPage(string surname)
        {
            // The cast with as gives null if the stored value is not a string, and null falls into
            // the most restricted layout further down.
            accountType = Xamarin.Forms.Application.Current.Properties["accountType"] as string;
            this.idSurname = surname;

            Title = "Driver";

            iconContact = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Opacity = 0.9,
                HeightRequest = 220,
            };
            // Bundled placeholder, kept unless doLoad receives a photo path other than the
            // server's default.
            iconContact.Source = "iconUser.png";

            lblName = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
            };

            var stackHeader = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#0090e6"),
                MinimumHeightRequest = 270,
                Padding = new Thickness(10, 10),
                Children = { iconContact, lblName }
            };

            var btnCall = new Button
            {
                Text = "Call  ",
                TextColor = Color.White,
                Image = "iconPhone.png",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 30,
                Padding = new Thickness(10, 0, 10, 0),
                BackgroundColor = Color.FromHex("#cc4c00")
            };

            btnCall.Clicked += (sender, e) =>
            {
                // Dials the number doLoad placed in the phone cell.
                Device.OpenUri(new Uri("tel:" + cellPhone.Detail));
            };

            var btnMsg = new Button
            {
                Text = "Text  ",
                TextColor = Color.White,
                Image = "iconText.png",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 30,
                Padding = new Thickness(10, 0, 10, 0),
                BackgroundColor = Color.FromHex("#cc0080")
            };

            btnMsg.Clicked += (sender, e) =>
            {
                Device.OpenUri(new Uri("sms:" + cellPhone.Detail));
            };

            var btnEmail = new Button
            {
                Text = "E-mail",
                TextColor = Color.White,
                Image = "iconEmail.png",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 30,
                Padding = new Thickness(10, 0, 10, 0),
                BackgroundColor = Color.FromHex("#ccb200")
            };

            btnEmail.Clicked += (sender, e) =>
            {
                Device.OpenUri(new Uri("mailto:" + cellEmail.Detail));
            };

            var stackBtns = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 40,
                Padding = new Thickness(10, 10),
                Children = { btnCall, btnMsg }
            };

            // Only Admin accounts get the e-mail button.
            if (accountType == "Admin")
            {
                stackBtns.Children.Add(btnEmail);
            }

            cellName = new TextCell { Text = "Name" };
            cellSurname = new TextCell { Text = "Surname", Detail = "" };
            cellEmail = new TextCell { Text = "E-mail" };
            cellPhone = new TextCell { Text = "Phone" };
            cellPco = new TextCell { Text = "PCO license" };
            cellAddress = new TextCell { Text = "Home address" };
            cellVehicle = new TextCell { Text = "Vehicle" };
            cellVehReg = new TextCell { Text = "Vehicle Reg" };
            cellCompany = new TextCell { Text = "Company" };

            // Each handler copies the cell's Detail at tap time, so it copies the value from the
            // latest load.
            cellName.Tapped += (sender, e) => { copyToClipboard(cellName.Detail); };
            cellSurname.Tapped += (sender, e) => { copyToClipboard(cellSurname.Detail); };
            cellEmail.Tapped += (sender, e) => { copyToClipboard(cellEmail.Detail); };
            cellPhone.Tapped += (sender, e) => { copyToClipboard(cellPhone.Detail); };
            cellPco.Tapped += (sender, e) => { copyToClipboard(cellPco.Detail); };
            cellAddress.Tapped += (sender, e) => { copyToClipboard(cellAddress.Detail); };
            cellVehicle.Tapped += (sender, e) => { copyToClipboard(cellVehicle.Detail); };
            cellVehReg.Tapped += (sender, e) => { copyToClipboard(cellVehReg.Detail); };
            cellCompany.Tapped += (sender, e) => { copyToClipboard(cellCompany.Detail); };

            var driverDetailsSection = new TableSection("TAP CELLS TO COPY");

            // Admin sees all nine cells, Driver sees seven (no company or address), and any other
            // value, null included, sees five (no surname or e-mail either).
            if (accountType == "Admin")
            {
                driverDetailsSection.Add(cellName);
                driverDetailsSection.Add(cellSurname);
                driverDetailsSection.Add(cellEmail);
                driverDetailsSection.Add(cellPhone);
                driverDetailsSection.Add(cellPco);
                driverDetailsSection.Add(cellCompany);
                driverDetailsSection.Add(cellAddress);
                driverDetailsSection.Add(cellVehicle);
                driverDetailsSection.Add(cellVehReg);
            }
            else if (accountType == "Driver")
            {
                driverDetailsSection.Add(cellName);
                driverDetailsSection.Add(cellSurname);
                driverDetailsSection.Add(cellEmail);
                driverDetailsSection.Add(cellPhone);
                driverDetailsSection.Add(cellPco);
                driverDetailsSection.Add(cellVehicle);
                driverDetailsSection.Add(cellVehReg);
            }
            else
            {
                driverDetailsSection.Add(cellName);
                driverDetailsSection.Add(cellPhone);
                driverDetailsSection.Add(cellPco);
                driverDetailsSection.Add(cellVehicle);
                driverDetailsSection.Add(cellVehReg);
            }

            tableView = new TableView
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Intent = TableIntent.Form,
                Root = new TableRoot { driverDetailsSection }
            };

            Content = new StackLayout
            {
                Children = { stackHeader, stackBtns, tableView }
            };
        }

        /// <summary>
        /// Refetches each time the page appears, so returning to it shows fresh data.
        /// </summary>
        protected override void OnAppearing()
        {
            doLoad();
        }

        public async void doLoad()
        {
            // The table is hidden during the fetch, and it stays hidden when the load fails,
            // because the early return comes before it is shown again.
            tableView.IsVisible = false;
            UserDialogs.Instance.ShowLoading("Please wait");
            using var httpClient = new HttpClient();
            // The surname is escaped so spaces and symbols stay in one query value, e.g. "Van Dyk"
            // is sent as "Van%20Dyk".
            var url = "Json/driverDetails?surname=" + Uri.EscapeDataString(idSurname);
            httpClient.BaseAddress = new Uri("http://booking.example/");
            HttpResponseMessage response = null;
            // Request exceptions are ignored here; a null response then leads to the error alert
            // below.
            try
            {
                response = await httpClient.GetAsync(url);
            }
            catch (Exception)
            {
            }
            var json = response == null || !response.IsSuccessStatusCode ? null : response.Content.ReadAsStringAsync().Result;

            UserDialogs.Instance.HideLoading();

            // A failed request, a non-success status and a literal "null" body all end in the same
            // alert.
            if (json == null || json == "null")
            {
                UserDialogs.Instance.Alert("Server communication error");
                return;
            }

            var o = JObject.Parse(json);

            // Admin and Driver see the full name in the header and DRIVERNAME in the name cell,
            // e.g. NICKNAME "Sam" and SURNAME "Lee" give "Sam Lee"; other accounts see only "Sam"
            // in both places.
            if (accountType == "Admin" || accountType == "Driver")
            {
                lblName.Text = o["NICKNAME"].ToString() + " " + o["SURNAME"].ToString();
                cellName.Detail = o["DRIVERNAME"].ToString();
            }
            else
            {
                lblName.Text = o["NICKNAME"].ToString();
                cellName.Detail = o["NICKNAME"].ToString();
            }

            // Every cell is filled, even ones not added to the table for this account type, so the
            // response must carry all these keys.
            cellSurname.Detail = o["SURNAME"].ToString();
            cellEmail.Detail = o["EMAIL"].ToString();
            cellPhone.Detail = o["PHONE"].ToString();
            cellPco.Detail = o["DRIVERPCO"].ToString();
            cellAddress.Detail = o["ADDRESS"].ToString();
            cellVehicle.Detail = o["VEHICLE"].ToString();
            cellVehReg.Detail = o["VEHICLEREG"].ToString();
            cellCompany.Detail = o["EMPLOYER"].ToString();

            tableView.IsVisible = true;

            // A path other than the server's default photo is relative to the server root, so the
            // host is prefixed to form an absolute image URI.
            if (o["PHOTO"].ToString() != "Images/driverPhoto.png")
            {
                iconContact.Source = "http://booking.example" + o["PHOTO"].ToString();
            }
        }

        /// <summary>
        /// Resolves the clipboard service through DependencyService on each call, then confirms the
        /// copy with a toast.
        /// </summary>
        public void copyToClipboard(string text)
        {
            var clipboardService = DependencyService.Get<IClipboardService>();
            clipboardService.CopyToClipboard(text);
            UserDialogs.Instance.Toast("Copied to clipboard");
        }
    }
}
