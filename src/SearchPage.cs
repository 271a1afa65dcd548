/*
 * Builds the search form: a date, a range around it chosen on a slider, a field to search by, and
 * the search text. The slider's handler turns the slider position into a day offset in `days`.
 * `doSearch` reads that offset together with the date picker, the picker choice and the stored
 * account type. From these it builds a relative query URL with dates such as "5-Mar-" plus the
 * year, then opens `BookingListPage` in search mode with that URL.
 */
using System;
using Xamarin.Forms;
using Acr.UserDialogs;
using Plugin.Messaging;

namespace GarveVo {
    public class SearchPage : ContentPage {
        /// <summary>
        /// `stepValue` is the slider snap interval. `period` is the 1-based slider position, and
        /// `days` is the signed offset applied to the chosen date; `days` stays 0 until the slider
        /// first moves.
        /// </summary>
        double stepValue;
        Slider slider;
        Label lblDays;
        int period;
        int days;
        Entry srchByField;
        Picker srchByPicker;
        DatePicker datepicker;

        public SearchPage () {
            this.Title = "Search";
            datepicker = new DatePicker {
                Format = "dd-MMMM-yyyy",
                IsVisible=false,
            };
            Button btnDate = new Button {
                HorizontalOptions=LayoutOptions.CenterAndExpand,
                HeightRequest=45,
                WidthRequest=300,
                Text = "Select a date",
                Image="iconCalendar.png",
                TextColor=Color.White,
                BackgroundColor=Color.FromHex("#0090e6"),
                BorderColor=Color.FromHex("#0090e6")
            };
            // The picker is hidden, so the button label shows the chosen date once the picker
            // loses focus.
            datepicker.Unfocused += ((sender, e) => {
              string dates = datepicker.Date.ToString("dd-MMMM-yyyy"); // your date format
              btnDate.Text=dates;
            });
            // Unfocusing before focusing makes the hidden date picker open again on every tap.
            btnDate.Clicked += ((sender, e) => {
                datepicker.Unfocus();
                datepicker.Focus();
            });
            lblDays = new Label {
                HorizontalTextAlignment= TextAlignment.Center,
                WidthRequest=300,
                FontSize=12,
                HorizontalOptions=LayoutOptions.CenterAndExpand,
                Text = "Selected day only"
            };
            period = 1;
            stepValue = 1; // Intervals the slider will step to
            // The slider runs 0 to 8, which gives `period` values 1 to 9 after the +1 in the
            // handler.
            slider = new Slider {
                WidthRequest=300,
                HorizontalOptions=LayoutOptions.Center,
                Minimum=0,
                Maximum=8,
                Value=4,
            };
            slider.ValueChanged += onSliderChange;
            Label lblSrchBy = new Label {
                WidthRequest=300,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize=12,
                HorizontalOptions=LayoutOptions.CenterAndExpand,
                Text = "Search by"
            };
            srchByPicker = new Picker {
                Title = "Search by",
                HorizontalOptions=LayoutOptions.Center,
                HeightRequest=45,
                WidthRequest=300,
            };
            srchByPicker.Items.Add("Name");
            srchByPicker.Items.Add("Summit Voyages Ref");
            srchByPicker.Items.Add("Touroperator's Ref");
            srchByPicker.SelectedIndex = 0;
            // The entry placeholder follows the chosen search field, for example "Name".
            srchByPicker.SelectedIndexChanged += (sender, e) => {
                srchByField.Placeholder = srchByPicker.Items[srchByPicker.SelectedIndex];
            };
            srchByField = new Entry {
                Placeholder = "",
                PlaceholderColor = Color.Gray,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 45,
                WidthRequest = 300,
            };
            Button btnSearch = new Button {
                Text = "Search",
                BackgroundColor = Color.FromHex("#008e97"),
                TextColor = Color.White,
                HeightRequest = 45,
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center
            };
            btnSearch.Clicked += ((sender, e) => {
                doSearch();
            });
            var MainLayout = new StackLayout {
				Padding = new Thickness(30, 50),
                Spacing=15,
				VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {
                    btnDate,
                    new Label { Text="", HeightRequest=15 },
                    datepicker,
                    lblDays, slider,
                    new Label { Text="", HeightRequest=15 },
                    lblSrchBy, srchByPicker, srchByField,
                    new Label { Text="", HeightRequest=15 },
                    btnSearch
				}
			}; //-- End stackLayout

            Content = MainLayout;
        }//-- End Constructor

