/*
 * Shows one day's bookings or jobs, fetched from a web service as a JSON array, with the title,
 * controls and status labels depending on the account type. The constructor reads the account type
 * and credentials from the application properties, then builds a date bar, a list and an
 * empty-state label. Page appearance, pull-to-refresh and closing the date picker all call doLoad
 * with the picker's date, formatted by convertDate. doLoad uses the shared Mode field and
 * accountType to choose the request, turns each JSON object into a Booking with a recomputed
 * status and colour, and shows either the list or the empty label. Mode starts as the value passed
 * in and becomes "DateMode" once a date is picked; tapping a row opens a details page for that
 * booking.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Acr.UserDialogs;

namespace GarveVo
{
	public class BookingListPage : ContentPage
	{
		private Button btnDate;
		private DatePicker datepicker;
		private ListView listView;
		private Label emptyList;
		/// <summary>
		/// "SearchMode" makes doLoad send SearchString as the whole relative URL. "DateMode" for a
		/// Driver or Operator picks a role-specific endpoint. Any other value uses the schedule
		/// endpoint.
		/// </summary>
		string Mode;
		string SearchString;
		string accountType;
		string user;
		string pass;

				public BookingListPage (string mode, string srchString)
		{
			// The Properties indexer throws if a key is absent, so "accountType", "user" and
			// "pass" must be stored before this page is built; the string casts give null for
			// non-string values.
			accountType = Xamarin.Forms.Application.Current.Properties ["accountType"] as string;		
			user = Xamarin.Forms.Application.Current.Properties ["user"] as string;
			pass = Xamarin.Forms.Application.Current.Properties ["pass"] as string;
			Mode = mode;
			SearchString = srchString;

			ToolbarItem searchBtn = new ToolbarItem
			{ 
				Icon = "iconSearch.png",
				Order = ToolbarItemOrder.Primary,
			};
			searchBtn.Clicked += (sender, e) => {
                Navigation.PushAsync(new SearchPage());
            };

			// The picker stays hidden and is opened only through btnDate; its Date, which starts
			// as today, drives every load.
			datepicker = new DatePicker{
                Format = "dd-MMMM-yyyy",
                IsVisible = false,
                Date = DateTime.Now
            };
            // Closing the picker, even without a change, ends search mode for good: the button
            // label is updated and the list reloads for the picked date.
            datepicker.Unfocused += (sender, e) => {
                Mode = "DateMode";
                btnDate.Text = datepicker.Date.ToString("dd-MMMM-yyyy");
                doLoad(convertDate(datepicker.Date));
            };
            btnDate = new Button {
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#0090e6"),
                BorderColor = Color.FromHex("#0090e6"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = DateTime.Now.ToString("dd-MMMM-yyyy"),
                CornerRadius = 0,
                Image = "iconCalendar.png",
			};
			// Unfocusing before focusing gives a real focus change, so the picker dialog opens
			// again even if it still held focus.
			btnDate.Clicked += (sender, e) => {
                datepicker.Unfocus();
                datepicker.Focus();
            };

			StackLayout topbar = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("#0090e6"),
                MinimumHeightRequest = 30,
                Padding = new Thickness(20, 0, 20, 0),
                Children = {
					datepicker,
                }
            };

            // Admin and Operator get search plus the date button, and Driver gets only the date
            // button. Every other type sees just the hidden picker, so its list stays on today.
            if (accountType == "Admin" || accountType == "Operator"){
				this.ToolbarItems.Add(searchBtn);
				Title = "Bookings";
                topbar.Children.Add(btnDate);
			}
            else if (accountType == "Driver"){
				Title = "Jobs";
				topbar.Children.Add(btnDate);
			}
            else{
				Title = "My Trip";
			}

			DataTemplate dataTemplate = new DataTemplate(typeof(BookingListCell));

            listView = new ListView
            {
                RowHeight = 120,
                ItemTemplate = dataTemplate
			};
            listView.IsPullToRefreshEnabled = true;
            // Each tapped row is a Booking built in doLoad, and all of its detail fields are
            // passed to the details page.
            listView.ItemTapped += (sender, e) =>
            {
				Booking thisItem = e.Item as Booking;
                Navigation.PushAsync(new BookingDetailsPage(thisItem.ID, thisItem.REF, thisItem.PICKUPDATE, thisItem.PICKUPTIME, thisItem.TYPE, thisItem.PICKUP, thisItem.PICKUPDETAILS, thisItem.DROPOFF, thisItem.DROPOFFDETAILS, thisItem.NAME, thisItem.PAX, thisItem.VEHICLE, thisItem.DRIVER, thisItem.AGENT, thisItem.AGENTREF, thisItem.PRICE, thisItem.REMARKS, thisItem.SUPPLIER, thisItem.STATUS, thisItem.VEHICLEPROVIDED, thisItem.VEHICLEREG, thisItem.STATUSCOLOR, thisItem.DRIVERACCEPT, thisItem.ATTACHMENTS, thisItem.LOGO));
            };
            // A pull reloads with the current Mode, so in search mode it re-runs the search and
            // ignores the date.
            listView.Refreshing += (sender, e) =>
            {
                doLoad(convertDate(datepicker.Date));
			};

			emptyList = new Label
			{
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
				TextColor = Color.Accent,
                FontSize = 12,
                IsVisible = false,
			};

            if (accountType == "Driver"){
				emptyList.Text = "No jobs available";
			}else{
				emptyList.Text = "There's no services on the selected day";			
			}

			StackLayout content = new StackLayout
            {
                Children = {
					topbar,
                    listView,
					emptyList,
                }
            };
            Content = content;
        }

		/// <summary>
		/// Reloads every time the page appears, including on return from the details or search
		/// page.
		/// </summary>
		protected override void OnAppearing (){
			doLoad(convertDate(datepicker.Date));
		}

		/// <summary>
		/// Gives day-MonthAbbrev-year with fixed English abbreviations, whatever the device
		/// culture, and no zero padding on the day. For example, day 7 of month 9 gives "7-Sep-"
		/// followed by the four-digit year.
		/// </summary>
		public string convertDate(DateTime theDate){
			int intMonth = theDate.Month;
			int intDay = theDate.Day;
			string date = intDay.ToString();
			string year = theDate.Year.ToString();
			String month = "";
			switch (intMonth) {								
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
			string finalDate = date + "-" + month + "-" + year;
			return finalDate;
		}

		/// <summary>
		/// async void, so callers don't wait for it. The first load shows a modal loading dialog,
		/// and later loads use the list's own refresh spinner.
		/// </summary>
		public async void doLoad (string thisDate){
			if(listView.ItemsSource!=null){
				listView.IsRefreshing = true;
			}else{
				UserDialogs.Instance.ShowLoading("Loading");
			}
			using var client = new HttpClient();
			// Null credentials become empty strings. thisDate is not escaped, which works because
			// convertDate yields only letters, digits and hyphens.
			string theurl = "Json/schedule?user=" + Uri.EscapeDataString(user ?? "") + "&pass=" + Uri.EscapeDataString(pass ?? "") + "&date=" + thisDate;
			if(Mode=="SearchMode"){
				theurl = SearchString;
			}else if (Mode=="DateMode" && accountType == "Driver") {
				// The user name is read again from Properties; Convert.ToString turns null into an
				// empty string.
				var thisuser = Xamarin.Forms.Application.Current.Properties ["user"];
				theurl = "Json/jobs?user=" + Uri.EscapeDataString(Convert.ToString(thisuser)) + "&pass=" + Uri.EscapeDataString(pass ?? "") + "&date=" + thisDate;
			}else if (Mode=="DateMode" && accountType == "Operator") {
				var thisuser = Xamarin.Forms.Application.Current.Properties ["user"];
				theurl = "Json/scheduleAgent?user=" + Uri.EscapeDataString(Convert.ToString(thisuser)) + "&pass=" + Uri.EscapeDataString(pass ?? "") + "&date=" + thisDate;
			}
			// Every relative URL above, search strings included, is resolved against this base
			// address.
			client.BaseAddress = new Uri ("http://booking.example/");
			HttpResponseMessage response = null;
            try
			{
				// On an exception the text is shown and response stays null. That falls into the
				// empty-data branch, so the user sees a second alert.
				response = await client.GetAsync(theurl);
            }
            catch(Exception e)
            {
                UserDialogs.Instance.Alert(e.ToString());
			}
			string thedata = "";
			if (response != null && response.IsSuccessStatusCode)
			{
				thedata = response.Content.ReadAsStringAsync().Result;
			}
			// Both indicators are cleared whichever one was shown.
			UserDialogs.Instance.HideLoading();
            listView.IsRefreshing = false;
			if (thedata == ""){
				UserDialogs.Instance.Alert("There was a problem communicating with the server. Please try again later.");
			}else if (thedata == "Error"){
				UserDialogs.Instance.Alert("Sorry, your user account might have been suspended. Please contact Example Transfers.");				
			}else{
				// Any other body must be a JSON array of objects holding every key read below. A
				// missing key gives null, and ToString on it throws.
				JArray array = JArray.Parse(thedata);
				var thelist = new List<Booking>();

                foreach (JToken token in array)
                {
                    JObject obj = JObject.Parse(token.ToString());
					string driver = obj["DRIVER"].ToString();
					Color newColor = Color.FromHex("#0080cc");
					string thisStatus = obj["STATUS"].ToString();
					string theNett = obj["NETT"].ToString();
					string driverAccept = obj["DRIVERACCEPT"].ToString();
					// For drivers, a DRIVER value of the literal "Driver" marks the job as
					// AVAILABLE. Otherwise a CONFIRMED job becomes ALLOCATED or ACCEPTED by
					// DRIVERACCEPT "0" or "1", and only drivers get the pound sign on a non-empty
					// nett.
					if (accountType == "Driver"){
						if(obj["DRIVER"].ToString()=="Driver"){
							thisStatus = "AVAILABLE";
                        }
						else if(thisStatus=="CONFIRMED"&&driverAccept=="0"){
							thisStatus = "ALLOCATED";
						}else if(thisStatus=="CONFIRMED"&&driverAccept=="1"){
							thisStatus = "ACCEPTED";
						}
                        if(theNett!=""){
							theNett = "£" + theNett;
						}
					}else if (accountType == "Admin"){

						// Admins get ALLOCATED only when a driver name is present. An empty driver
						// leaves the status CONFIRMED.
						if(thisStatus=="CONFIRMED"&&driverAccept=="0" && driver != ""){
							thisStatus = "ALLOCATED";
						}else if(thisStatus=="CONFIRMED"&&driverAccept=="1"){
							thisStatus = "ACCEPTED";
						}
					}

					// Statuses not listed here, such as CONFIRMED, ALLOCATED and ACCEPTED, keep
					// the default blue. PENDING and READY get the same hex value written in
					// different case.
					if(thisStatus=="PENDING"){
						newColor = Color.FromHex("#ccb200");
					}else if(thisStatus=="AVAILABLE"){
						newColor = Color.FromHex("#80CC00");
					}else if(thisStatus=="READY"){
						newColor = Color.FromHex("#CCB200");
					}else if(thisStatus=="P.O.B."){
						newColor = Color.FromHex("#CC4C00");
					}else if(thisStatus=="COMPLETED"){
						newColor = Color.FromHex("#00CC4C");
					}

					thelist.Add(new Booking {
						ID = obj["ID"].ToString(),
						REF = obj["REF"].ToString(),
						PICKUPDATE = Convert.ToDateTime(obj["PICKUPDATE"].ToString()).AddHours(2).ToString("dd-MMM-yyyy"),
						PICKUPTIME = obj["PICKUPTIME"].ToString(),
						TYPE = obj["TYPE"].ToString(),
						PICKUP = "From: " + obj["PICKUP"].ToString(),
						PICKUPDETAILS = obj["PICKUPDETAILS"].ToString(),
						DROPOFF = "To: " + obj["DROPOFF"].ToString(),
						DROPOFFDETAILS = obj["DROPOFFDETAILS"].ToString(),
						NAME = obj["NAME"].ToString(),
						PAX = obj["PAX"].ToString(),
						VEHICLE = obj["VEHICLE"].ToString(),
						DRIVER = obj["DRIVER"].ToString(),
						AGENT = obj["AGENT"].ToString(),
						SUPPLIER = obj["SUPPLIER"].ToString(),
						STATUS = thisStatus,
						VEHICLEPROVIDED = obj["VEHICLEPROVIDED"].ToString(),
						VEHICLEREG = obj["VEHICLEREG"].ToString(),
						REMARKS = obj["REMARKS"].ToString(),
						STATUSCOLOR = newColor,
						PAXPAX = obj["PAX"].ToString() + " X PAX",
						DRIVERVEHICLE = obj["VEHICLE"].ToString() + " | " + obj["DRIVER"].ToString(), 
						NETT = theNett, 
						DRIVERACCEPT = obj["DRIVERACCEPT"].ToString(),
						ATTACHMENTS = obj["ATTACHMENTS"].ToString(),
						LOGO = obj["LOGO"].ToString(),
					});
                }

                // The list is replaced wholesale on each load. When it is empty the list view is
                // hidden, so pull-to-refresh is unavailable until the date changes or the page
                // appears again.
                listView.ItemsSource = thelist;

				if (thelist.Count == 0){
					emptyList.IsVisible = true;
					listView.IsVisible = false;
				}else{						
					emptyList.IsVisible = false;
					listView.IsVisible = true;
				}
			}
		}

		/// <summary>
		/// Same steps as the search button lambda in the constructor.
		/// </summary>
		private void searchBtn_Clicked(object sender, EventArgs e){
			Navigation.PushAsync(new SearchPage());
		}

		/// <summary>
		/// Same steps as the picker's Unfocused lambda: switch to date mode, relabel the button,
		/// reload.
		/// </summary>
		private void datepicker_Completed(object sender, FocusEventArgs e){
			Mode = "DateMode";
			btnDate.Text = datepicker.Date.ToString("dd-MMMM-yyyy");
			doLoad(convertDate(datepicker.Date));
		}

		private void btnDate_Clicked(object sender, EventArgs e){
			datepicker.Unfocus();
			datepicker.Focus();
		}

		/// <summary>
		/// Same as the ItemTapped lambda. A non-Booking item would make thisItem null and throw.
		/// </summary>
		private void listView_ItemTapped(object sender, ItemTappedEventArgs e){
			Booking thisItem = e.Item as Booking;
			Navigation.PushAsync(new BookingDetailsPage(thisItem.ID, thisItem.REF, thisItem.PICKUPDATE, thisItem.PICKUPTIME, thisItem.TYPE, thisItem.PICKUP, thisItem.PICKUPDETAILS, thisItem.DROPOFF, thisItem.DROPOFFDETAILS, thisItem.NAME, thisItem.PAX, thisItem.VEHICLE, thisItem.DRIVER, thisItem.AGENT, thisItem.AGENTREF, thisItem.PRICE, thisItem.REMARKS, thisItem.SUPPLIER, thisItem.STATUS, thisItem.VEHICLEPROVIDED, thisItem.VEHICLEREG, thisItem.STATUSCOLOR, thisItem.DRIVERACCEPT, thisItem.ATTACHMENTS, thisItem.LOGO));
		}

		private void listView_Refreshing(object sender, EventArgs e){
			doLoad(convertDate(datepicker.Date));
		}
	}
}
