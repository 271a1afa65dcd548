// Starts GarveVo as the phone does: the launcher activity is created with a null Bundle, then started.
// Then a person uses the app by typing one line an action (see README.md); the phone prints what it shows.
// At the end of the input the person leaves the app: the activity is stopped, as the phone does.
using System;
using System.Globalization;
using Android.App;
using Xamarin.Forms;

var activity = new GarveVo.Droid.MainActivity();
var instrumentation = new Instrumentation();
instrumentation.CallActivityOnCreate(activity, null);
instrumentation.CallActivityOnStart(activity);

string line;
while ((line = Console.ReadLine()) != null)
{
	var words = line.Trim().Replace("\\n", "\n").Split(' ', 2);
	var text = words.Length > 1 ? words[1] : null;
	try
	{
		switch (words[0])
		{
			case "tap": Phone.Tap(text); break;
			case "type":
				var field = text.Split('=', 2);
				Phone.Type(field[0].Trim(), field[1].Trim());
				break;
			case "toggle":
				var toggle = Phone.Find<BindableObject>(text);
				Phone.Do(() =>
				{
					if (toggle is Switch s) s.IsToggled = !s.IsToggled;
					else ((SwitchCell)toggle).On = !((SwitchCell)toggle).On;
				});
				break;
			case "pick":
				var picker = Phone.Find<Picker>();
				Phone.Do(() => picker.SelectedIndex = picker.Items.IndexOf(text));
				break;
			case "slide":
				var slider = Phone.Find<Slider>();
				Phone.Do(() => slider.Value = double.Parse(text, CultureInfo.InvariantCulture));
				break;
			case "date": Phone.PickDate(DateTime.Parse(text, CultureInfo.InvariantCulture)); break;
			case "answer": Phone.Answer(text ?? ""); break;
			case "cancel": Phone.Answer(null); break;
			case "tab": Phone.ShowTab(text); break;
			case "refresh": Phone.PullToRefresh(Phone.Find<ListView>()); break;
			case "drag":
				var drag = text.Split(' ', 2);
				Phone.Drag(Phone.Find<View>(drag[1]), double.Parse(drag[0], CultureInfo.InvariantCulture));
				break;
			case "back": Phone.Back(); break;
			default: Console.WriteLine("actions: tap TEXT | type FIELD = TEXT | toggle TEXT | pick ITEM | slide N | date 14-Mar-2026 | answer TEXT | cancel | tab TITLE | refresh | drag DY TEXT | back"); break;
		}
	}
	catch (InvalidOperationException e)
	{
		Console.WriteLine(e.Message);
	}
}
instrumentation.CallActivityOnStop(activity);
