/*
 * Shows one user's profile, looked up by the id given to the constructor. The constructor builds a
 * header, three contact buttons and a table of tappable detail cells, and doLoad, run each time
 * the page appears, fetches that user's JSON and fills the cells. The account type read from
 * application properties at construction decides whether the table shows four cells or all seven.
 * The call, text and e-mail buttons read the phone and e-mail cells when tapped, so they use
 * whatever doLoad last wrote there. Tapping a cell hands its Detail to copyToClipboard, which
 * copies it through a platform clipboard service and shows a toast.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Acr.UserDialogs;

namespace GarveVo
{
    public class UserDetailsPage : ContentPage
    {
        /// <summary>
        /// Starts out showing the raw id and is overwritten with "name surname" once a load
        /// succeeds.
        /// </summary>
        Label lblName;

        TableView tableView;

        /// <summary>
        /// Kept as fields so doLoad, the button handlers and the tap handlers share them; each
        /// cell's Detail is the page's only copy of the loaded values.
        /// </summary>
        TextCell cellName, cellSurname, cellEmail, cellPhone, cellCompany, cellType, cellAccess;

        /// <summary>
        /// theId is the value sent to the server as the user query parameter; accountType is read
        /// once and decides which cells are shown.
        /// </summary>
        string theId, accountType;

        public UserDetailsPage(String thisId)
        {
            // The indexer throws if the key is absent, and the as cast yields null if the stored
            // value is not a string; null or any value other than "Admin" gives the four-cell
            // table.
            accountType = Application.Current.Properties["accountType"] as string;
            theId = thisId;

            Title = "User";

            Image img = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Opacity = .8,
                Source = "iconUser.png"
            };

            lblName = new Label
            {
                Text = theId,
                TextColor = Color.White,
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };

            StackLayout headerLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#0090e6"),
                MinimumHeightRequest = 160,
                Padding = new Thickness(10, 10),
                Children = {
                    img,
                    lblName
                }
            };

            Button btnCall = new Button
            {
                Text = "Call  ",
                TextColor = Color.White,
                Image = "iconPhone.png",
                BackgroundColor = Color.FromHex("#cc4c00"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 30,
                Padding = new Thickness(10, 0, 10, 0)
            };
            // The number is read at tap time rather than at construction, so it reflects the
            // latest load; before any load Detail is unset and the string is just "tel:".
            btnCall.Clicked += (object sender, EventArgs e) =>
            {
                var number = cellPhone.Detail;

                Device.OpenUri(new Uri("tel:" + number));

            };

            Button btnMessage = new Button
            {
                Text = "Text  ",
                TextColor = Color.White,
                Image = "iconText.png",
                BackgroundColor = Color.FromHex("#cc0080"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 30,
                Padding = new Thickness(10, 0, 10, 0)
            };
            // Same pattern as Call but with the sms: scheme, again reading the phone cell when
            // tapped.
            btnMessage.Clicked += (object sender, EventArgs e) =>
            {
                var number = cellPhone.Detail;

                Device.OpenUri(new Uri("sms:" + number));

            };

            Button btnEmail = new Button
            {
                Text = "E-mail",
                TextColor = Color.White,
                Image = "iconEmail.png",
                BackgroundColor = Color.FromHex("#ccb200"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 30,
                Padding = new Thickness(10, 0, 10, 0)
            };
            // Builds a mailto: URI from the e-mail cell's current Detail.
            btnEmail.Clicked += (object sender, EventArgs e) =>
            {
                var mailad = cellEmail.Detail;

                Device.OpenUri(new Uri("mailto:" + mailad));

            };

            StackLayout buttons = new StackLayout
            {
                HeightRequest = 40,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 10),
                Children = {
                    btnCall,
                    btnMessage,
                    btnEmail
                }
            };

            cellName = new TextCell
            {
                Text = "First Name",
            };
            // Every cell follows this pattern: the tap copies the cell's current Detail, so a tap
            // before loading copies an unset value.
            cellName.Tapped += (object sender, EventArgs e) =>
            {
            copyToClipboard(cellName.Detail);
            };

            cellSurname = new TextCell
            {
                Text = "Surname",
                Detail = ""
            };
            cellSurname.Tapped += (object sender, EventArgs e) =>
            {
                copyToClipboard(cellSurname.Detail);
            };

            cellEmail = new TextCell
            {
                Text = "E-mail",
            };
            cellEmail.Tapped += (object sender, EventArgs e) =>
            {
                copyToClipboard(cellEmail.Detail);
            };

            cellPhone = new TextCell
            {
                Text = "Phone",
            };
            cellPhone.Tapped += (object sender, EventArgs e) =>
            {
                copyToClipboard(cellPhone.Detail);
            };

            cellCompany = new TextCell
            {
                Text = "Company",
            };
            cellCompany.Tapped += (object sender, EventArgs e) =>
            {
                copyToClipboard(cellCompany.Detail);
            };

            cellType = new TextCell
            {
                Text = "Type",
            };
            cellType.Tapped += (object sender, EventArgs e) =>
            {
                copyToClipboard(cellType.Detail);
            };

            cellAccess = new TextCell
            {
                Text = "Access code",
            };
            cellAccess.Tapped += (object sender, EventArgs e) =>
            {
                copyToClipboard(cellAccess.Detail);
            };

            TableSection tableSection = new TableSection("TAP CELLS TO COPY");

            // The match is exact and case-sensitive; only "Admin" also sees company, type and
            // access code, although doLoad fills all seven cells in every case.
            if (accountType == "Admin")
            {
                tableSection.Add(cellName);
                tableSection.Add(cellSurname);
                tableSection.Add(cellEmail);
                tableSection.Add(cellPhone);
                tableSection.Add(cellCompany);
                tableSection.Add(cellType);
                tableSection.Add(cellAccess);
            }
            else
            {
                tableSection.Add(cellName);
                tableSection.Add(cellSurname);
                tableSection.Add(cellEmail);
                tableSection.Add(cellPhone);
            }

            tableView = new TableView
            {
                Intent = TableIntent.Form,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Root = new TableRoot {
                    tableSection
                }
            };

            StackLayout overallStack = new StackLayout
            {
                Children = {
                    headerLayout,
                    buttons,
                    tableView
                }
            };

            Content = overallStack;
        }

        /// <summary>
        /// Runs each time the page becomes visible, including on return from another page, so the
        /// details are fetched again every time.
        /// </summary>
        protected override void OnAppearing()
        {
            doLoad();
        }

        /// <summary>
        /// Hides the table, shows a loading overlay, makes a GET request for this user, then either
        /// alerts on failure or fills every cell and the header and shows the table again.
        /// </summary>
        public async void doLoad()
        {
            // The table stays hidden if the request fails, so empty or stale cells are not left on
            // screen after an error.
            tableView.IsVisible = false;

            UserDialogs.Instance.ShowLoading("Please wait");

            using HttpClient client = new HttpClient();
            // The id is appended as is, without escaping; an id of 42 gives
            // "Json/userDetails?user=42", resolved against BaseAddress.
            var uri = "Json/userDetails?user="+ theId;
            client.BaseAddress = new Uri("http://booking.example/");

            HttpResponseMessage response = null;
            // Any exception from the request is swallowed and leaves response null, which the next
            // line treats the same as a non-success status.
            try
            {
                response = await client.GetAsync(uri);
            }
            catch (Exception)
            {
            }
            // info is null when there was no response or the status was not 2xx; otherwise it
            // holds the response body.
            String info = response == null || !response.IsSuccessStatusCode ? null : response.Content.ReadAsStringAsync().Result;


            // The overlay is removed before branching so it is dismissed on both the error path
            // and the success path.
            UserDialogs.Instance.HideLoading();

            // A body consisting of the JSON literal null gets the same alert as a failed request.
            if (info == null || info == "null")
            {
                UserDialogs.Instance.Alert("Server communication error");
                return;
            }
            else
            {
                // Expects an object with all seven keys; a missing key makes the indexer return
                // null, and the ToString call on it then throws.
                JObject obj = JObject.Parse(info);
                cellName.Detail = obj["NAME"].ToString();
                cellSurname.Detail = obj["SURNAME"].ToString();
                cellEmail.Detail = obj["EMAIL"].ToString();
                cellPhone.Detail = obj["PHONE"].ToString();
                cellCompany.Detail = obj["COMPANY"].ToString();
                cellType.Detail = obj["TYPE"].ToString();
                cellAccess.Detail = obj["ACCESS"].ToString();

                // For NAME "Ann" and SURNAME "Lee" the header reads "Ann Lee".
                lblName.Text = obj["NAME"].ToString() + " " + obj["SURNAME"].ToString();

                tableView.IsVisible = true;

            }


        }

        /// <summary>
        /// Resolves the clipboard implementation through DependencyService on each call, so a
        /// platform project must register IClipboardService.
        /// </summary>
        public void copyToClipboard(String text)
        {
            var clipboardService = DependencyService.Get<IClipboardService>();

            clipboardService.CopyToClipboard(text);

            UserDialogs.Instance.Toast("Copied to clipboard");

        }



        /// <summary>
        /// Does the same as the Call button's handler, reading the phone cell when invoked.
        /// </summary>
        void OnCall(object sender, EventArgs e)
        {
            var number = cellPhone.Detail;

            Device.OpenUri(new Uri("tel:" + number));
        }

        void OnMessage(object sender, EventArgs e)
        {
            var number = cellPhone.Detail;

            Device.OpenUri(new Uri("sms:" + number));
        }

        void OnEmail(object sender, EventArgs e)
        {
            var mail = cellEmail.Detail;
            Device.OpenUri(new Uri("mailto:" + mail));
        }

        /// <summary>
        /// These copy handlers do the same as the cell tap handlers, each passing its cell's
        /// current Detail to copyToClipboard.
        /// </summary>
        void OnCopyName(object sender, EventArgs e)
        {
            copyToClipboard(cellName.Detail);
        }

        void OnCopySurname(object sender, EventArgs e)
        {
            copyToClipboard(cellSurname.Detail);
        }

        void OnCopyEmail(object sender, EventArgs e)
        {
            copyToClipboard(cellEmail.Detail);
        }

        void OnCopyPhone(object sender, EventArgs e)
        {
            copyToClipboard(cellPhone.Detail);
        }

        void OnCopyCompany(object sender, EventArgs e)
        {
            copyToClipboard(cellCompany.Detail);
        }

        void OnCopyType(object sender, EventArgs e)
        {
            copyToClipboard(cellType.Detail);
        }

        void OnCopyAccess(object sender, EventArgs e)
        {
            copyToClipboard(cellAccess.Detail);
        }
    }
}
