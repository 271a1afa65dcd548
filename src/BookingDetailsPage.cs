/*
 * Builds a scrolling detail view of one booking from the strings passed to the constructor, and
 * shows or hides sections according to the account type stored in the application properties.
 * Static lookup tables turn a vehicle code into a display name, a photo, a seat count and a bag
 * count. A toolbar item shares a text summary by e-mail or SMS through doSend. A status button
 * calls doConfirm, which reports the current status to the server and, when the reply contains
 * Success, moves the page on to the next step. The constructor sets theStatus, refLay, lblStatus
 * and btnConfirm, and doConfirm later reads and changes them.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Plugin.Messaging;
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Linq;

namespace GarveVo
{
    /// <summary>
    /// One page for every account type. What each user sees depends on accountType and on which of
    /// the constructor's strings are empty.
    /// </summary>
    public class BookingDetailsPage : ContentPage
    {
        /// <summary>
        /// Read once in the constructor. It is compared with "Admin", "Operator", "Driver" and
        /// "Guest" to decide which sections and buttons appear, and doSend uses it to decide
        /// whether remarks go into a shared message.
        /// </summary>
        string accountType;
        /// <summary>
        /// Sent, escaped, as the user parameter of the status report in doConfirm. A null value is
        /// sent as an empty string.
        /// </summary>
        string user;
        /// <summary>
        /// The booking's current workflow status. It picks the confirm button's text and colour, is
        /// sent to the server as-is by doConfirm, and is advanced by doConfirm after each
        /// successful report.
        /// </summary>
        string theStatus = "CONFIRMED";

        /// <summary>
        /// Coloured header that holds the reference and status labels. It is kept as a field so
        /// doConfirm can recolour it when the status advances.
        /// </summary>
        StackLayout refLay;
        /// <summary>
        /// Kept as a field so doConfirm can show the new status text after a successful report.
        /// </summary>
        Label lblStatus;
        /// <summary>
        /// Kept as a field because doConfirm changes its text, colour and visibility to match the
        /// next step.
        /// </summary>
        Button btnConfirm;

        public BookingDetailsPage(string BookId, string Ref, string Pickupdate, string Pickuptime, 
                                  string Type, string Pickup, string Pickupdetails, string Dropoff, 
                                  string Dropoffdetails, string Name, string Pax, string Vehicle, 
                                  string Driver, string Agent, string Agentref, string Price, string Remarks, 
                                  string Supplier, string Status, string Vehicleprovided, string Vehiclereg, Color Statuscolor, 
                                  string driverAccept, string Attachments, string Logo)
        {
            // The Properties indexer is used directly, and `as string` turns a stored value of any
            // other type into null. A null accountType matches none of the role checks below, so
            // such a user gets no action buttons.
            accountType = Xamarin.Forms.Application.Current.Properties["accountType"] as string;
            user = Xamarin.Forms.Application.Current.Properties["user"] as string;
            theStatus = "CONFIRMED";

            Title = "Journey";
            // The Status argument replaces the initial value. From here on theStatus reflects the
            // booking as loaded.
            theStatus = Status;

            ToolbarItem btnShare = new ToolbarItem(); btnShare.Icon = "iconShare.png";
            btnShare.Order = ToolbarItemOrder.Primary;
            // The action sheet returns "E-mail", "Text", "Cancel", or null if it is dismissed.
            // doSend acts only on the first two, so the other results pass through without effect.
            btnShare.Clicked += async (sender, e) => { 
                var action = await DisplayActionSheet("Share booking details by:", "Cancel", null, "E-mail","Text"); 
                doSend(action, Ref, Pickupdate, Pickuptime, Type, Pickup, Pickupdetails, Dropoff, Dropoffdetails, Name, Pax, Vehicle, Driver, Remarks);
            };
            ToolbarItems.Add(btnShare);

            Label lblRef = new Label { Text = Ref, TextColor = Color.White, FontSize = 18, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
            lblStatus = new Label { Text = Status, TextColor = Color.White, FontSize = 12, HorizontalOptions = LayoutOptions.Center };
            // The header background starts as the Statuscolor chosen by the caller. doConfirm
            // later overwrites it with fixed colours as the status moves on.
            refLay = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Statuscolor,
                MinimumHeightRequest = 80, Padding = new Thickness(10, 10),
                Children = { lblRef, lblStatus }
            };

            Label lblTimeDateTitle = new Label { Text = "Time | Date", TextColor = Color.Gray, FontSize = 10, HorizontalOptions = LayoutOptions.Start };
            Label lblTime = new Label { Text = Pickuptime, TextColor = Color.FromHex("#cc0080"), FontAttributes = FontAttributes.Bold, FontSize = 24, HorizontalOptions = LayoutOptions.Start };
            Label lblDate = new Label { Text = Pickupdate, TextColor = Color.FromHex("#0090cc"), FontSize = 18, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End };
            // Three auto-height rows and two equal columns. The time sits under the title in
            // column 0, and the date shares that row in column 1.
            Grid grdTimeDate = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10),
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, 
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) } }
            };
            grdTimeDate.Children.Add(lblTimeDateTitle, 0, 0);
            grdTimeDate.Children.Add(lblTime, 0, 1);
            grdTimeDate.Children.Add(lblDate, 1, 1);

            Label lblPaxTitle = new Label { Text = "Passengers", TextColor = Color.Gray, FontSize = 10, HorizontalOptions = LayoutOptions.Start };
            Label lblName = new Label { Text = Name, FontSize = 16, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start };
            Label lblPax = new Label { Text = Pax, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#0080cc"), FontSize = 16, HorizontalOptions = LayoutOptions.Start };
            Image imgPax = new Image { Source = "pax.png", HeightRequest = 25, HorizontalOptions = LayoutOptions.End };
            // The first column is eight times as wide as each of the four narrow columns that
            // follow. Tapping anywhere in this block opens NameboardPage modally with the
            // passenger name and the Logo value converted to lower case.
            Grid grdPax = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10),
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, 
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength (8, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) } 
                }, 
                GestureRecognizers = { new TapGestureRecognizer { Command = new Command (() => { Navigation.PushModalAsync(new NameboardPage(Name, Logo.ToLower())); }) }, }
            };
            grdPax.Children.Add(lblPaxTitle, 0, 0);
            grdPax.Children.Add(lblName, 0, 1);
            grdPax.Children.Add(imgPax, 3, 1);
            grdPax.Children.Add(lblPax, 4, 1);

            Label lblJourneyTitle = new Label { Text = "Journey details", TextColor = Color.Gray, FontSize = 10, HorizontalOptions = LayoutOptions.Start };
            Label lblPickup = new Label { Text = Pickup, FontSize = 16, HorizontalOptions = LayoutOptions.Start };
            Label lblPickupDetails = new Label { Text = Pickupdetails, FontSize = 12, HorizontalOptions = LayoutOptions.Start };
            Label lblDropoff = new Label { Text = Dropoff, FontSize = 16, HorizontalOptions = LayoutOptions.Start };
            Label lblDropoffDetails = new Label { Text = Dropoffdetails, FontSize = 12, HorizontalOptions = LayoutOptions.Start };
            // Six auto rows. Pickup takes rows 1–2 and drop-off takes rows 4–5, and row 3 is left
            // empty in column 0 so the info button can sit in the gap between them in the narrow
            // column.
            Grid grdItinerary = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10),
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } 
                }, 
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength (9, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) } }
            };
            // The two vertical lines are each spanned over two rows below, so together with the
            // dots they draw a route marker beside the pickup and drop-off text.
            BoxView vertline1 = new BoxView { Color = Color.FromHex("#0080cc"), WidthRequest = 2, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.FillAndExpand };
            BoxView vertline2 = new BoxView { Color = Color.FromHex("#0080cc"), WidthRequest = 2, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.FillAndExpand };
            BoxView dot1 = new BoxView { Color = Color.FromHex("#0080cc"), WidthRequest = 6, HeightRequest = 6, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };
            BoxView dot2 = new BoxView { Color = Color.FromHex("#0080cc"), WidthRequest = 6, HeightRequest = 6, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End };
            Button btnMore = new Button { WidthRequest = 24, HeightRequest = 24, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            btnMore.Text = "i"; btnMore.FontSize = 12; btnMore.TextColor = Color.White; btnMore.BackgroundColor = Color.FromHex("#0080cc");
            // Opens a separate page with only the four address strings. No other booking data is
            // passed to it.
            btnMore.Clicked += (sender, e) => { Navigation.PushAsync(new BookingDetailsItineraryPage(Pickup, Pickupdetails, Dropoff, Dropoffdetails)); };
            grdItinerary.Children.Add(lblJourneyTitle, 0, 0);
            grdItinerary.Children.Add(lblPickup, 0, 1);
            grdItinerary.Children.Add(lblPickupDetails, 0, 2);
            grdItinerary.Children.Add(lblDropoff, 0, 4);
            grdItinerary.Children.Add(lblDropoffDetails, 0, 5);
            grdItinerary.Children.Add(vertline1, 1, 1);
            grdItinerary.Children.Add(vertline2, 1, 4);
            // dot1 is placed in the same cell as vertline1 and aligned to the top, so it marks
            // where the line starts. dot2 is aligned to the bottom of row 5, so it marks where the
            // line ends.
            grdItinerary.Children.Add(dot1, 1, 1);
            grdItinerary.Children.Add(dot2, 1, 5);
            grdItinerary.Children.Add(btnMore, 1, 3);
            Grid.SetRowSpan(vertline1, 2);
            Grid.SetRowSpan(vertline2, 2);

            Label lblVehicleBookedTitle = new Label { Text = "Vehicle booked", TextColor = Color.Gray, FontSize = 10, HorizontalOptions = LayoutOptions.Start };
            Label lblVehicle = new Label { Text = Vehicle, FontSize = 16, HorizontalOptions = LayoutOptions.Start };
            // Seat and bag counts come from the booked vehicle code, not from the Pax argument.
            // For example, "Shuttle" gives 8 seats and 8 bags, and a code the tables do not list
            // gives 3 and 2.
            Label lblVehiclePax = new Label { Text = getVehiclePax(Vehicle), FontSize = 16, TextColor = Color.FromHex("#0080cc"), HorizontalOptions = LayoutOptions.Start };
            Label lblVehicleBags = new Label { Text = getVehicleBags(Vehicle), FontSize = 16, TextColor = Color.FromHex("#0080cc"), HorizontalOptions = LayoutOptions.Start };
            Image imgVehiclePax = new Image { Source = "pax.png", HeightRequest = 25, HorizontalOptions = LayoutOptions.End };
            Image imgVehicleBags = new Image { Source = "luggage.png", HeightRequest = 25, HorizontalOptions = LayoutOptions.End };
            // Five columns with star widths 8:1:1:1:1. The name takes the wide column, and the
            // seat icon, seat count, bag icon and bag count fill the four narrow ones in that
            // order.
            Grid grdVehicleBooked = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10),
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, 
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength (8, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }, 
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                }
            };
            grdVehicleBooked.Children.Add(lblVehicleBookedTitle, 0, 0);
            grdVehicleBooked.Children.Add(lblVehicle, 0, 1);
            grdVehicleBooked.Children.Add(imgVehiclePax, 1, 1);
            grdVehicleBooked.Children.Add(lblVehiclePax, 2, 1);
            grdVehicleBooked.Children.Add(imgVehicleBags, 3, 1);
            grdVehicleBooked.Children.Add(lblVehicleBags, 4, 1);

            Label lblVehicleAllocatedTitle = new Label { Text = "Allocated Vehicle", TextColor = Color.Gray, FontSize = 10, HorizontalOptions = LayoutOptions.Start };
            // Uses Vehicleprovided, the vehicle actually allocated, rather than the booked vehicle
            // above. An unknown code is shown as given.
            Label lblVehicleAllocated = new Label { Text = getVehicleName(Vehicleprovided), FontSize = 16, HorizontalOptions = LayoutOptions.Start };
            Label lblVehicleReg = new Label { Text = Vehiclereg, FontSize = 16, HorizontalOptions = LayoutOptions.Start };
            // Any code without its own photo, including an empty one, gets carSharan.png. The
            // section is only added to the page, though, when Vehicleprovided is not empty.
            Image imgVehicleAllocated = new Image { Source = getVehiclePhoto(Vehicleprovided), HeightRequest = 60, VerticalOptions = LayoutOptions.Center };
            Grid grdVehicleAllocated = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10),
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, 
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) } }
            };
            grdVehicleAllocated.Children.Add(lblVehicleAllocatedTitle, 0, 0);
            grdVehicleAllocated.Children.Add(lblVehicleAllocated, 0, 1);
            grdVehicleAllocated.Children.Add(lblVehicleReg, 0, 2);
            grdVehicleAllocated.Children.Add(imgVehicleAllocated, 1, 1);
            // The photo spans two rows beside the vehicle name and registration, which are stacked
            // in column 0.
            Grid.SetRowSpan(imgVehicleAllocated, 2);

            Label lblDriverTitle = new Label { Text = "Driver", TextColor = Color.Gray, FontSize = 10, HorizontalOptions = LayoutOptions.Start };
            Label lblDriver = new Label { Text = Driver, FontSize = 16, HorizontalOptions = LayoutOptions.Start };
            // Operators and guests see only the word Allocated, not the driver's name. The contact
            // button still opens DriverDetailsPage with the real Driver value.
            if ((accountType == "Operator") || (accountType == "Guest")) { lblDriver.Text = "Allocated"; }
            Button btnDriverContact = new Button {Text="Contact",TextColor = Color.White,
                                                  Image = "iconPhone.png", BackgroundColor = Color.FromHex("#cc4c00"), 
                                                  HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10,0,10,0)
            };
            btnDriverContact.Clicked += (sender, e) => { Navigation.PushAsync(new DriverDetailsPage(Driver)); };
            Grid grdDriver = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10),
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, 
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                }
            };
            grdDriver.Children.Add(lblDriverTitle, 0, 0);
            grdDriver.Children.Add(lblDriver, 0, 1);
            // With no driver named there is nothing to look up, so the contact button is left out.
            // In that case the whole driver section is also skipped when the page is assembled.
            if (Driver!="") { grdDriver.Children.Add(btnDriverContact, 1, 1); }

            Label lblAgentTitle = new Label { Text = "Tour Operator", TextColor = Color.Gray, FontSize = 10, HorizontalOptions = LayoutOptions.Start };
            Label lblAgent = new Label { Text = Agent, FontSize = 16, HorizontalOptions = LayoutOptions.Start };
            Button btnAgentContact = new Button {Text="Contact",TextColor = Color.White,
                                                  Image = "iconPhone.png", BackgroundColor = Color.FromHex("#cc4c00"), 
                                                  HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10,0,10,0)
            };
            btnAgentContact.Clicked += (sender, e) => { Navigation.PushAsync(new AgentDetailsPage(Agent)); };
            Grid grdAgent = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10),
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, 
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                }
            };
            grdAgent.Children.Add(lblAgentTitle, 0, 0);
            grdAgent.Children.Add(lblAgent, 0, 1);
            grdAgent.Children.Add(btnAgentContact, 1, 1);

            Label lblContactsTitle = new Label { Text = "Available contacts", TextColor = Color.Gray, FontSize = 10, HorizontalOptions = LayoutOptions.Start };
            // The number of phone numbers is estimated as the number of '(' characters in Remarks.
            // For example, remarks with two bracketed numbers give phCount 2 and the text "2 phone
            // numbers". Exactly one gives "1 phone number".
            int phCount = Remarks.Count(x => x == '(');
            string phText = phCount + " phone number";
            // The plural is added only above one. Zero would read "0 phone number", but the
            // contacts section is not shown when phCount is 0.
            if (phCount > 1) { phText = phText + "s"; } 
            Label lblContacts = new Label { Text = phText, FontSize = 16, HorizontalOptions = LayoutOptions.Start };
            Button btnContact = new Button {Text="Contact",TextColor = Color.White,
                                            Image = "iconPhone.png", BackgroundColor = Color.FromHex("#cc4c00"),
                                            HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10,0,10,0)
            };
            // The full Remarks text is handed to BookingContactsPage. No parsing happens here
            // beyond the count above.
            btnContact.Clicked += (sender, e) => { Navigation.PushAsync(new BookingContactsPage(Remarks)); };
            Grid grdContacts = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10),
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, 
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                }
            };
            grdContacts.Children.Add(lblContactsTitle, 0, 0);
            grdContacts.Children.Add(lblContacts, 0, 1);
            grdContacts.Children.Add(btnContact, 1, 1);

            //Attachments
            var allAttachs = Attachments.Replace("files/uploads/", "").Split('>').ToList(); 
            // Empty entries from leading, trailing or doubled separators are dropped, so the count
            // and the picker list only real names. The example above yields 2.
            allAttachs.RemoveAll(string.IsNullOrEmpty);
            // One attachment reads "1 file". Every other count, including 0, uses "files", so a
            // list made only of separators would show "0 files".
            string attText = " files"; if (allAttachs.Count() == 1) { attText = " file"; } attText = allAttachs.Count() + attText;

            Label lblAttachsTitle = new Label { Text = "Signs and Attachments", TextColor = Color.Gray, FontSize = 10, HorizontalOptions = LayoutOptions.Start };
            Label lblAttachs = new Label { Text = attText, FontSize = 16, HorizontalOptions = LayoutOptions.Start };
            Button btnOpenAtt = new Button {Text="Open",TextColor = Color.White, BackgroundColor = Color.FromHex("#cc4c00"),
                HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10,0,10,0)
            };
            btnOpenAtt.Clicked += async (sender, e) =>
            {
                string action = await DisplayActionSheet("Please select file:", "Cancel", null, allAttachs.ToArray());
                // The chosen name is appended back onto the uploads base address and opened with
                // the device's handler. Dismissing the sheet returns null and choosing Cancel
                // returns "Cancel", and both are ignored.
                if (action != null && action != "Cancel"){ Device.OpenUri(new Uri("http://book.example/files/uploads/" + action)); } 
            };
            Grid grdAttachs = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10),
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, 
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                }
            };
            grdAttachs.Children.Add(lblAttachsTitle, 0, 0);
            grdAttachs.Children.Add(lblAttachs, 0, 1);
            grdAttachs.Children.Add(btnOpenAtt, 1, 1);

            Label lblRemarksTitle = new Label { Text = "Remarks", TextColor = Color.Gray, FontSize = 10, HorizontalOptions = LayoutOptions.Start };
            Label lblRemarks = new Label { Text = Remarks, FontSize = 12, HorizontalOptions = LayoutOptions.Start };
            Grid grdRemarks = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10),
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }, 
                ColumnDefinitions = {   new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) } }
            };
            grdRemarks.Children.Add(lblRemarksTitle, 0, 0);
            grdRemarks.Children.Add(lblRemarks, 0, 1);

            var btnDetails = new Button { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex("#cc0080"), TextColor = Color.White, Text = "View Booking" };
            btnDetails.Clicked += (sender, e) =>
            {
                // Builds the query string for BookingListPage's search mode. Every filter is empty
                // except srchRef, which carries this booking's reference, so the list should
                // narrow to this booking.
                String fakeBookUrl = "Json/search?datepickerSrch1=&datepickerSrch2=&srchRef=" + Ref + "&srchAgRef=&srchAgent=&srchName=";
                Navigation.PushAsync(new BookingListPage("SearchMode", fakeBookUrl));
            };

            btnConfirm = new Button { HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = Color.White };
            // Maps the loaded status to the next action. ALLOCATED or AVAILABLE gives ACCEPT,
            // ACCEPTED gives REPORT READY, READY gives REPORT P.O.B., and P.O.B. gives REPORT
            // COMPLETED. COMPLETED hides the button. Any other status leaves the button with no
            // text or colour set.
            if (theStatus == "ALLOCATED" || theStatus == "AVAILABLE") { btnConfirm.Text = "ACCEPT"; btnConfirm.BackgroundColor = Color.FromHex("#CC0080"); }
            else if (theStatus == "ACCEPTED") { btnConfirm.Text = "REPORT READY"; btnConfirm.BackgroundColor = Color.FromHex("#CCB200"); }
            else if (theStatus == "READY") { btnConfirm.Text = "REPORT P.O.B."; btnConfirm.BackgroundColor = Color.FromHex("#CC4C00"); }
            else if (theStatus == "P.O.B.") {btnConfirm.Text="REPORT COMPLETED";btnConfirm.BackgroundColor = Color.FromHex("#00CC4C");}
            else if (theStatus == "COMPLETED") { btnConfirm.IsEnabled = false; btnConfirm.IsVisible = false; }

            // Only the booking id is captured. doConfirm reads the status from theStatus at click
            // time, so each click reports whatever step the page has reached.
            btnConfirm.Clicked += (sender, e) => { doConfirm(BookId); };

            var buttons = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 10) };
            // Admins get both buttons, operators only View Booking, and drivers only the status
            // button. Guests, and any other or missing account type, get an empty button area.
            if (accountType == "Admin") { buttons.Children.Add(btnDetails); buttons.Children.Add(btnConfirm); } 
            else if (accountType == "Operator") { buttons.Children.Add(btnDetails); } 
            else if (accountType == "Driver") { buttons.Children.Add(btnConfirm); }

            // These sections appear for every account type, each separated by a thin line. The
            // remaining sections are appended below in a fixed order.
            var mainStack = new StackLayout { Children = { refLay, grdTimeDate, 
                                                         new BoxView { Color = Color.FromHex("#0080cc"), HeightRequest = 0.5 }, grdPax, 
                                                         new BoxView { Color = Color.FromHex("#0080cc"), HeightRequest = 0.5 }, grdItinerary,
                                                         new BoxView { Color = Color.FromHex("#0080cc"), HeightRequest = 0.5 }, grdVehicleBooked
            } };
            // Drivers never see the allocated vehicle, driver or agent sections. For other users
            // each section also needs its data: an allocated vehicle code, or a driver name.
            if (accountType != "Driver") {
                if (Vehicleprovided != "") {
                    mainStack.Children.Add(new BoxView { Color = Color.FromHex("#0080cc"), HeightRequest = 0.5 });
                    mainStack.Children.Add(grdVehicleAllocated); 
                }
                if (Driver != "") { 
                    mainStack.Children.Add(new BoxView { Color = Color.FromHex("#0080cc"), HeightRequest = 0.5 });
                    mainStack.Children.Add(grdDriver); 
                }
                // Operators are not shown the tour operator section, so of the non-drivers only
                // admins and guests see it.
                if (accountType != "Operator") {
                    mainStack.Children.Add(new BoxView { Color = Color.FromHex("#0080cc"), HeightRequest = 0.5 }); mainStack.Children.Add(grdAgent); 
                }
            }
            // Contacts, attachments and remarks share one rule. They are shown only to admins and
            // drivers, and only when there is something to show. Here that means at least one '('
            // in Remarks.
            if (phCount != 0) { if ((accountType == "Admin") || (accountType == "Driver")) { mainStack.Children.Add(new BoxView { Color = Color.FromHex("#0080cc"), HeightRequest = 0.5 }); mainStack.Children.Add(grdContacts); } }
            // The check is on the raw Attachments string, not the filtered list. A non-empty
            // string with no file names still shows the section, reading "0 files".
            if (Attachments != "") { if ((accountType == "Admin") || (accountType == "Driver")) { mainStack.Children.Add(new BoxView { Color = Color.FromHex("#0080cc"), HeightRequest = 0.5 }); mainStack.Children.Add(grdAttachs); } }
            if (Remarks != "") { if ((accountType == "Admin") || (accountType == "Driver")) { mainStack.Children.Add(new BoxView { Color = Color.FromHex("#0080cc"), HeightRequest = 0.5 }); mainStack.Children.Add(grdRemarks); } }
            // A transparent spacer rather than a visible separator, so the buttons are set apart
            // from the last section without a line.
            mainStack.Children.Add(new BoxView { Color = Color.White, Opacity = 0, HeightRequest = 0.5 });
            mainStack.Children.Add(buttons);

            var theScroll = new ScrollView { Content = mainStack };
            Content = theScroll;
        }

        /// <summary>
        /// Returns a display name for a short vehicle code. "Viano" and "V-class" both map to
        /// "Mercedes Viano". Any code not listed, including an empty string, is returned unchanged.
        /// </summary>
        public static string getVehicleName(string theVehicle)
        {
            string strVehicle = theVehicle;
            if (theVehicle == "Viano") { strVehicle = "Mercedes Viano"; }
            else if (theVehicle == "V-class") { strVehicle = "Mercedes Viano"; }
            else if (theVehicle == "E-class") { strVehicle = "Mercedes E-class"; }
            else if (theVehicle == "S-class") { strVehicle = "Mercedes S-class"; }
            else if (theVehicle == "Shuttle") { strVehicle = "VW Transporter Shuttle"; }
            else if (theVehicle == "Galaxy") { strVehicle = "Ford Galaxy"; }
            else if (theVehicle == "Sharan") { strVehicle = "VW Sharan"; }
            else if (theVehicle == "Sprinter 16-seater") { strVehicle = "Mercedes Sprinter"; }
            return strVehicle;
        }

        /// <summary>
        /// Picks a bundled image name for a vehicle code. It starts from carSharan.png, so "Sharan"
        /// and any unlisted code both get that image.
        /// </summary>
        public static string getVehiclePhoto(string theVehicle)
        {
            string strVehicle = "carSharan.png";
            if (theVehicle == "Viano") { strVehicle = "carViano.png"; }
            else if (theVehicle == "V-class") { strVehicle = "carViano.png"; }
            else if (theVehicle == "E-class") { strVehicle = "carEclass.png"; }
            else if (theVehicle == "S-class") { strVehicle = "carSclass.png"; }
            else if (theVehicle == "Shuttle") { strVehicle = "carTransporter.png"; }
            else if (theVehicle == "Galaxy") { strVehicle = "carGalaxy.png"; }
            else if (theVehicle == "Sharan") { strVehicle = "carSharan.png"; }
            else if (theVehicle == "Sprinter 16-seater") { strVehicle = "carSprinter.png"; }
            return strVehicle;
        }

        /// <summary>
        /// Returns the seat count as text for the booking display. Its keys differ from those in
        /// getVehicleName and getVehiclePhoto. For example, "MPV", "Small MPV" and "Full-size" are
        /// listed here only. Unlisted codes fall back to "3".
        /// </summary>
        public static string getVehiclePax(string theVehicle)
        {
            string strVehicle = "3"; 
            if (theVehicle == "Viano") { strVehicle = "7"; }
            else if (theVehicle == "V-class") { strVehicle = "7"; }
            else if (theVehicle == "MPV") { strVehicle = "7"; }
            else if (theVehicle == "E-class") { strVehicle = "3"; }
            else if (theVehicle == "S-class") { strVehicle = "3"; }
            else if (theVehicle == "Shuttle") { strVehicle = "8"; }
            else if (theVehicle == "Small MPV") { strVehicle = "5"; }
            else if (theVehicle == "16-seater") { strVehicle = "16"; }
            else if (theVehicle == "29-seater") { strVehicle = "29"; }
            else if (theVehicle == "Full-size") { strVehicle = "53"; }
            return strVehicle;
        }

        /// <summary>
        /// Bag-count counterpart of getVehiclePax, with the same keys. The fallback is "2". For
        /// example, "29-seater" gives "20" and "Full-size" gives "50".
        /// </summary>
        public static string getVehicleBags(string theVehicle)
        {
            string strVehicle = "2"; 
            if (theVehicle == "Viano") { strVehicle = "6"; }
            else if (theVehicle == "V-class") { strVehicle = "6"; }
            else if (theVehicle == "MPV") { strVehicle = "6"; }
            else if (theVehicle == "E-class") { strVehicle = "2"; }
            else if (theVehicle == "S-class") { strVehicle = "2"; }
            else if (theVehicle == "Shuttle") { strVehicle = "8"; }
            else if (theVehicle == "Small MPV") { strVehicle = "4"; }
            else if (theVehicle == "16-seater") { strVehicle = "14"; }
            else if (theVehicle == "29-seater") { strVehicle = "20"; }
            else if (theVehicle == "Full-size") { strVehicle = "50"; }
            return strVehicle;
        }

        /// <summary>
        /// Called from the share toolbar item with the values captured by the constructor. It uses
        /// the accountType field, so it needs the constructor to have set it.
        /// </summary>
        public void doSend(string sendAction, string Ref, string Pickupdate, string Pickuptime, 
                           string Type, string Pickup, string Pickupdetails, string Dropoff, 
                           string Dropoffdetails, string Name, string Pax, string Vehicle, 
                           string Driver, string Remarks)
        {
            // One labelled line per field. Pickup and Dropoff are used as the line labels, with
            // their detail strings after the colon, and the passenger count is shown in brackets
            // after the name.
            var sendData = "Date: " + Pickupdate + "\n" + 
                           "Time: " + Pickuptime + "\n" + 
                           "Name: " + Name + " (" + Pax + " Pax) \n" + 
                           "Type: " + Type + "\n" + 
                           Pickup + ": " + Pickupdetails + "\n" + 
                           Dropoff + ": " + Dropoffdetails + "\n" + 
                           "Vhcl: " + Vehicle + "\n";
            if (Remarks!="")
            {
                // Remarks are shared only by admins and drivers, matching who can see the remarks
                // section on the page. They are added as the last line, with no trailing newline.
                if ((accountType == "Admin") || (accountType == "Driver")) { sendData = sendData + "Rem: " + Remarks; }
            }
            // The body is percent-escaped so the newlines and other characters survive the mailto
            // address. No recipient is set, so the user picks one in the mail app.
            if (sendAction == "E-mail") { Device.OpenUri(new Uri("mailto:?subject=booking details&body=" + Uri.EscapeDataString(sendData))); } 
            else if (sendAction == "Text") 
            {
                var messenger = CrossMessaging.Current.SmsMessenger;
                // The recipient is left empty for the user to fill in. When the device cannot send
                // SMS nothing happens and no message is shown.
                if (messenger.CanSendSms) { messenger.SendSms("", sendData); }
            }
        }

        /// <summary>
        /// async void, started from the button handler without awaiting. The loading overlay is
        /// shown first and always hidden before either result path, so it does not stay on screen.
        /// </summary>
        public async void doConfirm(string bookId)
        {
            UserDialogs.Instance.ShowLoading ("Reporting");
            using HttpClient client = new HttpClient();
            // Reports the current status, not the next one, so the server is told which step the
            // user is completing. The user value is escaped, while bookId and theStatus are
            // inserted as they are.
            String url = "Json/driverConfirm?bookId=" + bookId + "&status=" + theStatus + "&user=" + Uri.EscapeDataString(user ?? "");
            client.BaseAddress = new Uri("http://book.example/");
            HttpResponseMessage response = null;
            // Any exception from the request is swallowed and leaves response null. That case then
            // goes down the failure path below.
            try
            {
                response = await client.GetAsync(url);
            }
            catch (Exception)
            {
            }
            // A null response becomes an empty string. The body is read even for an error status
            // code, because success is decided only by the text that follows.
            string responseText = response == null ? "" : response.Content.ReadAsStringAsync().Result;
            UserDialogs.Instance.HideLoading();
            // Only a body containing the substring Success counts as a successful report. Anything
            // else, including an empty body, shows the retry alert and leaves the status
            // unchanged.
            if (responseText.Contains("Success"))
            {
                // Accepting changes the button and the status but not the header colour, which
                // keeps the Statuscolor it was given.
                if (theStatus == "ALLOCATED" || theStatus == "AVAILABLE") {
                    theStatus = "ACCEPTED";
                    btnConfirm.Text = "REPORT READY";
                    btnConfirm.BackgroundColor = Color.FromHex("#CCB200");
                } else if (theStatus == "ACCEPTED") {
                    btnConfirm.Text = "REPORT P.O.B.";
                    btnConfirm.BackgroundColor = Color.FromHex("#CC4C00");
                    // Each later step paints the header with the colour the button had for the
                    // step just completed. For example, after a successful READY report the header
                    // takes the REPORT P.O.B. orange and the button turns to REPORT COMPLETED.
                    refLay.BackgroundColor = Color.FromHex("#CCB200");
                    theStatus = "READY";
                } else if (theStatus == "READY") {
                    btnConfirm.Text = "REPORT COMPLETED";
                    btnConfirm.BackgroundColor = Color.FromHex("#00CC4C");
                    refLay.BackgroundColor = Color.FromHex("#CC4C00");
                    theStatus = "P.O.B.";
                } else if (theStatus == "P.O.B.") {
                    // After completion the button is hidden and disabled, just as the constructor
                    // does for a booking loaded as COMPLETED, so no further reports can be sent
                    // from this page.
                    btnConfirm.IsVisible = false;
                    btnConfirm.IsEnabled = false;
                    refLay.BackgroundColor = Color.FromHex("#00CC4C");
                    theStatus = "COMPLETED";
                }
                // Runs for every successful reply. If theStatus matched none of the steps above,
                // the label is simply set again to the unchanged status.
                lblStatus.Text = theStatus;
            } else {
                UserDialogs.Instance.Alert("There was a problem communicating with the server. Please try again later.");
            }
        }
    }
}
