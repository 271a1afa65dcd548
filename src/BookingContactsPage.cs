/*
 * Builds a scrollable contacts page from a free-text remarks string. Each phone number written
 * inside parentheses becomes a white row with a Call button, a Text button and the number in grey.
 * All of the work happens in the constructor. The buttons pass the number to the device through
 * tel: and sms: URIs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;


namespace GarveVo
{
    
    public class BookingContactsPage : ContentPage
    {

        public BookingContactsPage(string remarks)
        {
            
            Title = "Contacts";
            var mainLayout = new StackLayout { Padding = new Thickness(0, 15, 0, 0) };

            // Splitting on '(' leaves each number at the start of a chunk, ended by ')'. For
            // "Driver (0412 345) Guide (099)" the chunks are "Driver ", "0412 345) Guide " and
            // "099)". Remarks must not be null.
            var remarkList = remarks.Split('(').ToList();
            // Empty chunks come from a leading '(' or from "(("; they hold no ')', so they would
            // get no row anyway.
            remarkList.RemoveAll(str => string.IsNullOrEmpty(str));

            foreach (string chunk in remarkList)
            {
                // Chunks without ')' are text outside any parentheses, such as "Driver " above,
                // and get no row.
                if (chunk.Contains(")"))
                {
                    int start = 0;
                    // Only the first ')' counts, so "0412 345) Guide " yields "0412 345" and the
                    // text after it is ignored.
                    int end = chunk.IndexOf(")");
                    var tel = chunk.Substring(start, end - start);
                    var callButton = new Button
                    {
                        Text = "Call",
                        TextColor = Color.White,
                        BackgroundColor = Color.FromHex("#cc4c00"),
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = 80
                    };
                    // tel is declared inside the loop, so each row's buttons capture their own
                    // number.
                    callButton.Clicked += (sender, e) => { Device.OpenUri(new Uri("tel:" + tel)); };
                    var textButton = new Button
                    {
                        Text = "Text",
                        TextColor = Color.White,
                        BackgroundColor = Color.FromHex("#ccb200"),
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = 80
                    };
                    textButton.Clicked += (sender, e) => { Device.OpenUri(new Uri("sms:" + tel)); };
                    var phoneStack = new StackLayout
                    {
                        Padding = new Thickness(10, 10),
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 40,
                        BackgroundColor = Color.White,

                        Children =
                        {
                        callButton,
                            textButton,
                            new Label
                            {
                                Text=tel,
                                TextColor =Color.Gray,
                                FontSize = 12,
                                VerticalOptions =LayoutOptions.Center
                            }
                        }
                    };
                    mainLayout.Children.Add(phoneStack);
                }
                
            }
            // The ScrollView keeps every row reachable when there are more numbers than fit on the
            // screen.
            var scrollView = new ScrollView
            {
                Content = mainLayout
            };
            Content = scrollView;
        }

    }
}
