/*
 * Builds a horizontal row of three icon buttons for email, text message and phone call, all driven
 * by the inherited BindingContext. Each button's opacity is bound one-way to a view-model
 * property, and each click handler casts the BindingContext to BaseProfileViewModel, checks the
 * matching enabled flag and only then runs the matching command.
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using MineVik.Utility;
using MineVik.MineVik.ViewModels;
using MineVik.Data.Core.Ocean;

namespace MineVik.MineVik
{
	public class ContactButtons : ContentView
	{
		public ContactButtons ()
		{
			ExtendedButton btnEmail = new ExtendedButton {
				Image = "ic_mail.png",
				BackgroundColor = Color.Transparent,
				WidthRequest = 48,
				HeightRequest = 48,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			btnEmail.SetBinding (OpacityProperty, "EmailOpacity", BindingMode.OneWay);
			btnEmail.Clicked += (object sender, EventArgs e) => {
				// The cast happens at click time, so the BindingContext only has to be a
				// BaseProfileViewModel by the time a button is tapped, not when the view is built.
				BaseProfileViewModel vm = (BaseProfileViewModel)BindingContext;
				if(vm.EmailEnabled){
					vm.EmailCommand.Execute(sender);
				}
			};
			ExtendedButton btnSMS = new ExtendedButton {
				Image = "ic_textsms.png",
				BackgroundColor = Color.Transparent,
				WidthRequest = 48,
				HeightRequest = 48,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			btnSMS.SetBinding (OpacityProperty, "TextOpacity", BindingMode.OneWay);
			btnSMS.Clicked += (object sender, EventArgs e) => {
				BaseProfileViewModel vm = (BaseProfileViewModel)BindingContext;
				if(vm.TextEnabled){
					// The SMS command gets a null parameter, while email gets the button and call
					// gets the number.
					vm.SMSCommand.Execute(null);
				}
			};
			ExtendedButton btnCall = new ExtendedButton {
				Image = "ic_phone.png",
				BackgroundColor = Color.Transparent,
				WidthRequest = 48,
				HeightRequest = 48,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			btnCall.SetBinding (OpacityProperty, "CallOpacity", BindingMode.OneWay);
			btnCall.Clicked += (object sender, EventArgs e) => {
				BaseProfileViewModel vm = (BaseProfileViewModel)BindingContext;
				if(vm.CallEnabled){
					// The call command is given the view model's default phone number as its
					// parameter.
					vm.CallCommand.Execute(vm.DefaultPhoneNumber);
				}
			};

			StackLayout stack = new StackLayout {
				Spacing = 50,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding = new Thickness(0,0,0,5),
				Children = {
					btnEmail,
					btnSMS,
					btnCall
				}
			};


			Content = stack;
		}
	}
}
