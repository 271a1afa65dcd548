/*
 * Shows one booking as a list row and defines the booking record whose property names the row
 * binds to. Each label in the row binds to a `Booking` property by name, so the string paths and
 * the property names must match exactly. The stored account type changes the row in two ways:
 * which vehicle text is shown, and whether the nett amount appears. That account type is read from
 * the application's persisted properties each time a cell object is created.
 */
using System.Net.Http;
using Xamarin.Forms;
using System.Net.NetworkInformation;
using Newtonsoft.Json;

namespace GarveVo {
	/// <summary>
	/// List cell that builds its whole layout in the constructor; the labels get their text from
	/// whatever binding context the list assigns to the cell, usually a `Booking`.
	/// </summary>
	public class BookingListCell : ViewCell {
		Grid grid;
		Label lblRef;
			Label lblDate;
			Label lblTime;
			Label lblType;
		Label lblName;
			Label lblPax;
			Label lblFrom;
			Label lblTo;
			Label lblVehicle;
			Label lblStatus;
			Label lblNett;
			Label lblLogo;
			/// <summary>
			/// Read in the field initialiser, before the constructor body runs, so the
			/// "accountType" key must already be in `Application.Current.Properties`; the
			/// dictionary indexer throws when a key is absent.
			/// </summary>
			string accountType = Application.Current.Properties["accountType"] as string;
		public BookingListCell(){
			lblRef = new Label {
					FontSize = 14,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
				}; //-- End lblRef
			// The binding paths are `Booking` property names; a path with no matching property
			// leaves that label blank instead of failing.
			lblRef.SetBinding(Label.TextProperty, "REF");
			lblDate = new Label {
					FontSize = 9,
					HorizontalTextAlignment = TextAlignment.Center, 
				}; //-- End lblDate
			lblDate.SetBinding(Label.TextProperty, "PICKUPDATE");
			lblTime = new Label {
					FontSize = 18,
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Center, 
					VerticalTextAlignment = TextAlignment.Start, 
					TextColor = Color.FromHex("#cc0080"),
				}; //-- End lblTime
			lblTime.SetBinding(Label.TextProperty, "PICKUPTIME");
			lblType = new Label {
					FontSize = 10,
					HorizontalTextAlignment = TextAlignment.Center,
				}; //-- End lblType
			lblType.SetBinding(Label.TextProperty, "TYPE");
			lblPax = new Label {
					FontSize = 12,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Color.FromHex("#0080cc"),
				}; //-- End lblPax
			lblPax.SetBinding(Label.TextProperty, "PAXPAX");
			lblLogo = new Label {
					FontSize = 12,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Color.FromHex("#0080cc"),
				}; //-- End lbllogo
			lblLogo.SetBinding(Label.TextProperty, "LOGO");
			lblName = new Label {
					FontSize = 14,
					TextColor = Color.FromHex("#0080cc"),
					LineBreakMode = LineBreakMode.TailTruncation
				}; //-- End lblName
			lblName.SetBinding(Label.TextProperty, "NAME");
			lblFrom = new Label {
					FontSize = 12,
					VerticalTextAlignment = TextAlignment.Center,
					LineBreakMode = LineBreakMode.TailTruncation
				}; //-- End lblFrom
			lblFrom.SetBinding(Label.TextProperty, "PICKUP");
			lblTo = new Label {
					FontSize = 12,
					VerticalTextAlignment = TextAlignment.Center, 
					LineBreakMode = LineBreakMode.TailTruncation
				}; //-- End lblTo
			lblTo.SetBinding(Label.TextProperty, "DROPOFF");
			lblVehicle = new Label {
					FontSize = 12,
					VerticalTextAlignment = TextAlignment.Start,
					TextColor = Color.FromHex("#0080cc"),
					LineBreakMode = LineBreakMode.TailTruncation
				}; //-- End lblVehicle
				// Admin accounts see the `DRIVERVEHICLE` text; every other account type, including
				// a null value, sees `VEHICLE`.
				if(accountType=="Admin"){
					lblVehicle.SetBinding(Label.TextProperty, "DRIVERVEHICLE");
				}else{
					lblVehicle.SetBinding(Label.TextProperty, "VEHICLE");
				}
			lblNett = new Label {
					FontSize = 12,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Color.FromHex("#cc0080"),
				}; //-- End lblNett
			lblNett.SetBinding(Label.TextProperty, "NETT");
			lblStatus = new Label {
					FontSize = 10,
					HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center,
					TextColor = Color.White,
					BackgroundColor = Color.FromHex("#0080cc")
				}; //-- End lblStatus
			lblStatus.SetBinding(Label.TextProperty, "STATUS");
			// Status has two bindings, its text and its background, so each row can colour its
			// status from the booking's `STATUSCOLOR`.
			lblStatus.SetBinding(Label.BackgroundColorProperty, "STATUSCOLOR");
		
			// Four auto-height rows and three star columns at 1:2:1, so the middle column gets
			// half the width. For example, on a 400-unit row each side column gets 100 and the
			// middle gets 200.
			grid = new Grid {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					RowDefinitions =  {
					    new RowDefinition { Height = GridLength.Auto  }, 
					    new RowDefinition { Height = GridLength.Auto  },
					    new RowDefinition { Height = GridLength.Auto  },
					    new RowDefinition { Height = GridLength.Auto  }
					  },
					ColumnDefinitions = {
					    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
					    new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star) },
					    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
					  }
				}; //-- End grid
			      // `Children.Add(view, column, row)` takes the column first. The left column
			      // stacks ref, date, time and type.
			      grid.Children.Add(lblRef, 0,0);
				  grid.Children.Add(lblDate, 0,1);
				  grid.Children.Add(lblTime, 0,2);
				  grid.Children.Add(lblType, 0,3);

