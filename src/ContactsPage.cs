/*
 * Builds the Contacts tabs from the account type read at construction. Admins get the drivers,
 * agents, guides and users lists, drivers get the drivers and users lists, and any other type gets
 * only the call page.
 */
using Xamarin.Forms;

namespace GarveVo
{
	public class ContactsPage : TabbedPage
	{
		string accountType = App.Current.Properties["accountType"] as string;

		public ContactsPage()
		{
			Title = "Contacts";

			// All five pages are created in every case; only the chosen ones become tabs.
			DriversListPage driversListPage = new DriversListPage();
			UsersListPage usersListPage = new UsersListPage();
			AgentsListPage agentsListPage = new AgentsListPage();
            GuidesListPage guidesListPage = new GuidesListPage();

            ContactsCallPage contactsCallPage = new ContactsCallPage();

            if (accountType == "Admin") {
				Children.Add(driversListPage);
				Children.Add(agentsListPage);
                Children.Add(guidesListPage);
                Children.Add(usersListPage);
			}
			else if (accountType == "Driver")
			{
				Children.Add(driversListPage);
				Children.Add(usersListPage);
			} else {
                Children.Add(contactsCallPage);

			}
		}

	}
}
