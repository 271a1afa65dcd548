/*
 * Shows a signed-in driver's profile as a form of tappable cells, loads it from a JSON endpoint
 * each time the page appears, and sends edits back as query-string parameters on a GET request.
 * Text cells open a cancellable prompt through getNewText. Date cells focus a hidden zero-size
 * DatePicker, whose DateSelected handler writes the formatted date into the cell. Tapping any cell
 * reveals the Update button, and doUpdate reads every cell's Detail as the value to send, so the
 * cells and the three pickers are the page's shared state. The stored "user" application property
 * supplies the email for both the load and the update.
 */
using System;
using System.Net.Http;
using System.Linq;

using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using Xamarin.Forms;

namespace GarveVo
{
    public class AccountDriverPage : ContentPage
    {
        /// <summary>
        /// One cell per profile field. Each cell's Detail holds the current value: doLoad fills it,
        /// taps edit it, and doUpdate reads it back.
        /// </summary>
        TextCell cellNickname;
        TextCell cellPhone;
        TextCell cellAddress;
        TextCell cellNin;
        TextCell cellDob;
        TextCell cellLicense;
        TextCell cellLicExp;
        TextCell cellPco;
        TextCell cellPcoExp;
        TextCell cellVehicle;
        TextCell cellVehicleReg;
        /// <summary>
        /// The pickers are laid out at zero size and are opened only through Focus from the date
        /// cells. They keep the loaded date as the starting value of their dialogs.
        /// </summary>
        DatePicker datepickerDob;
        DatePicker datepickerLicExp;
        DatePicker datepickerPcoExp;
        /// <summary>
        /// Hidden until a cell is tapped, and hidden again as soon as doUpdate starts.
        /// </summary>
        Button updateBtn;

