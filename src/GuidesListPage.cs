/*
 * Lists guide surnames fetched once from a JSON endpoint and lets the user filter them or open a
 * detail page. OnAppearing loads data only while the list has no ItemsSource, and it fills
 * guideList, which then backs both the unfiltered list and every filter. The toolbar search item
 * only reveals the search bar, and each keystroke or search press calls FilterNames.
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
    public class GuidesListPage : ContentPage
    {
        ListView listview = null;
        /// <summary>
        /// The full downloaded set. Filtering never changes it, only what the ListView shows.
        /// </summary>
        List<Guide> guideList = new List<Guide>();

        public GuidesListPage()
        {
            this.Title = "Guides";

            var searchBtn = new ToolbarItem
            {
                Icon = "iconSearch.png",
                Order = ToolbarItemOrder.Secondary
            };
            ToolbarItems.Add(searchBtn);

            var cellTemplate = new DataTemplate(typeof(ImageCell));

            // Each row binds its text to the SURNAME property and uses one fixed icon.
            cellTemplate.SetBinding(ImageCell.TextProperty, "SURNAME");
            cellTemplate.SetValue(ImageCell.ImageSourceProperty, "iconContact.png");

            listview = new ListView
            {
                ItemTemplate = cellTemplate
            };

            listview.ItemTapped += (sender, e) =>
            {
                var guide = e.Item as Guide;
                // The tapped guide's surname is the only value handed to the details page.
                Navigation.PushAsync(new GuideDetailsPage(guide.SURNAME));
            };

            var searchbar = new SearchBar { Placeholder = "Search" };
            searchbar.TextChanged += (sender, e) => FilterNames(searchbar.Text);
            searchbar.SearchButtonPressed += (sender, e) => FilterNames(searchbar.Text);
            searchbar.IsVisible = false;

            searchBtn.Clicked += (sender, e) =>
            {
                searchbar.IsVisible = true;
            };

            var page = new StackLayout();
            page.Children.Add(searchbar);
            page.Children.Add(listview);

            Content = page;
        }

        protected override async void OnAppearing()
        {
            // ItemsSource is assigned only after a successful parse. A failed load is therefore
            // tried again the next time the page appears, while a loaded list is kept.
            if (listview.ItemsSource == null)
            {
                UserDialogs.Instance.ShowLoading("Loading");

                using var httpClient = new HttpClient();

                var path = "Json/guides";

                httpClient.BaseAddress = new Uri("http://book.company.example/");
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
                if (response != null && response.IsSuccessStatusCode)
                {
                    content = response.Content.ReadAsStringAsync().Result;
                }

                UserDialogs.Instance.HideLoading();

                if (content == "")
                {
                    UserDialogs.Instance.Alert("There was a problem communicating with the server. Please try again later.");
                }
                else if (content == "null")
                {
                    UserDialogs.Instance.Alert("Sorry, your user account might have been suspended. Please contact A&T Travel.");
                    var navPage = new NavigationPage(new LoginPage());
                    navPage.BarBackgroundColor = Color.FromHex("#0080cc");
                    navPage.BarTextColor = Color.White;
                    Application.Current.MainPage = navPage;
                }
                else
                {
                    // The body must be a JSON array of objects that each carry SURNAME. Every
                    // element becomes a Guide with only that field.
                    var jsonResponse = JArray.Parse(content);

                    foreach (var n in jsonResponse)
                    {
                        JObject o = JObject.Parse(n.ToString());

                        guideList.Add(new Guide { SURNAME = o["SURNAME"].ToString() });
                    }

                    listview.ItemsSource = guideList;
                }
            }
        }

        public void FilterNames(string filter)
        {
            listview.BeginRefresh();
            if (string.IsNullOrWhiteSpace(filter))
            {
                listview.ItemsSource = guideList;
            }
            else
            {
                // Matches a case-insensitive substring, so the filter SMI matches both Smith and
                // Goldsmith. A blank or whitespace filter restores the full list. Where is lazy,
                // so the ListView evaluates it over guideList when it enumerates the items.
                listview.ItemsSource = guideList.Where(x => x.SURNAME.ToLower().Contains(filter.ToLower()));
            }
            listview.EndRefresh();
        }
    }
}
