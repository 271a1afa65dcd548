/*
 * Registers an Android implementation of the clipboard contract for Xamarin.Forms dependency
 * lookup, and puts the given text on the system clipboard.
 */
using Android.Content;
using Xamarin.Forms;

[assembly: Dependency(typeof(GarveVo.Droid.ClipboardService))]
namespace GarveVo.Droid
{
	public class ClipboardService : IClipboardService
	{
		public void CopyToClipboard(string text)
		{
			var clipboardManager = (ClipboardManager)Android.App.Application.Context.GetSystemService(Context.ClipboardService);
			clipboardManager.Text = text;
		}
	}
}
