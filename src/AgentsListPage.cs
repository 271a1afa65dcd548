/*
 * Lists agent names fetched from the booking server as a JSON array, and a search bar, revealed by
 * a toolbar button, narrows the list as the user types. OnAppearing fills agentList once and makes
 * it the list view's source. FilterNames then swaps that source between the full list and a
 * filtered view of it. Tapping a row opens the details page for that agent's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace GarveVo
{
    /// <summary>
    /// One row of the list; only the AGENTNAME field of each JSON item is kept.
    /// </summary>
    public class Agent
    {
        public string AGENTNAME { get; set; }
    }

    public class AgentsListPage : ContentPage
    {
        ListView listview;
        /// <summary>
        /// Full, unfiltered set of agents; every FilterNames call filters from this list, so
        /// searching shows nothing until the first load has filled it.
        /// </summary>
        List<Agent> agentList = new List<Agent>();

        public AgentsListPage()
        {
            Title = "Agents";

            ToolbarItem btnSearch = new ToolbarItem
            {
                Icon = "iconSearch.png",
                Order = ToolbarItemOrder.Primary
            };

            this.ToolbarItems.Add(btnSearch);

            var dataTemplate = new DataTemplate(typeof(ImageCell));
            // Row text is bound per item, while the image set below is the same fixed icon for
            // every row.
            dataTemplate.SetBinding(ImageCell.TextProperty, "AGENTNAME");
            dataTemplate.SetValue(ImageCell.ImageSourceProperty, "iconContact.png");
            listview = new ListView();
            listview.ItemTemplate = dataTemplate;

            listview.ItemTapped += (object sender, ItemTappedEventArgs e) =>
            {
                var agent = e.Item as Agent;
                // Only the name is passed, so the details page must look the agent up by name.
                Navigation.PushAsync(new AgentDetailsPage(agent.AGENTNAME));
            };

            SearchBar searchbar = new SearchBar
            {
                Placeholder = "Search",
                IsVisible = false
            };

            // Both events run the same filter on the current text, so results update on every
            // keystroke as well as on submit.
            searchbar.TextChanged += (sender, e) => FilterNames(searchbar.Text);
            searchbar.SearchButtonPressed += (sender, e) => FilterNames(searchbar.Text);

            // Nothing hides the search bar again once shown.
            btnSearch.Clicked += (sender, e) => { searchbar.IsVisible = true; };

            var stack = new StackLayout();
            stack.Children.Add(searchbar);
            stack.Children.Add(listview);
            Content = stack;
        }

        protected override async void OnAppearing()
        {
            // ItemsSource stays null until a load succeeds, so coming back to the page does not
            // refetch, while a failed load leaves it null and the next appearance tries again.
            if (listview.ItemsSource == null)
            {
                UserDialogs.Instance.ShowLoading("Loading");
                using var httpClient = new HttpClient();
                var url = "Json/agents";
                httpClient.BaseAddress = new Uri("http://booking.example/");

                // A thrown request error is shown as an alert, and response stays null, which
                // leads to the empty-json branch below.
                HttpResponseMessage response = null; try { response = await httpClient.GetAsync(url); }
                catch (Exception ex) { UserDialogs.Instance.Alert(ex.ToString()); }

                var json = "";
                if (response != null && response.IsSuccessStatusCode) { json = response.Content.ReadAsStringAsync().Result; }

                UserDialogs.Instance.HideLoading();

                // An empty string means the request failed or returned a non-success status; a
                // literal "null" body instead replaces the whole main page with a login page,
                // leaving no way back.
                if (json == "")
                {
                    UserDialogs.Instance.Alert("There was a problem communicating with the server. Please try again later.");
                }
                else if (json == "null")
                {
                    UserDialogs.Instance.Alert("Sorry, your user account might have been suspended. Please contact Example Transfers.");
                    NavigationPage loginPage = new NavigationPage(new LoginPage());
                    loginPage.BarBackgroundColor = Color.FromHex("#0080cc");
                    loginPage.BarTextColor = Color.White;
                    App.Current.MainPage = loginPage;
                }
                else
                {
                    // Each array element must be an object carrying an AGENTNAME field.
                    JArray array = JArray.Parse(json);

                    foreach (JToken token in array)
                    {
                        var o = JObject.Parse(token.ToString());
                        agentList.Add(new Agent { AGENTNAME = o["AGENTNAME"].ToString() });
                    }
                    listview.ItemsSource = agentList;
                }
            }
        }

        public void FilterNames(string filter)
        {
            listview.BeginRefresh();

            if (string.IsNullOrWhiteSpace(filter))
            {
                listview.ItemsSource = agentList;
            }
            else
            {
                // Case-insensitive substring match made by lowercasing both sides, e.g. filter
                // "SM" matches "Smith"; a blank or whitespace filter restores the full list.
                listview.ItemsSource = agentList.Where(x => x.AGENTNAME.ToLower().Contains(filter.ToLower()));
            }

            listview.EndRefresh();
        }
    }
}
