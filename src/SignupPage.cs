/*
 * Shows a sign-up form as a TableView with five required text cells and a driver switch, with a
 * button in the bottom tenth of the page. The button first checks that no text cell is null, then
 * calls doSignUp. doSignUp sends the values as a GET query to the server's register endpoint. A
 * reply containing "Success" shows a confirmation, opens the login page and removes this form from
 * the stack; any other outcome shows an error alert.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Net.Http;

namespace GarveVo
{
    public class SignupPage : ContentPage
    {
        public SignupPage()
        {
            Title = "Sign Up";

            var rLayout = new RelativeLayout()
            {
                Padding = new Thickness(20)
            };

            EntryCell cellName = new EntryCell { Label = "*", LabelColor = Color.Red, Placeholder = "First name", HorizontalTextAlignment = TextAlignment.End };
            EntryCell cellSurname = new EntryCell { Label = "*", LabelColor = Color.Red, Placeholder = "Surname", HorizontalTextAlignment = TextAlignment.End };
            EntryCell cellEmail = new EntryCell { Label = "*", LabelColor = Color.Red, Placeholder = "E-mail", HorizontalTextAlignment = TextAlignment.End, Keyboard = Keyboard.Email };
            EntryCell cellPhone = new EntryCell { Label = "*", LabelColor = Color.Red, Placeholder = "Phone", Keyboard = Keyboard.Telephone, HorizontalTextAlignment = TextAlignment.End };
            EntryCell cellCompany = new EntryCell { Label = "*", LabelColor = Color.Red, Placeholder = "Company", HorizontalTextAlignment = TextAlignment.End };
            SwitchCell cellIsDriver = new SwitchCell { Text = "Register as a driver"};
            TableView tableView = new TableView()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Intent = TableIntent.Form,
                Root = new TableRoot
                {
                    new TableSection ("User details") {
                        cellName,
                        cellSurname,
                        cellEmail,
                        cellPhone,
                        cellCompany
                    },
                    new TableSection("For PCO drivers only")
                    {
                        cellIsDriver
                    }
                }
            };

            var signUpButton = new Button
            {
                Text = "Sign Up",
                BackgroundColor = Color.FromHex("#cc001a"),
                TextColor = Color.White,
                HeightRequest = (80),
                WidthRequest = (300),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            signUpButton.CornerRadius = 0;
            signUpButton.Clicked += (sender, e) =>
            {
                // An empty string is not null, so this check only catches cells whose text was
                // never set, not ones typed into and then cleared.
                if (cellName.Text == null || cellSurname.Text == null || cellEmail.Text == null || cellPhone.Text == null || cellCompany.Text == null)
                {
                    showFieldsError();
                }else{
                    doSignUp(cellName.Text, cellSurname.Text, cellEmail.Text, cellPhone.Text, cellCompany.Text, cellIsDriver.On);
                }
            };

            // The table takes height H - H/10 and the button starts at that y with height H/10; on
            // a 700-high page the table spans 0 to 630 and the button 630 to 700.
            rLayout.Children.Add(
                tableView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height - (parent.Height / 10)));
			rLayout.Children.Add(
                signUpButton,
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => parent.Height-(parent.Height / 10)),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height / 10));

            Content = rLayout;
        }

        public async void doSignUp(string name, string surname, string email, string phone, string company, bool driver)
        {
            UserDialogs.Instance.ShowLoading("Signing Up");

            // The switch picks one of two fixed types, "Operator" by default or "Driver" when on;
            // that is why type is appended without escaping, unlike the user-typed values.
            string type = "Operator";
            if (driver)
            {
                type = "Driver";
            }
            using var httpClient = new System.Net.Http.HttpClient();
            string url = "Json/register?name=" + Uri.EscapeDataString(name ?? "") + "&surname=" + Uri.EscapeDataString(surname ?? "") + "&email=" + Uri.EscapeDataString(email ?? "") + "&company=" + Uri.EscapeDataString(company ?? "") + "&phone=" + Uri.EscapeDataString(phone ?? "") + "&type=" + type;
            httpClient.BaseAddress = new Uri("http://book.metrocabs.example/");
            HttpResponseMessage response = null;
            // Any exception is swallowed and leaves response null, which becomes empty text and so
            // reaches the error branch.
            try
            {
                response = await httpClient.GetAsync(url);
            }
            catch (Exception)
            {
            }

            // Unlike login, the status code is not checked here; only the body decides the
            // outcome.
            var responseText = response == null ? "" : response.Content.ReadAsStringAsync().Result;

            UserDialogs.Instance.HideLoading();

            // This is a case-sensitive substring test, so any body containing "Success" anywhere
            // counts as a successful registration.
            if (responseText.Contains("Success"))
            {
                await DisplayAlert("Success", "Your registration has been succesful. We will e-mail you your access code shortly.", "Ok");
                await Navigation.PushAsync(new LoginPage());
                // The form is removed after the login page is pushed, so Back from the new login
                // page skips the completed form.
                Navigation.RemovePage(this);
            }
            else
            {
                await DisplayAlert("Error", "Your registration has not been successful. Please try again later.", "Ok");
            }
        }

        /// <summary>
        /// async void lets the button handler show the alert without awaiting it.
        /// </summary>
        public async void showFieldsError()
        {
            await DisplayAlert("Error", "Please fill in all fields", "Ok");
        }
    }
}
