/*
 * Builds the home screen: a background image filling the page, a logo in the top third and three
 * equal buttons across the bottom sixth. The account type chooses the labels and targets of two of
 * those buttons. "Admin", "Driver" and "Operator" get staff labels and open the booking list and
 * account page. Any other value, including "Guest", gets "My Trip" and "Partner", which open
 * client search and the login page. The contacts button behaves the same for every account type.
 */
using Xamarin.Forms;

namespace GarveVo
{
	public class MainPage : ContentPage
	{
		public MainPage(string user, string pass, string accountType)
		{
			Title = "Metro Cabs";

			var rLayout = new RelativeLayout();

			var image = new Image
			{
				Aspect = Aspect.AspectFill,
				Source = ImageSource.FromFile("cars.jpg")
			};

			var logo = new Image
			{
				Source = ImageSource.FromFile("logo.png"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Opacity = 0.85
			};

			var bookText = "My Trip";
			var contactsText = "Contacts";
			var partnerText = "Partner";

			// Comparisons are exact and case-sensitive, so "driver" keeps the default labels.
			if (accountType == "Admin")	
			{
				bookText = "Bookings";
				partnerText = "Account";
			}else if (accountType == "Driver")
			{
				bookText = "Jobs";
				partnerText = "Account";
			}
			else if (accountType == "Operator")
			{
				bookText = "Bookings";
				partnerText = "Account";
			}

			var book = new Button
			{
				Text = bookText,
				BackgroundColor = Color.FromHex("#0080cc"),
				TextColor = Color.White,
                Opacity = 0.7
			};
			book.CornerRadius = 0;

            var contacts = new Button
            {
                Text = contactsText,
                BackgroundColor = Color.FromHex("#cc0080"),
                TextColor = Color.White,
                Opacity = 0.7
            };
			contacts.CornerRadius = 0;
            var partner = new Button
            {
				Text = partnerText,
				BackgroundColor = Color.FromHex("#cc8c00"),
				TextColor = Color.White,
				Opacity = 0.7
            };
			partner.CornerRadius = 0;
            book.Clicked += (sender, e) =>
            {
				// This three-type test also appears in the partner handler and, as separate
				// branches, in the label selection above; a new account type must be added in all
				// three places to stay consistent.
				if (accountType == "Admin" || accountType == "Driver" || accountType == "Operator")
				{
					Navigation.PushAsync(new BookingListPage("DateMode", ""));
				}else{
					Navigation.PushAsync(new ClientSearchPage());
				}
			};
            contacts.Clicked += (sender, e) =>
            {
				Navigation.PushAsync(new ContactsPage());
            };
            partner.Clicked += (sender, e) =>
            {
				if(accountType == "Admin" || accountType == "Driver" || accountType == "Operator")
				{
					Navigation.PushAsync(new AccountPage());
				}else{
					// LoginPage is pushed on this stack; a successful login replaces the root
					// page, so this stack is then discarded.
					Navigation.PushAsync(new LoginPage());
				}
            };


			rLayout.Children.Add(
				image,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height));

			// The logo sits at x = W/12 with width W/1.2, so on a 360-wide page it spans 30 to
			// 330, leaving equal 30-unit margins.
			rLayout.Children.Add(
				logo,
				Constraint.RelativeToParent((parent) => parent.Width / 12),
                Constraint.Constant(5),
				Constraint.RelativeToParent((parent) => (parent.Width / 1.2)),
				Constraint.RelativeToParent((parent) => (parent.Height / 3)));

			// All three buttons sit at y = H - H/6 with height H/6; on a 600-high page they fill
			// 500 to 600.
			rLayout.Children.Add(
				book,
                Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => (parent.Height-(parent.Height/6))),
				Constraint.RelativeToParent((parent) => (parent.Width/3)),
				Constraint.RelativeToParent((parent) => (parent.Height/6)));

			rLayout.Children.Add(
                contacts,
                Constraint.RelativeToParent((parent) => parent.Width / 3),
                Constraint.RelativeToParent((parent) => (parent.Height - (parent.Height / 6))),
                Constraint.RelativeToParent((parent) => (parent.Width / 3)),
                Constraint.RelativeToParent((parent) => (parent.Height / 6)));

			// The x positions 0, W/3 and W - W/3, each with width W/3, tile the full width with no
			// gap or overlap.
			rLayout.Children.Add(
                partner,
                Constraint.RelativeToParent((parent) => (parent.Width-(parent.Width/3))),
                Constraint.RelativeToParent((parent) => (parent.Height - (parent.Height / 6))),
                Constraint.RelativeToParent((parent) => (parent.Width / 3)),
                Constraint.RelativeToParent((parent) => (parent.Height / 6)));

			Content = rLayout;
		}
	}
}
