// Stand-in for the phone's screen and the person who holds it (not part of Xamarin.Forms). The launcher and the tests
// act through it: tap, type, pick, answer, drag, go back. It runs the app on one main thread, as a phone does, and
// writes a line for each screen that appears, each alert, toast, prompt, text message and opened URI.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public static class Phone
	{
		static MainThread mainThread = new MainThread();
		static TaskCompletionSource<string> question;
		static string lastScreen;

		public static readonly string PropertyStore = Path.Combine(AppContext.BaseDirectory, "PropertyStore.forms");
		public static readonly List<string> Log = new List<string>();

		// The page on top, down to the shown tab.
		public static Page Screen
		{
			get
			{
				var page = Application.Current?.MainPage;
				if (page is NavigationPage navigation)
					page = navigation.CurrentPage;
				return page is TabbedPage tabs ? tabs.CurrentPage : page;
			}
		}

		// A new phone: nothing saved, nothing shown.
		public static void Reset()
		{
			File.Delete(PropertyStore);
			Log.Clear();
			mainThread = new MainThread();
			question = null;
			lastScreen = null;
			Application.Current = null;
			VisualElement.focused = null;
		}

		// Runs what the person does on the main thread, then waits until the app is idle or waits for the person.
		public static void Do(Action action) => mainThread.Run(action, () => question != null);

		// The first element of that kind on the screen that shows the text (any, without one).
		public static T Find<T>(string text = null) where T : BindableObject =>
			Visible(Screen).Select(path => path.Last()).OfType<T>().FirstOrDefault(element => text == null || Shows(element, text))
			?? throw new InvalidOperationException("Not on the screen: " + typeof(T).Name + " " + text);

		// A typed text matches a shown one without their leading and trailing spaces.
		static bool Shows(BindableObject element, string text) => element.Texts().Any(shown => shown?.Trim() == text.Trim());

		public static void Tap(BindableObject element) => Do(() =>
		{
			var path = Visible(Screen).First(p => p.Last() == element);
			if (element is Button button)
			{
				if (button.IsEnabled)
					button.SendClicked();
				return;
			}
			if (element is ToolbarItem item)
			{
				item.Activate();
				return;
			}
			for (var i = path.Count - 1; i > 0; i--)
			{
				var tap = (path[i] as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
				if (tap != null)
				{
					tap.Command.Execute(null);
					return;
				}
				if (path[i] is Cell cell)
				{
					cell.SendTapped();
					(path[i - 1] as ListView)?.SendItemTapped(cell.BindingContext);
					return;
				}
			}
		});

		public static void Tap(string text) => Tap(Find<BindableObject>(text));

		// Types into the first entry, entry cell or search bar on the screen that shows the field's text or placeholder.
		public static void Type(string field, string text) => Do(() =>
		{
			switch (Visible(Screen).Select(path => path.Last()).FirstOrDefault(e => e is Entry or EntryCell or SearchBar && Shows(e, field)))
			{
				case Entry entry: entry.Text = text; break;
				case EntryCell cell: cell.Text = text; break;
				case SearchBar bar: bar.Text = text; break;
				default: throw new InvalidOperationException("No field on the screen: " + field);
			}
		});

		// Chooses a date in the date dialog that a focused DatePicker opened, and closes the dialog.
		public static void PickDate(DateTime date) => Do(() =>
		{
			var picker = VisualElement.focused as DatePicker ?? throw new InvalidOperationException("No date dialog is open.");
			picker.Date = date;
			picker.Unfocus();
		});

		// Answers the open prompt or action sheet: a text or a button; null cancels a prompt.
		public static void Answer(string answer) => Do(() =>
		{
			var open = question ?? throw new InvalidOperationException("Nothing asks for an answer.");
			question = null;
			open.SetResult(answer);
		});

		// A finger moves on the view by totalY, reported on the way as a phone does: started, halfway, there, lifted.
		public static void Drag(View view, double totalY) => Do(() =>
		{
			var pan = view.GestureRecognizers.OfType<PanGestureRecognizer>().First();
			pan.Send(new PanUpdatedEventArgs(GestureStatus.Started, 0));
			pan.Send(new PanUpdatedEventArgs(GestureStatus.Running, totalY / 2));
			pan.Send(new PanUpdatedEventArgs(GestureStatus.Running, totalY));
			pan.Send(new PanUpdatedEventArgs(GestureStatus.Completed, 0));
		});

		public static void PullToRefresh(ListView list) => Do(() =>
		{
			if (list.IsPullToRefreshEnabled)
				list.BeginRefresh();
		});

		public static void ShowTab(string title) => Do(() =>
		{
			var tabs = (TabbedPage)((NavigationPage)Application.Current.MainPage).CurrentPage;
			tabs.CurrentPage = tabs.Children.First(page => page.Title == title);
		});

		public static void Back() => Do(((NavigationPage)Application.Current.MainPage).Back);

		internal static void Show(string line)
		{
			Log.Add(line);
			Console.WriteLine(line.Replace("\n", "\\n"));
		}

		internal static Task<string> Ask(string line)
		{
			Show(line);
			question = new TaskCompletionSource<string>();
			return question.Task;
		}

		internal static void ShowScreen()
		{
			var page = Screen;
			if (page == null)
				return;
			var tabs = ((Application.Current.MainPage as NavigationPage)?.CurrentPage as TabbedPage)?.Children.Select(tab => tab == page ? "[" + tab.Title + "]" : tab.Title);
			var texts = (tabs ?? Enumerable.Empty<string>()).Concat(Visible(page).SelectMany(path => path.Last().Texts())).Where(text => !string.IsNullOrEmpty(text));
			var loading = Acr.UserDialogs.UserDialogs.loading;
			var screen = "screen: " + page.Title + ": " + string.Join(" | ", texts) + (loading == null ? "" : " (" + loading + "...)");
			if (screen != lastScreen)
				Show(lastScreen = screen);
		}

		// Every visible element under the page, each with the elements that hold it.
		static IEnumerable<List<BindableObject>> Visible(BindableObject element)
		{
			if (element == null || element is VisualElement view && !view.IsVisible)
				yield break;
			yield return new List<BindableObject> { element };
			foreach (var part in element.Parts())
				foreach (var path in Visible(part))
				{
					path.Insert(0, element);
					yield return path;
				}
		}

		// The phone's main thread: runs the app's work and the continuations of its async methods.
		sealed class MainThread : SynchronizationContext
		{
			readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
			int running;

			public override void Post(SendOrPostCallback callback, object state) => work.Add(() => callback(state));
			public override void OperationStarted() => Interlocked.Increment(ref running);
			public override void OperationCompleted() => Interlocked.Decrement(ref running);

			public void Run(Action action, Func<bool> waitingForPerson)
			{
				if (Current == this)
				{
					action();
					return;
				}
				var outer = Current;
				SetSynchronizationContext(this);
				try
				{
					bool busy() => running > (waitingForPerson() ? 1 : 0);
					action();
					while (work.TryTake(out var next) || busy() && work.TryTake(out next, TimeSpan.FromSeconds(30)))
						next();
					if (busy())
						throw new TimeoutException("The app is still busy after 30 seconds.");
				}
				finally
				{
					SetSynchronizationContext(outer);
				}
				ShowScreen();
			}
		}
	}
}
