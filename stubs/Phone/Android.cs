// Stand-in for the Android host (Mono.Android and Xamarin.Forms.Platform.Android are not on these machines):
// the lifecycle that the phone runs on the launcher activity (create, start, stop), Forms.Init, LoadApplication
// and the phone's clipboard.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;

namespace Android.OS
{
	public class Bundle
	{
	}
}

namespace Android.Content
{
	public class Context
	{
		public const string ClipboardService = "clipboard";
		static readonly ClipboardManager clipboard = new ClipboardManager();

		/// <summary>
		/// Only the clipboard name gives a service here, one ClipboardManager shared by every
		/// Context; Android also serves its other system services.
		/// </summary>
		public object GetSystemService(string name) => name == ClipboardService ? clipboard : null;
	}

	public class ClipboardManager
	{
		public string Text { get; set; }
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Activity : Context
	{
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnStop() { }
		internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
		internal void PerformStart() => OnStart();
		internal void PerformStop() => OnStop();
	}

	public class Application : Context
	{
		public static Context Context { get; } = new Application();
	}

	// What the phone does to an activity, on its main thread.
	public class Instrumentation
	{
		public void CallActivityOnCreate(Activity activity, Bundle icicle) => Phone.Do(() => activity.PerformCreate(icicle));
		public void CallActivityOnStart(Activity activity) => Phone.Do(activity.PerformStart);
		public void CallActivityOnStop(Activity activity) => Phone.Do(activity.PerformStop);
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsApplicationActivity : global::Android.App.Activity
	{
		Xamarin.Forms.Application application;

		/// <summary>
		/// Only keeps the application for start and stop; Xamarin.Forms also shows its main page on
		/// the activity.
		/// </summary>
		protected void LoadApplication(Xamarin.Forms.Application application) => this.application = application;

		protected override void OnStart()
		{
			base.OnStart();
			application.SendStart();
		}

		protected override void OnStop()
		{
			base.OnStop();
			application.SendSleep();
		}
	}
}

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static void Init(Context activity, Bundle bundle) { }
	}
}