        public AccountDriverPage()
        {
            this.Title = "Driver Account";

            var logoutBtn = new ToolbarItem
            {
                Text = "Sign-out",
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(() =>
                {
                    // Signing out resets the stored credentials to a guest and replaces the whole
                    // navigation root, which drops the signed-in back stack. LoginPage is then
                    // pushed on top of a guest MainPage.
                    Application.Current.Properties["accountType"] = "Guest";
                    Application.Current.Properties["user"] = "";
                    Application.Current.Properties["pass"] = "";
                    var navPage = new NavigationPage(new MainPage("null", "null", "Guest")) { BarBackgroundColor = Color.FromHex("#0080cc"), BarTextColor = Color.White };
                    Application.Current.MainPage = navPage;
                    navPage.PushAsync(new LoginPage());
                })
            };
            ToolbarItems.Add(logoutBtn);

            RelativeLayout layout = new RelativeLayout();

            // The pickers and cells share the format dd-MMMM-yyyy, so 5 March 1990 shows as
            // 05-March-1990. doUpdate sends this text as it stands.
            datepickerDob = new DatePicker { Format = "dd-MMMM-yyyy" };
            datepickerDob.DateSelected += (sender, e) =>
            {
                // Copies the chosen date into the cell, because doUpdate reads only the cell's
                // Detail and never the picker.
                cellDob.Detail = e.NewDate.ToString("dd-MMMM-yyyy");
            };

            datepickerLicExp = new DatePicker { Format = "dd-MMMM-yyyy" };
            datepickerLicExp.DateSelected += (sender, e) =>
            {
                cellLicExp.Detail = e.NewDate.ToString("dd-MMMM-yyyy");
            };

            datepickerPcoExp = new DatePicker { Format = "dd-MMMM-yyyy" };
            datepickerPcoExp.DateSelected += (sender, e) =>
            {
                cellPcoExp.Detail = e.NewDate.ToString("dd-MMMM-yyyy");
            };

            cellNickname = new TextCell { Text = "Professional name" };
            cellPhone = new TextCell { Text = "Primary phone" };
            cellAddress = new TextCell { Text = "Address" };
            cellNin = new TextCell { Text = "National Insurance Number" };
            cellDob = new TextCell { Text = "Date of birth" };
            cellLicense = new TextCell { Text = "Driving license Nr" };
            cellLicExp = new TextCell { Text = "Driving license expiry date" };
            cellPco = new TextCell { Text = "PCO Nr" };
            cellPcoExp = new TextCell { Text = "PCO expiry date" };
            cellVehicle = new TextCell { Text = "Vehicle make / model" };
            cellVehicleReg = new TextCell { Text = "Vehicle Reg" };

            // Each text cell awaits the prompt and keeps its old Detail when the prompt is
            // cancelled. The Update button is shown even when nothing changed.
            cellNickname.Tapped += async (sender, e) =>
            {
                cellNickname.Detail = await getNewText(cellNickname.Text, cellNickname.Detail);
                updateBtn.IsVisible = true;
            };
            cellPhone.Tapped += async (sender, e) =>
            {
                cellPhone.Detail = await getNewText(cellPhone.Text, cellPhone.Detail);
                updateBtn.IsVisible = true;
            };
            cellAddress.Tapped += async (sender, e) =>
            {
                cellAddress.Detail = await getNewText(cellAddress.Text, cellAddress.Detail);
                updateBtn.IsVisible = true;
            };
            cellNin.Tapped += async (sender, e) =>
            {
                cellNin.Detail = await getNewText(cellNin.Text, cellNin.Detail);
                updateBtn.IsVisible = true;
            };
            // Date cells only open the picker. The cell's Detail changes later, in that picker's
            // DateSelected handler.
            cellDob.Tapped += (sender, e) =>
            {
                datepickerDob.Focus();
                updateBtn.IsVisible = true;
            };
            cellLicense.Tapped += async (sender, e) =>
            {
                cellLicense.Detail = await getNewText(cellLicense.Text, cellLicense.Detail);
                updateBtn.IsVisible = true;
            };
            cellLicExp.Tapped += (sender, e) =>
            {
                datepickerLicExp.Focus();
                updateBtn.IsVisible = true;
            };
            cellPco.Tapped += async (sender, e) =>
            {
                cellPco.Detail = await getNewText(cellPco.Text, cellPco.Detail);
                updateBtn.IsVisible = true;
            };
            cellPcoExp.Tapped += (sender, e) =>
            {
                datepickerPcoExp.Focus();
                updateBtn.IsVisible = true;
            };
            cellVehicle.Tapped += async (sender, e) =>
            {
                cellVehicle.Detail = await getNewText(cellVehicle.Text, cellVehicle.Detail);
                updateBtn.IsVisible = true;
            };
            cellVehicleReg.Tapped += async (sender, e) =>
            {
                cellVehicleReg.Detail = await getNewText(cellVehicleReg.Text, cellVehicleReg.Detail);
                updateBtn.IsVisible = true;
            };

            // All eleven cells sit in one section, and the order listed here is the order shown on
            // screen.
            var content = new TableView
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowHeight = 60,
                Intent = TableIntent.Form,
                Root = new TableRoot
                {
                    new TableSection ("TAP CELLS TO EDIT") {
                        cellNickname,
                        cellPhone,
                        cellAddress,
                        cellNin,
                        cellDob,
                        cellLicense,
                        cellLicExp,
                        cellPco,
                        cellPcoExp,
                        cellVehicle,
                        cellVehicleReg
                    },
                }
            };

            updateBtn = new Button
            {
                Text = "Update",
                BackgroundColor = Color.FromHex("#cc001a"),
                TextColor = Color.White,
                HeightRequest = 120,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            updateBtn.CornerRadius = 0;
            // Starts hidden, so nothing can be sent before some cell has been tapped.
            updateBtn.IsVisible = false;

            updateBtn.Clicked += (sender, e) =>
            {
                doUpdate();
            };

            // The table fills the whole page and the button overlays its bottom tenth. For
            // example, on an 800-unit-high page the button sits at y = 720 with height 80,
            // covering the last rows of the table.
            layout.Children.Add(content,
                               Constraint.Constant(0),
                               Constraint.Constant(0),
                               Constraint.RelativeToParent((parent) =>
                               {
                                   return parent.Width;
                               }),
                               Constraint.RelativeToParent((parent) =>
                               {
                                   return parent.Height;
                               })
            );

            layout.Children.Add(updateBtn,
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
                                    return parent.Height / 10;
                                })
            );