				  // The middle column holds name, pickup, drop-off and vehicle, where truncation
				  // keeps long text on one line. The right column holds pax, logo, nett and
				  // status.
				  grid.Children.Add(lblName, 1, 0);
					grid.Children.Add(lblPax, 2, 0);
					grid.Children.Add(lblLogo, 2,1);
					grid.Children.Add(lblFrom, 1, 1);
					grid.Children.Add(lblTo, 1, 2);
					grid.Children.Add(lblVehicle, 1, 3);
					
					grid.Children.Add(lblStatus, 2, 3);
				// Only drivers see the nett amount; for other accounts column 2, row 2 stays
				// empty.
				if(accountType=="Driver"){
					grid.Children.Add(lblNett, 2, 2);
				}
				  
			// Wrapping the grid adds 10 units of padding on every side of the row.
			StackLayout cellWrapper = new StackLayout {
					Padding = new Thickness(10),
					HorizontalOptions=LayoutOptions.FillAndExpand,
			        Children = {grid}
			}; //-- End cellWrapper
			View = cellWrapper;
		} //-- End Constructor BookingListCell
	} //-- End ViewCell
	/// <summary>
	/// Booking record with all values as strings except `STATUSCOLOR`. The cell binds only a subset
	/// of these properties.
	/// </summary>
	public class Booking {
		public string ID { set; get; }
		public string REF { set; get; }
		public string PICKUPDATE { set; get; }
		public string PICKUPTIME { set; get; }
		public string TYPE { set; get; }
		public string PICKUP { set; get; }
		public string PICKUPDETAILS { set; get; }
		public string DROPOFF { set; get; }
		public string DROPOFFDETAILS { set; get; }
		public string NAME { set; get; }
		public string PAX { set; get; }
		public string VEHICLE { set; get; }
		public string DRIVER { set; get; }
		public string AGENT { set; get; }
		public string AGENTREF { set; get; }
		public string PRICE { set; get; }
		public string REMARKS { set; get; }
		public string SUPPLIER { set; get; }
		public string STATUS { set; get; }
		public string VEHICLEPROVIDED { set; get; }
		public string VEHICLEREG { set; get; }
		/// <summary>
		/// A `Color`, not a string, because it feeds the status label's `BackgroundColorProperty`
		/// binding directly.
		/// </summary>
		public Color STATUSCOLOR { set; get; }
		public string DRIVERVEHICLE { set; get; }
		public string PAXPAX { set; get; }
		public string NETT { set; get; }
		public string DRIVERACCEPT { set; get; }
		public string ATTACHMENTS { set; get; }
		public string LOGO { set; get; }
	} //-- End class Booking
} //-- End namespace
