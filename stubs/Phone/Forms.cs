// Stand-in for Xamarin.Forms (no registry here serves it), with the members that GarveVo's pages call.
// Nothing is drawn. What works for real: navigation stacks and OnAppearing, Application.MainPage, tabs, Properties
// kept in a file, bindings to the BindingContext, ListView cells from ItemTemplate, change events, Color.FromHex.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public sealed class BindableProperty
	{
		internal readonly object DefaultValue;

		internal BindableProperty(object defaultValue = null) => DefaultValue = defaultValue;
	}

	public class BindableObject
	{
		readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
		readonly Dictionary<BindableProperty, string> bindings = new Dictionary<BindableProperty, string>();
		object bindingContext;

		public object BindingContext
		{
			get => bindingContext;
			set
			{
				bindingContext = value;
				foreach (var binding in bindings)
					Apply(binding.Key, binding.Value);
				// Every part gets the new context, even one that had its own, such as a ListView
				// row bound to its item; Xamarin.Forms passes it on only to children whose context
				// was not set on them.
				foreach (var part in Parts())
					part.BindingContext = value;
			}
		}

		public object GetValue(BindableProperty property) => values.TryGetValue(property, out var value) ? value : property.DefaultValue;

		/// <summary>
		/// Only stores the value: unlike Xamarin.Forms, no PropertyChanged is raised and no
		/// coercion runs.
		/// </summary>
		public void SetValue(BindableProperty property, object value) => values[property] = value;

		public void SetBinding(BindableProperty property, string path)
		{
			bindings[property] = path;
			Apply(property, path);
		}

		/// <summary>
		/// The path is read as one public property of the context, once when the binding is set and
		/// again whenever BindingContext changes; Xamarin.Forms also follows dotted paths and
		/// updates on INotifyPropertyChanged.
		/// </summary>
		void Apply(BindableProperty property, string path)
		{
			if (bindingContext != null)
				SetValue(property, bindingContext.GetType().GetProperty(path)?.GetValue(bindingContext));
		}

		// The elements inside this one, and the texts that a person sees on it.
		internal virtual IEnumerable<BindableObject> Parts() => Enumerable.Empty<BindableObject>();
		internal virtual IEnumerable<string> Texts() => Enumerable.Empty<string>();
	}

	public class Application : BindableObject
	{
		Page mainPage;
		IDictionary<string, object> properties;

		public Application() => Current = this;

		public static Application Current { get; set; }

		public Page MainPage
		{
			get => mainPage;
			set
			{
				mainPage = value;
				value.SendAppearing();
			}
		}

		/// <summary>
		/// Values read back from the file are always strings, whatever type they were saved with;
		/// Xamarin.Forms keeps their types.
		/// </summary>
		public IDictionary<string, object> Properties => properties ??= File.Exists(Phone.PropertyStore)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Phone.PropertyStore)).ToDictionary(p => p.Key, p => (object)p.Value)
			: new Dictionary<string, object>();

		public Task SavePropertiesAsync() => File.WriteAllTextAsync(Phone.PropertyStore, JsonSerializer.Serialize(Properties));

		protected virtual void OnStart() { }
		protected virtual void OnSleep() { }
		protected virtual void OnResume() { }
		internal void SendStart() => OnStart();

		// Leaving the app: it goes to sleep and its Properties are saved.
		internal async void SendSleep()
		{
			OnSleep();
			await SavePropertiesAsync();
		}
	}

	public interface INavigation
	{
		Task PushAsync(Page page);
		Task PushModalAsync(Page page);
		Task<Page> PopModalAsync();
		void RemovePage(Page page);
	}

	public class VisualElement : BindableObject
	{
		public static readonly BindableProperty BackgroundColorProperty = new BindableProperty(Color.Default);
		internal static VisualElement focused;

		public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
		public bool IsVisible { get; set; } = true;
		public bool IsEnabled { get; set; } = true;
		public double Opacity { get; set; } = 1;
		public double WidthRequest { get; set; } = -1;
		public double HeightRequest { get; set; } = -1;
		public double MinimumHeightRequest { get; set; } = -1;
		/// <summary>
		/// Width and Height stay 0 here, whereas Xamarin.Forms reports -1 until the first layout
		/// and the laid-out size after it.
		/// </summary>
		public double Width { get; }
		public double Height { get; }

		public event EventHandler<FocusEventArgs> Focused;
		public event EventHandler<FocusEventArgs> Unfocused;

		public bool Focus()
		{
			if (focused != this)
			{
				focused?.Unfocus();
				focused = this;
				Focused?.Invoke(this, new FocusEventArgs());
			}
			return true;
		}

		public void Unfocus()
		{
			if (focused != this)
				return;
			focused = null;
			Unfocused?.Invoke(this, new FocusEventArgs());
		}
	}

	public class Page : VisualElement
	{
		public string Title { get; set; }
		public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();
		/// <summary>
		/// Always the app's main NavigationPage, whichever page asks; it throws when MainPage is no
		/// NavigationPage, even before PushModalAsync, which Xamarin.Forms allows without one.
		/// </summary>
		public INavigation Navigation => Application.Current.MainPage as NavigationPage ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

		/// <summary>
		/// Completes at once after printing, while in Xamarin.Forms the task ends only when the
		/// alert is dismissed.
		/// </summary>
		public Task DisplayAlert(string title, string message, string cancel)
		{
			Phone.Show("alert: " + title + ": " + message);
			return Task.CompletedTask;
		}

		/// <summary>
		/// The destruction button is left out of the choices, unlike Xamarin.Forms, which shows it.
		/// </summary>
		public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) =>
			Phone.Ask("choose: " + title + " " + string.Join(" | ", buttons.Append(cancel)));

		protected virtual void OnAppearing() { }
		internal virtual void SendAppearing() => OnAppearing();
		internal override IEnumerable<BindableObject> Parts() => ToolbarItems;
	}

	public class ContentPage : Page
	{
		public View Content { get; set; }

		internal override IEnumerable<BindableObject> Parts() => base.Parts().Append(Content);
	}

	public class TabbedPage : Page
	{
		Page currentPage;

		public IList<Page> Children { get; } = new List<Page>();

		public Page CurrentPage
		{
			get => currentPage ?? Children.FirstOrDefault();
			set
			{
				currentPage = value;
				value.SendAppearing();
			}
		}

		internal override void SendAppearing()
		{
			OnAppearing();
			CurrentPage?.SendAppearing();
		}
	}

	public class NavigationPage : Page, INavigation
	{
		readonly List<Page> stack = new List<Page>();
		readonly List<Page> modals = new List<Page>();

		public NavigationPage(Page root) => stack.Add(root);

		public Color BarBackgroundColor { get; set; }
		public Color BarTextColor { get; set; }
		internal Page CurrentPage => modals.LastOrDefault() ?? stack.Last();

		public Task PushAsync(Page page)
		{
			stack.Add(page);
			return Show(page);
		}

		public Task PushModalAsync(Page page)
		{
			modals.Add(page);
			return Show(page);
		}

		public Task<Page> PopModalAsync()
		{
			var page = modals.Last();
			modals.Remove(page);
			Show(CurrentPage);
			return Task.FromResult(page);
		}

		public void RemovePage(Page page) => stack.Remove(page);

		// The phone's back button.
		internal void Back()
		{
			// With only the root page left nothing happens, where Android would leave the app.
			if (modals.Count > 0)
				modals.RemoveAt(modals.Count - 1);
			else if (stack.Count > 1)
				stack.RemoveAt(stack.Count - 1);
			else
				return;
			Show(CurrentPage);
		}

		internal override void SendAppearing() => CurrentPage.SendAppearing();

		/// <summary>
		/// Pages that get covered or removed get no OnDisappearing here, as Xamarin.Forms would
		/// call.
		/// </summary>
		Task Show(Page page)
		{
			if (Application.Current.MainPage == this)
				page.SendAppearing();
			return Task.CompletedTask;
		}
	}

	public class View : VisualElement
	{
		public LayoutOptions HorizontalOptions { get; set; }
		public LayoutOptions VerticalOptions { get; set; }
		public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
	}

	public class Layout<TChildren> : View where TChildren : List<View>, new()
	{
		public TChildren Children { get; } = new TChildren();
		public Thickness Padding { get; set; }

		internal override IEnumerable<BindableObject> Parts() => Children;
	}

	public class StackLayout : Layout<List<View>>
	{
		public StackOrientation Orientation { get; set; }
		public double Spacing { get; set; }
	}

	public class Grid : Layout<Grid.GridChildren>
	{
		public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
		public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

		public static void SetRowSpan(BindableObject view, int value) { }

		public class GridChildren : List<View>
		{
			/// <summary>
			/// Column and row are dropped: children keep only their order.
			/// </summary>
			public void Add(View view, int left, int top) => base.Add(view);
		}
	}

	public class RelativeLayout : Layout<RelativeLayout.RelativeChildren>
	{
		public class RelativeChildren : List<View>
		{
			public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null) => base.Add(view);
		}
	}

	public class ScrollView : View
	{
		public View Content { get; set; }

		internal override IEnumerable<BindableObject> Parts() => new[] { Content };
	}

	public class Label : View
	{
		public static readonly BindableProperty TextProperty = new BindableProperty();

		public string Text { get => GetValue(TextProperty)?.ToString(); set => SetValue(TextProperty, value); }
		public Color TextColor { get; set; }
		public double FontSize { get; set; }
		public FontAttributes FontAttributes { get; set; }
		public TextAlignment HorizontalTextAlignment { get; set; }
		public TextAlignment VerticalTextAlignment { get; set; }
		public LineBreakMode LineBreakMode { get; set; }

		internal override IEnumerable<string> Texts() => new[] { Text };
	}

	public class Button : View
	{
		public string Text { get; set; }
		public Color TextColor { get; set; }
		public Color BorderColor { get; set; }
		public int CornerRadius { get; set; }
		public double FontSize { get; set; }
		public FileImageSource Image { get; set; }
		public Thickness Padding { get; set; }

		public event EventHandler Clicked;

		internal void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
		internal override IEnumerable<string> Texts() => new[] { Text };
	}

	public class Image : View
	{
		public ImageSource Source { get; set; }
		public Aspect Aspect { get; set; }
	}

	public class BoxView : View
	{
		public Color Color { get; set; }
	}

	public class Entry : View
	{
		public string Text { get; set; }
		public string Placeholder { get; set; }
		public Color PlaceholderColor { get; set; }
		public Keyboard Keyboard { get; set; }
		public bool IsPassword { get; set; }
		public TextAlignment HorizontalTextAlignment { get; set; }

		internal override IEnumerable<string> Texts() => new[] { Placeholder, Text };
	}

	public class SearchBar : View
	{
		string text;

		public string Placeholder { get; set; }

		public string Text
		{
			get => text;
			set
			{
				if (text == value)
					return;
				text = value;
				TextChanged?.Invoke(this, new TextChangedEventArgs());
			}
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;
		// the keyboard's search key is never pressed here: typing filters already
		public event EventHandler SearchButtonPressed { add { } remove { } }

		internal override IEnumerable<string> Texts() => new[] { Placeholder, Text };
	}

	public class Switch : View
	{
		bool isToggled;

		public bool IsToggled
		{
			get => isToggled;
			set
			{
				if (isToggled == value)
					return;
				isToggled = value;
				Toggled?.Invoke(this, new ToggledEventArgs(value));
			}
		}

		public event EventHandler<ToggledEventArgs> Toggled;

		internal override IEnumerable<string> Texts() => new[] { isToggled ? "[on]" : "[off]" };
	}

	public class Slider : View
	{
		double value;

		public double Minimum { get; set; }
		public double Maximum { get; set; } = 1;

		public double Value
		{
			get => value;
			// Not clamped to Minimum..Maximum, unlike Xamarin.Forms, which coerces it into that
			// range.
			set
			{
				if (this.value == value)
					return;
				this.value = value;
				ValueChanged?.Invoke(this, new ValueChangedEventArgs(value));
			}
		}

		public event EventHandler<ValueChangedEventArgs> ValueChanged;
	}

	public class Picker : View
	{
		int selectedIndex = -1;

		public string Title { get; set; }
		public IList<string> Items { get; } = new List<string>();

		public int SelectedIndex
		{
			get => selectedIndex;
			// Any index is stored; Xamarin.Forms coerces it into -1 to Items.Count - 1.
			set
			{
				if (selectedIndex == value)
					return;
				selectedIndex = value;
				SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler SelectedIndexChanged;

		internal override IEnumerable<string> Texts() => new[] { selectedIndex < 0 ? Title : Items[selectedIndex] };
	}

	public class DatePicker : View
	{
		DateTime date = DateTime.Today;

		public string Format { get; set; }

		public DateTime Date
		{
			get => date;
			set
			{
				if (date == value.Date)
					return;
				date = value.Date;
				DateSelected?.Invoke(this, new DateChangedEventArgs(date));
			}
		}

		public event EventHandler<DateChangedEventArgs> DateSelected;
	}

	public class ListView : View
	{
		IEnumerable itemsSource;
		List<Cell> rows = new List<Cell>();

		public int RowHeight { get; set; }
		public DataTemplate ItemTemplate { get; set; }
		public bool IsPullToRefreshEnabled { get; set; }
		public bool IsRefreshing { get; set; }

		public IEnumerable ItemsSource
		{
			get => itemsSource;
			// Rows are built once, from ItemTemplate, which must already be set, and a null source
			// throws; Xamarin.Forms accepts null and follows INotifyCollectionChanged, so here
			// changes to the collection show only when ItemsSource is set again.
			set
			{
				itemsSource = value;
				rows = value.Cast<object>().Select(item =>
				{
					var cell = (Cell)ItemTemplate.CreateContent();
					cell.BindingContext = item;
					return cell;
				}).ToList();
			}
		}

		public event EventHandler<ItemTappedEventArgs> ItemTapped;
		public event EventHandler Refreshing;

		public void BeginRefresh()
		{
			IsRefreshing = true;
			Refreshing?.Invoke(this, EventArgs.Empty);
		}

		public void EndRefresh() => IsRefreshing = false;

		internal void SendItemTapped(object item) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
		internal override IEnumerable<BindableObject> Parts() => rows;
	}

	public class TableView : View
	{
		public TableRoot Root { get; set; }
		public TableIntent Intent { get; set; }
		public int RowHeight { get; set; }

		internal override IEnumerable<BindableObject> Parts() => Root.SelectMany(section => section);
	}

	public class TableRoot : List<TableSection>
	{
	}

	public class TableSection : List<Cell>
	{
		public TableSection(string title = null) => Title = title;

		public string Title { get; }
	}

	public class Cell : BindableObject
	{
		public event EventHandler Tapped;

		internal void SendTapped() => Tapped?.Invoke(this, EventArgs.Empty);
	}

	public class TextCell : Cell
	{
		public static readonly BindableProperty TextProperty = new BindableProperty();

		public string Text { get => GetValue(TextProperty)?.ToString(); set => SetValue(TextProperty, value); }
		public string Detail { get; set; }

		internal override IEnumerable<string> Texts() => new[] { Text, Detail };
	}

	public class ImageCell : TextCell
	{
		public static readonly BindableProperty ImageSourceProperty = new BindableProperty();
	}

	public class EntryCell : Cell
	{
		public string Label { get; set; }
		public Color LabelColor { get; set; }
		public string Placeholder { get; set; }
		public string Text { get; set; }
		public Keyboard Keyboard { get; set; }
		public TextAlignment HorizontalTextAlignment { get; set; }

		internal override IEnumerable<string> Texts() => new[] { Placeholder, Text };
	}

	public class SwitchCell : Cell
	{
		public string Text { get; set; }
		/// <summary>
		/// A plain property: changing it raises no OnChanged event, unlike Xamarin.Forms.
		/// </summary>
		public bool On { get; set; }

		internal override IEnumerable<string> Texts() => new[] { Text, On ? "[on]" : "[off]" };
	}

	public class ViewCell : Cell
	{
		public View View { get; set; }

		internal override IEnumerable<BindableObject> Parts() => new[] { View };
	}

	public class DataTemplate
	{
		readonly Type type;
		readonly List<Action<BindableObject>> setters = new List<Action<BindableObject>>();

		public DataTemplate(Type type) => this.type = type;

		public void SetBinding(BindableProperty property, string path) => setters.Add(content => content.SetBinding(property, path));
		public void SetValue(BindableProperty property, object value) => setters.Add(content => content.SetValue(property, value));

		public object CreateContent()
		{
			var content = (BindableObject)Activator.CreateInstance(type);
			setters.ForEach(set => set(content));
			return content;
		}
	}

	public class ToolbarItem : BindableObject
	{
		public string Text { get; set; }
		public FileImageSource Icon { get; set; }
		public ToolbarItemOrder Order { get; set; }
		public ICommand Command { get; set; }

		public event EventHandler Clicked;

		internal void Activate()
		{
			Clicked?.Invoke(this, EventArgs.Empty);
			Command?.Execute(null);
		}

		internal override IEnumerable<string> Texts() => new[] { Text ?? Icon?.File };
	}

	public interface IGestureRecognizer
	{
	}

	public class TapGestureRecognizer : IGestureRecognizer
	{
		public ICommand Command { get; set; }
	}

	public class PanGestureRecognizer : IGestureRecognizer
	{
		public event EventHandler<PanUpdatedEventArgs> PanUpdated;

		internal void Send(PanUpdatedEventArgs e) => PanUpdated?.Invoke(this, e);
	}

	public class Command : ICommand
	{
		readonly Action execute;

		public Command(Action execute) => this.execute = execute;

		event EventHandler ICommand.CanExecuteChanged { add { } remove { } }
		public bool CanExecute(object parameter) => true;
		public void Execute(object parameter) => execute();
	}

	public abstract class ImageSource
	{
		public static ImageSource FromFile(string file) => new FileImageSource { File = file };
		public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };

		public static implicit operator ImageSource(string source) =>
			Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
	}

	public sealed class FileImageSource : ImageSource
	{
		public string File { get; set; }

		public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };
	}

	public sealed class UriImageSource : ImageSource
	{
		public Uri Uri { get; set; }
	}

	public static class Device
	{
		/// <summary>
		/// Only prints the address; nothing is opened.
		/// </summary>
		public static void OpenUri(Uri uri) => Phone.Show("open: " + uri.AbsoluteUri);
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class DependencyAttribute : Attribute
	{
		public DependencyAttribute(Type implementor) => Implementor = implementor;

		public Type Implementor { get; }
	}

	public static class DependencyService
	{
		/// <summary>
		/// A new instance on each call, whereas Xamarin.Forms by default hands back one shared
		/// instance.
		/// </summary>
		public static T Get<T>() where T : class => AppDomain.CurrentDomain.GetAssemblies()
			.SelectMany(assembly => assembly.GetCustomAttributes(typeof(DependencyAttribute), false).Cast<DependencyAttribute>())
			.Where(dependency => typeof(T).IsAssignableFrom(dependency.Implementor))
			.Select(dependency => (T)Activator.CreateInstance(dependency.Implementor)).FirstOrDefault();
	}

	public sealed class Constraint
	{
		public static Constraint Constant(double size) => new Constraint();
		public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) => new Constraint();
	}

	public sealed class Keyboard
	{
		public static readonly Keyboard Email = new Keyboard(), Numeric = new Keyboard(), Telephone = new Keyboard();
	}

	public readonly record struct Color(double R, double G, double B, double A = 1)
	{
		public static readonly Color Default = new Color(-1, -1, -1, -1);
		public static readonly Color White = new Color(1, 1, 1), Black = new Color(0, 0, 0), Gray = new Color(.5, .5, .5), Red = new Color(1, 0, 0);
		public static readonly Color Accent = FromHex("#3498db");

		/// <summary>
		/// Alpha is always 1 and short forms are not widened, unlike Xamarin.Forms: "#80FF0000"
		/// gives opaque red, and "#F00" gives red 0, green 15/255, blue 0.
		/// </summary>
		public static Color FromHex(string hex)
		{
			var rgb = Convert.ToUInt32(hex.TrimStart('#'), 16);
			return new Color((rgb >> 16 & 255) / 255.0, (rgb >> 8 & 255) / 255.0, (rgb & 255) / 255.0);
		}
	}

	public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
	{
		public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
		public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
	}

	public readonly record struct GridLength(double Value, GridUnitType GridUnitType)
	{
		public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
	}

	public class RowDefinition
	{
		public GridLength Height { get; set; }
	}

	public class ColumnDefinition
	{
		public GridLength Width { get; set; }
	}

	public enum LayoutOptions { Start, Center, End, Fill, StartAndExpand, CenterAndExpand, EndAndExpand, FillAndExpand }
	public enum Aspect { AspectFit, AspectFill }
	public enum TextAlignment { Start, Center, End }
	public enum FontAttributes { None, Bold }
	public enum LineBreakMode { WordWrap, TailTruncation }
	public enum StackOrientation { Vertical, Horizontal }
	public enum ToolbarItemOrder { Default, Primary, Secondary }
	public enum TableIntent { Menu, Settings, Form }
	public enum GridUnitType { Absolute, Star, Auto }

	public class FocusEventArgs : EventArgs
	{
	}

	public class TextChangedEventArgs : EventArgs
	{
	}

	public class ToggledEventArgs : EventArgs
	{
		public ToggledEventArgs(bool value) => Value = value;

		public bool Value { get; }
	}

	public class ValueChangedEventArgs : EventArgs
	{
		public ValueChangedEventArgs(double newValue) => NewValue = newValue;

		public double NewValue { get; }
	}

	public class DateChangedEventArgs : EventArgs
	{
		public DateChangedEventArgs(DateTime newDate) => NewDate = newDate;

		public DateTime NewDate { get; }
	}

	public class ItemTappedEventArgs : EventArgs
	{
		public ItemTappedEventArgs(object item) => Item = item;

		public object Item { get; }
	}

	public enum GestureStatus
	{
		Started,
		Running,
		Completed
	}

	// TotalY is the distance from where the pan started; a pan ends with Completed at 0, as on Android.
	public class PanUpdatedEventArgs : EventArgs
	{
		public PanUpdatedEventArgs(GestureStatus type, double totalY)
		{
			StatusType = type;
			TotalY = totalY;
		}

		public GestureStatus StatusType { get; }
		public double TotalY { get; }
	}
}