            // The zero-size pickers stay in the layout so that Focus can open their native dialogs
            // without a visible control on the page.
            layout.Children.Add(datepickerDob,
                                Constraint.Constant(0),
                                Constraint.Constant(0),
                                Constraint.Constant(0),
                                Constraint.Constant(0)
            );

            layout.Children.Add(datepickerLicExp,
                                Constraint.Constant(0),
                                Constraint.Constant(0),
                                Constraint.Constant(0),
                                Constraint.Constant(0)
            );

            layout.Children.Add(datepickerPcoExp,
                                Constraint.Constant(0),
                                Constraint.Constant(0),
                                Constraint.Constant(0),
                                Constraint.Constant(0)
            );

            Content = layout;
        }

        /// <summary>
        /// Returns the typed text on OK and the original detail on cancel, so callers can assign
        /// the result to the cell without checking.
        /// </summary>
        public async System.Threading.Tasks.Task<string> getNewText(string title, string detail)
        {
            var results = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                Title = title,
                Text = detail,
                IsCancellable = true
            });

            return results.Ok ? results.Text : detail;
        }

        /// <summary>
        /// Reloads on every appearance. A successful load overwrites all the cells, so edits that
        /// were not sent are replaced by the server's values.
        /// </summary>
        protected override void OnAppearing()
        {
            doLoad();
        }

        /// <summary>
        /// Fetches the profile for the stored email and maps it into the cells and pickers. An
        /// empty body stands for any failure: an exception, a non-success status or no response. A
        /// body of the literal text null sends the user back to a fresh login root.
        /// </summary>
        public async void doLoad()
        {
            UserDialogs.Instance.ShowLoading("Please wait");

            var email = Application.Current.Properties["user"];

            using var httpClient = new HttpClient();

            // The email is URL-encoded so that characters such as + survive in the query string;
            // for example, a+b becomes a%2Bb.
            var path = "Json/driverDetailsUser?action=get&email=" + System.Net.WebUtility.UrlEncode(Convert.ToString(email));

            httpClient.BaseAddress = new Uri("http://book.company.example/");

            HttpResponseMessage response = null;
            try
            {
                response = await httpClient.GetAsync(path);
            }
            catch (Exception ex)
            {
                // After an exception the response stays null, so control also falls through to the
                // empty-content alert below.
                UserDialogs.Instance.Alert(ex.ToString());
            }
            var content = "";
            if (response != null && response.IsSuccessStatusCode)
            {
                content = response.Content.ReadAsStringAsync().Result;
            }

            UserDialogs.Instance.HideLoading();

            if (content == "")
            {
                UserDialogs.Instance.Alert("There was a problem communicating with the server. Please try again later.");
                return;
            }
            else if (content == "null")
            {
                UserDialogs.Instance.Alert("Sorry, your account might has been suspended");
                var navPage = new NavigationPage(new LoginPage());
                navPage.BarBackgroundColor = Color.FromHex("#0080cc");
                navPage.BarTextColor = Color.White;
                Application.Current.MainPage = navPage;
                return;
            }
            else
            {
                JObject o = JObject.Parse(content);
                // Blank date fields become null instead of reaching Convert.ToDateTime, which
                // parses with the device culture. The ?. below then leaves the cell's Detail null
                // for that field.
                Func<JToken, DateTime?> date = v => v.ToString() == "" ? (DateTime?)null : Convert.ToDateTime(v.ToString());

                // The response must carry every one of these keys, since each token is converted
                // with ToString.
                cellNickname.Detail = o["NICKNAME"].ToString();
                cellPhone.Detail = o["PHONE"].ToString();
                cellAddress.Detail = o["ADDRESS"].ToString();
                cellNin.Detail = o["NIN"].ToString();
                cellDob.Detail = date(o["DOB"])?.ToString("dd-MMMM-yyyy");
                cellLicense.Detail = o["LICNO"].ToString();
                cellLicExp.Detail = date(o["LICEXP"])?.ToString("dd-MMMM-yyyy");
                cellPco.Detail = o["DRIVERPCO"].ToString();
                cellPcoExp.Detail = date(o["DRIVERPCOEXP"])?.ToString("dd-MMMM-yyyy");
                cellVehicle.Detail = o["VEHICLE"].ToString();
                cellVehicleReg.Detail = o["VEHICLEREG"].ToString();

                // Pickers start from the loaded date so their dialog opens on it. Without a stored
                // date, ?? keeps the picker's previous value.
                datepickerDob.Date = date(o["DOB"]) ?? datepickerDob.Date;
                datepickerLicExp.Date = date(o["LICEXP"]) ?? datepickerLicExp.Date;
                datepickerPcoExp.Date = date(o["DRIVERPCOEXP"]) ?? datepickerPcoExp.Date;
            }
        }

        /// <summary>
        /// Sends every cell's current Detail, including fields that were not edited, so each update
        /// carries the full profile.
        /// </summary>
        public async void doUpdate()
        {
            var email = Application.Current.Properties["user"];
            var nickname = cellNickname.Detail;
            var phone = cellPhone.Detail;
            var address = cellAddress.Detail;
            var dob = cellDob.Detail;
            var nin = cellNin.Detail;
            var pco = cellPco.Detail;
            var pcoExp = cellPcoExp.Detail;
            var lic = cellLicense.Detail;
            var licExp = cellLicExp.Detail;
            var veh = cellVehicle.Detail;
            var vehReg = cellVehicleReg.Detail;

            UserDialogs.Instance.ShowLoading("Updating");

            using var httpClient = new HttpClient();

            // Convert.ToString turns a null Detail into an empty string before encoding, so a
            // blank date cell is sent as an empty parameter. Dates go as their displayed text, for
            // example 05-March-1990.
            Func<object, string> enc = v => System.Net.WebUtility.UrlEncode(Convert.ToString(v));

            var path = "Json/driverDetailsUser?action=update&email=" + enc(email) + "&phone=" + enc(phone) + "&address=" + enc(address) + "&dob=" + enc(dob) + "&nin=" + enc(nin) + "&pco=" + enc(pco) + "&pcoExp=" + enc(pcoExp) + "&lic=" + enc(lic) + "&licExp=" + enc(licExp) + "&veh=" + enc(veh) + "&vehReg=" + enc(vehReg) + "&nickname=" + enc(nickname);

            httpClient.BaseAddress = new Uri("http://book.company.example/");

            // Hiding the button before the request keeps a second tap from starting another update
            // while this one is pending. It stays hidden in every outcome until another cell is
            // tapped.
            updateBtn.IsVisible = false;

            HttpResponseMessage response = null;

            // Get the response from the HTTP client.
            try
            {
                response = await httpClient.GetAsync(path);
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Alert(ex.ToString());
            }

            string content = "";

            // Convert HttpContent to a string.
            if (response != null)
            {
                content = response.Content.ReadAsStringAsync().Result;
            }

            UserDialogs.Instance.HideLoading();

            // An empty body means the request failed or returned nothing. Otherwise success
            // depends only on the body containing the word Success somewhere, and any other body
            // gets the same generic alert.
            if (content == "")
            {
                UserDialogs.Instance.Alert("There was a problem communicating with the server. Please try again later.");
                return;
            }
            else if (content.Contains("Success"))
            {
                UserDialogs.Instance.Toast("Your account details have been updated.");
            }
            else
            {
                UserDialogs.Instance.Alert("There was a problem communicating with the server. Please try again later.");
            }
        }
    }
}
