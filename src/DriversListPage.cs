/*
 * Lists driver surnames fetched from the server, with a search bar that filters the list in place
 * and tapping a row that opens the driver's details. OnAppearing loads the data once into
 * driverList. FilterNames then swaps the ListView's ItemsSource between that full list and a
 * filtered view of it. For Driver accounts only drivers whose EMPLOYER equals one fixed name are
 * kept.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Acr.UserDialogs;
using System.Linq;

namespace GarveVo
{

    /// <summary>
    /// The surname is both the row text, through the template binding, and the only value passed to
    /// the details page.
    /// </summary>
    public class Driver
    {
        public string SURNAME { get; set; }
    }

    public class DriversListPage : ContentPage
    {

        ListView listview;

        /// <summary>
        /// The master list is filled once by OnAppearing; filtering never changes it, it only
        /// changes what the ListView shows.
        /// </summary>
        List<Driver> driverList = new List<Driver>();

        string accountType = App.Current.Properties["accountType"] as string;

        public DriversListPage()
        {
            Title = "Drivers";
            
            var searchButton = new ToolbarItem
            {
                Icon = "iconSearch.png",
                Order = ToolbarItemOrder.Secondary,
            };

            ToolbarItems.Add(searchButton);

            // The binding uses TextCell.TextProperty, which works because ImageCell derives from
            // TextCell; every row gets the same icon.
            var dataTemplate = new DataTemplate(typeof(ImageCell));
            dataTemplate.SetBinding(TextCell.TextProperty, "SURNAME");
            dataTemplate.SetValue(ImageCell.ImageSourceProperty, "iconContact.png");

            listview = new ListView
            {
                ItemTemplate = dataTemplate
            };

            listview.ItemTapped += (sender, e) =>
            {

                var driver = e.Item as Driver;

                Navigation.PushAsync(new DriverDetailsPage(driver.SURNAME));
            };

            var searchbar = new SearchBar
            {
                Placeholder = "Search",
            };

            // Filtering runs on every keystroke; the search button re-applies the same text.
            searchbar.TextChanged += (sender, e) => FilterNames(searchbar.Text);

            searchbar.SearchButtonPressed += (sender, e) => FilterNames(searchbar.Text);

            // Hidden until the toolbar search item is clicked; nothing hides it again afterwards.
            searchbar.IsVisible = false;

            searchButton.Clicked += (sender, e) => {
                searchbar.IsVisible = true;
            };


            var stackLayout = new StackLayout
            {

                Children =
                {
                    searchbar,
                    listview
                }

            };

            Content = stackLayout;

        }

        protected override async void OnAppearing()
        {

            // ItemsSource is null only until data has been assigned, so a failed load is retried
            // on the next appearance.
            if (listview.ItemsSource == null)
            {
                UserDialogs.Instance.ShowLoading("Loading");

                using var client = new HttpClient();
                var url = "Json/drivers";

                client.BaseAddress = new Uri("http://booking.example/");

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

                if (response != null && response.IsSuccessStatusCode) {
                    contents = response.Content.ReadAsStringAsync().Result;
                }


                UserDialogs.Instance.HideLoading();

                if (contents == "")
                {
                    UserDialogs.Instance.Alert("There was a problem communicating with the server. Please try again later.");
                }
                else if (contents == "null")
                {
                    UserDialogs.Instance.Alert("Sorry, your user account might have been suspended. Please contact Northwind Coaches.");


                    var loginPage = new NavigationPage(new LoginPage());

                    loginPage.BarBackgroundColor = Color.FromHex("#0080cc");
                    loginPage.BarTextColor = Color.White;

                    App.Current.MainPage = loginPage;

                }
                else
                {

                    // Expects a JSON array of objects with SURNAME and, for driver accounts,
                    // EMPLOYER; each element is re-parsed from its string form.
                    var array = JArray.Parse(contents);

                    if (accountType == "Driver")
                    {

                        foreach (var r in array)
                        {

                            var datum = JObject.Parse(r.ToString());

                            // This is an exact, case-sensitive string comparison, so any other
                            // spelling of the employer is left out.
                            if (datum["EMPLOYER"].ToString() == "A&T Travel")
                            {

                                driverList.Add(
                                new Driver
                                {
                                    SURNAME = datum["SURNAME"].ToString(),
                                });

                            }


                        }
                    }
                    else
                    {

                        foreach (var r in array)
                        {

                            var datum = JObject.Parse(r.ToString());

                            driverList.Add(
                            new Driver
                            {
                                SURNAME = datum["SURNAME"].ToString(),
                            });


                        }


                    }

                    // The same list object is assigned that FilterNames restores when the filter
                    // is cleared.
                    listview.ItemsSource = driverList;
                }
            }

        }

        /// <summary>
        /// Matches are case-insensitive substrings of the surname, e.g. "son" matches both
        /// "Johnson" and "SONG"; a null, empty or whitespace filter restores the full list. The
        /// filtered source is a lazy Where query that the ListView enumerates.
        /// </summary>
        public void FilterNames(string filter)
        {
            listview.BeginRefresh();

            if (string.IsNullOrWhiteSpace(filter))
            {
                listview.ItemsSource = driverList;
            }
            else
            {
                listview.ItemsSource = driverList.Where(x => x.SURNAME.ToLower().Contains(filter.ToLower()));
            }

            listview.EndRefresh();
        }
    }

}
