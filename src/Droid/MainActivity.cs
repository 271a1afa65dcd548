/*
 * Starts the Android app: it initialises Xamarin.Forms, loads the shared App, then sets up the
 * user-dialogs library for this activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace GarveVo.Droid
{
	/// <summary>
	/// Handling these configuration changes itself keeps the activity from being recreated when the
	/// device rotates.
	/// </summary>
	[Activity (Label = "Northwind Tours", Icon = "@drawable/icon", ConfigurationChanges=ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class MainActivity : FormsApplicationActivity
	{
        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
            Xamarin.Forms.Forms.Init(this, bundle);
			LoadApplication(new App());
            Acr.UserDialogs.UserDialogs.Init(this);
        }
	}
}
