using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Android.App;
using BookingServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarveVo.Tests
{
	// Each test starts on a new phone, beside a new booking service that holds the seed records.
	public abstract class AppTest : IDisposable
	{
		protected static readonly DateTime Day1 = new DateTime(2026, 3, 14);
		protected static readonly DateTime Day2 = new DateTime(2026, 3, 15);
		protected readonly Store Store;
		readonly WebApplication service;
		WebApplication failing;
		/// <summary>
		/// Static so that Leave stops the activity the last Start created. Leave before any Start
		/// has no activity to stop.
		/// </summary>
		static GarveVo.Droid.MainActivity activity;

		protected AppTest()
		{
			Phone.Reset();
			// Port 0 lets the system pick a free port. The service's Urls hold the bound port only
			// after it starts.
			service = BookingService.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning" });
			service.StartAsync().GetAwaiter().GetResult();
			// The default proxy sends the app's requests to this service, whatever host they name.
			Online();
			Store = service.Services.GetRequiredService<Store>();
		}

		public void Dispose()
		{
			service.DisposeAsync().AsTask().GetAwaiter().GetResult();
			// failing is null unless ServerFails ran.
			failing?.DisposeAsync().AsTask().GetAwaiter().GetResult();
		}

		// The network goes down: nothing answers at the proxy's address. Online() brings the service back.
		protected static void Offline()
		{
			// A listener on port 0 takes a free port. Stopping it leaves the port closed, so
			// connections to it are refused.
			var closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port);
			closed.Stop();
		}

		protected void Online() => HttpClient.DefaultProxy = new WebProxy(service.Urls.First());

		// The service fails: every request gets an error status and an HTML page.
		protected void ServerFails()
		{
			failing = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning" });
			// The fallback answers every path with 503 and HTML, so neither the status nor the
			// body can be used.
			failing.MapFallback(() => Results.Content("<html><body>503 Service Unavailable</body></html>", "text/html", null, 503));
			failing.StartAsync().GetAwaiter().GetResult();
			HttpClient.DefaultProxy = new WebProxy(failing.Urls.First());
		}

		// What the phone does when the app's icon is touched.
		protected static void Start()
		{
			activity = new GarveVo.Droid.MainActivity();
			var phone = new Instrumentation();
			// A null bundle makes this a cold start with no saved instance state.
			phone.CallActivityOnCreate(activity, null);
			phone.CallActivityOnStart(activity);
		}

		// What the phone does when the app is left.
		protected static void Leave() => new Instrumentation().CallActivityOnStop(activity);

		protected static void LogIn(string email, string code)
		{
			// Expects the guest home page, where Partner leads to Login.
			Start();
			Phone.Tap("Partner");
			Phone.Type("e-mail", email);
			Phone.Type("Access code", code);
			Phone.Tap("Login");
		}

		// From the guest home page, the Sign Up page with all fields but the company filled in.
		protected static void FillSignUp()
		{
			Start();
			Phone.Tap("Partner");
			Phone.Tap("Sign Up");
			Phone.Type("First name", "Rita");
			Phone.Type("Surname", "Kovacs");
			Phone.Type("E-mail", "rita@example.test");
			Phone.Type("Phone", "+44 7700900999");
		}

		// From the home page, the bookings or jobs of that day; then, optionally, one booking's details.
		protected static void OpenDay(string button, DateTime day, string booking = null)
		{
			Phone.Tap(button);
			// The date button shows today's date until a date is picked.
			Phone.Tap(DateTime.Now.ToString("dd-MMMM-yyyy"));
			Phone.PickDate(day);
			if (booking != null)
				Phone.Tap(booking);
		}

		/// <summary>
		/// Only an InvalidOperationException from Find counts as not shown. Any other error still
		/// fails the test.
		/// </summary>
		protected static bool Shown(string text)
		{
			try
			{
				Phone.Find<BindableObject>(text);
				return true;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
		}

		protected static string Title => Phone.Screen.Title;
		/// <summary>
		/// Throws when no screen has been logged yet.
		/// </summary>
		protected static string LastScreen => Phone.Log.Last(line => line.StartsWith("screen: "));
		protected static string Clipboard => ((Android.Content.ClipboardManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ClipboardService)).Text;
	}
}
