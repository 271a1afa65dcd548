/*
 * Defines User, a plain row record, and UsersListPage, which loads all users and shows them in a
 * searchable list. OnAppearing fetches a JSON array only while the list has no items source and
 * turns each element into a User, keeping only one company's entries when the stored account type
 * is "Driver". Tapping a row opens UserDetailsPage with that row's ID. The search bar starts
 * hidden until the toolbar button shows it, and FilterNames switches the list source between the
 * full userList and a case-insensitive match on NAMESURNAME.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Acr.UserDialogs;

namespace GarveVo
{
    /// <summary>
    /// Property names match the JSON keys; NAMESURNAME is display text built at load time, used
    /// both by the row template binding and by FilterNames.
    /// </summary>
    public class User
    {
        public User()
        {
        }

        public string SURNAME { get; set; }

        public string NAME { get; set; }

        public string ID { get; set; }

        public string NAMESURNAME { get; set; }
    }

    public class UsersListPage : ContentPage
    {
        ListView listview;

        /// <summary>
        /// A field initializer, so the account type is read once when the page is constructed.
        /// </summary>
        string accountType = Application.Current.Properties["accountType"] as string;

        /// <summary>
        /// The full loaded list, which FilterNames returns to when the filter is blank.
        /// </summary>
        List<User> userList = new List<User>();

        public UsersListPage()
        {
            Title = "Users";

            ToolbarItem searchButton = new ToolbarItem
            {
                Icon = "iconSearch.png",
                Order = ToolbarItemOrder.Primary
            };

            ToolbarItems.Add(searchButton);

            var dataTemplate = new DataTemplate(typeof(ImageCell));
            // Row text binds to NAMESURNAME, while the icon is set as a fixed value, so every row
            // shows the same image.
            dataTemplate.SetBinding(TextCell.TextProperty, "NAMESURNAME");
            dataTemplate.SetValue(ImageCell.ImageSourceProperty, "iconContact.png");

            listview = new ListView { ItemTemplate = dataTemplate };
            listview.ItemTapped += (sender, e) =>
            {
                // Items always come from userList or a filter over it, so each is a User whose ID
                // is passed to the detail page.
                var item = e.Item as User;
                Navigation.PushAsync(new UserDetailsPage(item.ID));
            };

            SearchBar searchbar = new SearchBar
            {
                Placeholder = "Search"
            };
            // Filtering runs on every keystroke as well as on the search key, so the list narrows
            // while typing.
            searchbar.TextChanged += (sender, e) => FilterNames(searchbar.Text);
            searchbar.SearchButtonPressed += (sender, e) => FilterNames(searchbar.Text);

            searchbar.IsVisible = false;
            // The button only ever shows the search bar; nothing hides it again.
            searchButton.Clicked += (sender, e) => {
                searchbar.IsVisible = true;
            };

            StackLayout stack = new StackLayout
            {
                Children = {
                    searchbar,
                    listview
                }
            };
            Content = stack;
        }

        protected async override void OnAppearing()
        {
            // ItemsSource stays null until a successful load, so later appearances reuse the list
            // and a failed load is retried the next time the page appears.
            if (listview.ItemsSource == null)
            {
                UserDialogs.Instance.ShowLoading("Loading");

                using HttpClient client = new HttpClient();
                var uri = "Json/users";
                client.BaseAddress = new Uri("http://booking.example/");

                HttpResponseMessage response = null;

                try
                {
                    response = await client.GetAsync(uri);
                }
                catch (Exception e)
                {
                    // After this alert response is still null, so info stays empty and the generic
                    // server alert below is shown too.
                    UserDialogs.Instance.Alert(e.ToString());
                }

                // An empty string marks a failed request, kept separate from a body of the JSON
                // literal null, which is handled next.
                string info = "";
                if (response != null && response.IsSuccessStatusCode)
                {
                    info = response.Content.ReadAsStringAsync().Result;
                }

                UserDialogs.Instance.HideLoading();

                if (info == "")
                {
                    UserDialogs.Instance.Alert("There was a problem communicating with the server. Please try again later.");

                }
                else if (info == "null")
                {
                    // Replacing MainPage with a fresh login page discards this page and its
                    // navigation stack.
                    UserDialogs.Instance.Alert("Sorry, your user account might have been suspended. Please contact Contoso Coaches.");
                    NavigationPage loginPage = new NavigationPage(new LoginPage());
                    loginPage.BarBackgroundColor = Color.FromHex("#0080cc");
                    loginPage.BarTextColor = Color.White;
                    Application.Current.MainPage = loginPage;
                    
                }
                else
                {
                    
                    JArray array = JArray.Parse(info);

                    // Only an exact "Driver" keeps entries whose COMPANY equals one fixed name;
                    // any other account type, including null, gets every entry.
                    if (accountType == "Driver")
                    {
                        foreach (JToken t in array)
                        {
                            JObject obj = JObject.Parse(t.ToString());

                            //here drivers can only see their own company's drivers
                            if (obj["COMPANY"].ToString() == "Contoso Coaches")
                            {
                                userList.Add(new User
                                {
                                    SURNAME = obj["SURNAME"].ToString(),
                                    NAME = obj["NAME"].ToString(),
                                    ID = obj["ID"].ToString(),
                                    NAMESURNAME = obj["NAME"].ToString() + " " + obj["SURNAME"].ToString()
                                });
                            }
                        }
                    }
                    else
                    {
                        foreach (JToken t in array)
                        {
                            JObject obj = JObject.Parse(t.ToString());

                            //admin can see everyone, period. no segregation of company
                            userList.Add(new User
                            {
                                SURNAME = obj["SURNAME"].ToString(),
                                NAME = obj["NAME"].ToString(),
                                ID = obj["ID"].ToString(),
                                NAMESURNAME = obj["NAME"].ToString() + " " + obj["SURNAME"].ToString()
                            });
                        }
                    }

                    // Assigned only after every row is added, which also stops OnAppearing from
                    // fetching again.
                    listview.ItemsSource = userList;
                }
            }
        }

        /// <summary>
        /// Blank or whitespace input restores the full list; otherwise "an" keeps both "Ann Lee"
        /// and "Dan Roe", because both sides are lowercased before the substring test.
        /// </summary>
        public void FilterNames(string filter)
        {
            listview.BeginRefresh();

            if (string.IsNullOrWhiteSpace(filter))
            {
                listview.ItemsSource = userList;
            }
            else
            {
                // The Where result is lazy and is evaluated when the list view enumerates it.
                listview.ItemsSource = userList.Where(x => x.NAMESURNAME.ToLower().Contains(filter.ToLower()));
            }

            listview.EndRefresh();
        }
    }
}
