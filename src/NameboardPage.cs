/*
 * Shows a full-screen name board: a large bold name, with each '/' turned into a line break, and a
 * logo loaded from a web URL built from the logo name. Dragging vertically on the name resizes it.
 * A tap on the white background pops the modal stack to close the page.
 */
using System;

using Xamarin.Forms;
namespace GarveVo
{
	public class NameboardPage : ContentPage
	{
		public NameboardPage(string Name, string Logo)
		{
			var layout = new RelativeLayout();
			var nameDisplay =Name.Replace("/","\n");
			var logo = new Image
			{
				HorizontalOptions = LayoutOptions.Start,
				Source = ImageSource.FromUri(new Uri("http://book.tourbooking.example/logos/" + Logo + ".png"))
			};
			Label nameLbl = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Text = nameDisplay,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				FontSize = 60,
				HorizontalTextAlignment = TextAlignment.Center

			};
			PanGestureRecognizer resizer = new PanGestureRecognizer();
			// Holds the font size from the start of the current drag, so each new drag carries on
			// from the size the last one left.
			double startSize = nameLbl.FontSize;
			resizer.PanUpdated += (s, e) =>
			{
				// Dragging up makes TotalY negative and the text larger. From 60, a TotalY of -200
				// gives 60 + 10 = 70, and dragging down shrinks it.
				if (e.StatusType == GestureStatus.Started)
					startSize = nameLbl.FontSize;
				else if (e.StatusType == GestureStatus.Running)
					nameLbl.FontSize = startSize - e.TotalY / 20;
			};
			nameLbl.GestureRecognizers.Add(resizer);
			TapGestureRecognizer close = new TapGestureRecognizer
			{
				Command = new Command(() => Navigation.PopModalAsync())
			};
			var content = new StackLayout
			{
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children =
		  {
			 nameLbl
		  },
			};
			content.GestureRecognizers.Add(close);
			layout.Children.Add(
			content,
			xConstraint: Constraint.Constant(0),
			yConstraint: Constraint.Constant(0),
			widthConstraint: Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}),
			 heightConstraint: Constraint.RelativeToParent((parent) =>
			{
				return parent.Height;
			})
			);
			// The logo is added after the full-size content, so it is drawn on top. It is a square
			// sized from the page height: on a 700 by 700 page it is 200 by 200 at x = 100.
			layout.Children.Add(
			   logo,
			   xConstraint: Constraint.RelativeToParent((parent) =>
			   {
				   return parent.Width / 7;
			   }),
			   yConstraint: Constraint.Constant(0),
			   widthConstraint: Constraint.RelativeToParent((parent) =>
			   {
				   return parent.Height / 3.5;
			   }),
			heightConstraint: Constraint.RelativeToParent((parent) =>
			{
				return parent.Height / 3.5;
			})
			 );
			Content = layout;
		}
	}
}
