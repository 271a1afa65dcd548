// Stand-ins for Acr.UserDialogs and Plugin.Messaging (no registry here serves them): loading, alerts, toasts and
// text messages are shown on the phone's screen (Xamarin.Forms.Phone); a prompt waits for the person's answer.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
	public class UserDialogs
	{
		static UserDialogs instance;
		internal static string loading;

		public static UserDialogs Instance => instance ?? throw new InvalidOperationException("You must call UserDialogs.Init(Activity) from your first activity");

		public static void Init(Android.App.Activity activity) => instance = new UserDialogs();

		public void ShowLoading(string title) => loading = title;
		public void HideLoading() => loading = null;
		public void Alert(string message) => Phone.Show("alert: " + message);
		public void Toast(string message) => Phone.Show("toast: " + message);

		/// <summary>
		/// IsCancellable is ignored here: a null answer cancels any prompt, giving Ok false and the
		/// prompt's starting Text.
		/// </summary>
		public async Task<PromptResult> PromptAsync(PromptConfig config)
		{
			var text = await Phone.Ask("prompt: " + config.Title + " [" + config.Text + "]");
			return new PromptResult(text != null, text ?? config.Text);
		}
	}

	public class PromptConfig
	{
		public string Title { get; set; }
		public string Text { get; set; }
		public bool IsCancellable { get; set; }
	}

	public class PromptResult
	{
		public PromptResult(bool ok, string text)
		{
			Ok = ok;
			Text = text;
		}

		public bool Ok { get; }
		public string Text { get; }
	}
}

namespace Plugin.Messaging
{
	public class CrossMessaging
	{
		public static CrossMessaging Current { get; } = new CrossMessaging();
		public SmsTask SmsMessenger { get; } = new SmsTask();
	}

	public class SmsTask
	{
		/// <summary>
		/// Always true here, whatever the device can do.
		/// </summary>
		public bool CanSendSms => true;
		public void SendSms(string recipient, string message) => Phone.Show("sms to " + recipient + ": " + message);
	}
}