        void onSliderChange(object sender, ValueChangedEventArgs e) {
            // Snaps to the nearest step. For example, a raw value of 3.6 rounds to 4, the slider
            // is set back to 4, and `period` becomes 5.
            double newStep = Math.Round(e.NewValue / stepValue);
            slider.Value = newStep * stepValue;
            // Periods 1 to 4 look back from the chosen date, 5 keeps that day alone, and 6 to 9
            // look forward.
            period = Convert.ToInt16(newStep * stepValue) + 1;
            if (period == 1) {
                lblDays.Text = "Past year";
                days = -365;
            } else if (period == 2) {
                lblDays.Text = "Past month";
                days = -30;
            } else if (period == 3) {
                lblDays.Text = "Past week";
                days = -7;
            } else if (period == 4) {
                lblDays.Text = "Past 3 days";
                // An offset of −2 spans the chosen day and the two before it, three days
                // inclusive; "Next 3 days" uses +2 the same way.
                days = -2;
            } else if (period == 5) {
                lblDays.Text = "Selected day only";
                days = 0;
            } else if (period == 6) {
                lblDays.Text = "Next 3 days";
                days = 2;
            } else if (period == 7) {
                lblDays.Text = "Next week";
                days = 7;
            } else if (period == 8) {
                lblDays.Text = "Next month";
                days = 30;
            } else if (period == 9) {
                lblDays.Text = "Next year";
                days = 365;
            }
        }

        /// <summary>
        /// Both range ends start on the chosen date, and only one of them is moved by `days`.
        /// </summary>
        public void doSearch() {
            DateTime theDate = datepicker.Date;
            string dt1 = convertDate(theDate);
            string dt2 = convertDate(theDate);
            string url = "";
            string searchBy = srchByPicker.Items[srchByPicker.SelectedIndex];
            // The search text is URL-escaped, and an empty entry becomes an empty parameter.
            string srchByF = Uri.EscapeDataString(srchByField.Text ?? "");
            // A negative offset moves the start back and a zero or positive one moves the end
            // forward. For example, with `days` = −7 and day 10 chosen, `dt1` becomes day 3 and
            // `dt2` stays day 10.
            if (days < 0) {
                dt1 = convertDate(theDate.AddDays(days));
            } else {
                dt2 = convertDate(theDate.AddDays(days));
            }
            url = "Json/search?datepickerSrch1=" + dt1 + "&datepickerSrch2=" + dt2;
            string accountType = Application.Current.Properties["accountType"] as string;
            string user = Application.Current.Properties["user"] as string;
            // Operator accounts use a different endpoint and add their escaped user name; other
            // account types keep the plain search URL.
            if (accountType == "Operator") {
                url = "Json/searchAgent?datepickerSrch1=" + dt1 + "&datepickerSrch2=" + dt2 + "&user=" + Uri.EscapeDataString(user ?? "");
            }

            // All four filter parameters are always sent, and only the one matching the picker
            // choice carries the search text. The comparisons must match the picker item strings
            // exactly.
            if (searchBy == "Name") {
                url = url + "&srchRef=&srchAgRef=&srchAgent=&srchName=" + srchByF;
            } else if (searchBy == "Summit Voyages Ref") {
                url = url + "&srchRef=" + srchByF + "&srchAgRef=&srchAgent=&srchName=";
            } else if (searchBy == "Touroperator's Ref") {
                url = url + "&srchRef=&srchAgRef=" + srchByF + "&srchAgent=&srchName=";
            }
            // The URL is relative, so `BookingListPage` is left to combine it with a base address.
            Navigation.PushAsync(new BookingListPage("SearchMode", url));
        }
        /// <summary>
        /// Formats as day, three-letter English month, and year joined by hyphens, with no zero
        /// padding. For example, day 5 of month 3 gives "5-Mar-" followed by the year.
        /// </summary>
        public string convertDate(DateTime theDate) {
            string year = theDate.Year.ToString();
            int months = theDate.Month;
            string days = theDate.Day.ToString();
            string month = "";
            switch (months) {
                case 1:
                    month = "Jan";
                    break;
                case 2:
                    month = "Feb";
                    break;
                case 3:
                    month = "Mar";
                    break;
                case 4:
                    month = "Apr";
                    break;
                case 5:
                    month = "May";
                    break;
                case 6:
                    month = "Jun";
                    break;
                case 7:
                    month = "Jul";
                    break;
                case 8:
                    month = "Aug";
                    break;
                case 9:
                    month = "Sep";
                    break;
                case 10:
                    month = "Oct";
                    break;
                case 11:
                    month = "Nov";
                    break;
                case 12:
                    month = "Dec";
                    break;
            }
            // The month text comes from the switch above instead of a format string, so the output
            // does not depend on the device culture.
            string dt = days + "-" + month + "-" + year;
            return dt;
        }//--end
    }//--End SearchPage
}
