/*
 * Builds a list cell that shows one patient comment as a card, with every label bound by property
 * name to the cell's binding context. The card holds a header row with the comment type and an
 * edit icon, then a billing party line, the date and the comment text. The edit icon is visible
 * only while IsEditable is true. Tapping it hands the bound item to its view model, builds an edit
 * page from that view model and pushes the page modally on HamburgerMenu.mdp's navigation.
 */
using System;
using Xamarin.Forms;

using MineVik.MobileShared.Converters;
using MineVik.MobileShared.Views;
using MineVik.MineVik.Models;

namespace MineVik.MineVik
{
    public class PatientCommentCell: ViewCell
	{
		public PatientCommentCell()
        {
			Label commentTypeLabelView = new Label(){
				FontSize = 12,
				VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
			};
            commentTypeLabelView.SetBinding (Label.TextProperty, "CommentType");

            // EndAndExpand pushes the icon to the far end of the horizontal header row, away from
            // the comment type label.
            Image editImage = new Image(){
                Source = "ic_mode_edit.png",
                WidthRequest = 20,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            editImage.SetBinding(VisualElement.IsVisibleProperty, "IsEditable");
            var editTapGestureRecognizer = new TapGestureRecognizer();
            // Binding the parameter to "." gives it the whole binding context, so the handler
            // reads whichever item the cell shows at tap time.
            editTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            editTapGestureRecognizer.Tapped += async (sender, e) =>
            {
                var notificationModel = editTapGestureRecognizer.CommandParameter as PatientCommentItem;
                // The tapped item is recorded on its view model before the edit page is built from
                // that same view model.
                notificationModel.ViewModel.SelectedPatientCommentItem(notificationModel);

                var page = await BaseContentPage.BuildPage<EditPatientCommentPage>(notificationModel.ViewModel);
                await HamburgerMenu.mdp.Navigation.PushModalAsync(page);
            };
            editImage.GestureRecognizers.Add(editTapGestureRecognizer);

			StackLayout commentTypeStackLayout = new StackLayout(){
				Spacing = 0,
				Orientation = StackOrientation.Horizontal
            };
            commentTypeStackLayout.Children.Add(commentTypeLabelView);
            commentTypeStackLayout.Children.Add(editImage);

			Label billingPartyLabel = new Label()
            {
				FontSize = 12,
				VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            billingPartyLabel.SetBinding(Label.TextProperty, "BillingPartyOrPolicyName");
            NonEmptyStringBoolConverter nonEmptyStringBoolConverter = new NonEmptyStringBoolConverter();
            // Visibility is bound to the same property through the converter, so the label's
            // visibility follows whether the billing party or policy name is non-empty.
            Binding nonEmptyStringBoolBinding = new Binding("BillingPartyOrPolicyName", converter: nonEmptyStringBoolConverter);
            billingPartyLabel.SetBinding(Label.IsVisibleProperty, nonEmptyStringBoolBinding);

			Label dateLabel = new Label()
            {
				FontSize = 12,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
				VerticalTextAlignment = TextAlignment.Center
            };
            dateLabel.SetBinding(Label.TextProperty, "Date");

			Label commentLabel = new Label()
			{
				FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            commentLabel.SetBinding(Label.TextProperty, "Comment");

			StackLayout tileCellStackLayout = new StackLayout()
            {
                Spacing = 5,
                Padding = 15
            };

            tileCellStackLayout.Children.Add(commentTypeStackLayout);
            tileCellStackLayout.Children.Add(billingPartyLabel);
            tileCellStackLayout.Children.Add(dateLabel);
            tileCellStackLayout.Children.Add(commentLabel);

			// The side margins inset each card from the list edges, and the vertical margins space
			// the cards apart.
			Card commentTypeCard = new Card()
            {
                Margin = new Thickness(15, 5, 15, 5),
                Content = tileCellStackLayout
            };

			View = commentTypeCard;
		}
	}
}
