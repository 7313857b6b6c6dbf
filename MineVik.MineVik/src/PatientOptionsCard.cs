/*
 * Builds a card of tappable option rows for a patient profile, each row a styled label with an
 * arrow image beside it. Tapping a row opens a page through BaseContentPage.NavigateToPage,
 * passing IDs and names read from the view model at tap time. Most rows, and the separators
 * between them, are shown or hidden by bindings to license properties on the card's binding
 * context, which this class never sets itself. SetupLayout runs once from the constructor and
 * builds the whole visual tree.
 */
using Xamarin.Forms;

using MineVik.MobileShared;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	public class PatientOptionsCard : ContentView
	{
		private BaseContentPage _page;
		/// <summary>
		/// Read only inside the tap handlers, so EntityID, Patient.ID, ProfileMugshot.Name and
		/// IndexName take their values at the moment of the tap, not at construction.
		/// </summary>
		private PatientProfileViewModel _vm;

		public PatientOptionsCard(PatientProfileViewModel vm, BaseContentPage page)
		{
			_vm = vm;
			_page = page;

			// Builds every row and assigns Content; nothing here rebuilds the layout later.
			SetupLayout();
		}

		private void SetupLayout()
		{	
			// One style is shared by every row label. StartAndExpand lets the label take the
			// leftover width, which pushes the arrow image to the row's right edge.
			var labelStyle = new Style(typeof(Label))
			{
				Setters = 
				{
					new Setter { Property = Label.FontSizeProperty, Value = 16 },
					new Setter { Property = Label.TextColorProperty, Value = Color.Black },
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
					new Setter { Property = VerticalOptionsProperty, Value = LayoutOptions.Center },
					new Setter { Property = HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand },
				}
			};

			var lblAppts = new Label { Text = MineVik.Resources.Strings.op_appointments, Style = labelStyle };

			// Each row gets its own arrow Image rather than sharing one, because a Xamarin.Forms
			// view can have only one parent.
			var rightArrowMarker1 = new Image
			{
				Source = "profile_option.png",
				Opacity = .5,
				WidthRequest = 20,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};

			var lbAppts = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children =  
				{
					lblAppts,
					rightArrowMarker1
				}
			};
			// The path is resolved by name against the binding context when it is set. If that
			// context has no such property, the binding fails quietly and IsVisible keeps its
			// default of true.
			lbAppts.SetBinding(IsVisibleProperty, "AppointmentLicense");
			// The Command wraps a parameterless handler and has no can-execute check, so the tap
			// is always enabled while the row is visible.
			lbAppts.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnAppointmentsTapped) });

			var lblPartiesRels = new Label { Text = MineVik.Resources.Strings.op_bill_part_and_rels, Style = labelStyle };
			var rightArrowMarker2 = new Image
			{
				Source = "profile_option.png",
				Opacity = .5,
				WidthRequest = 20,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			var lbPartiesRels = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = 
				{
					  lblPartiesRels,
					  rightArrowMarker2
				}
			};
			// This row has no visibility binding, so it is always shown; the professionals and
			// references row and the superimpose row are the same.
			lbPartiesRels.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnBillingPartiesTapped) });

			var lblBalSumm = new Label { Text = MineVik.Resources.Strings.op_patient_balance_summary, Style = labelStyle };
			var rightArrowMarker3 = new Image
			{
				Source = "profile_option.png",
				Opacity = .5,
				WidthRequest = 20,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			var lbBalSumm = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = 
				{
					lblBalSumm,
					rightArrowMarker3
				}
			};
			lbBalSumm.SetBinding(IsVisibleProperty, "BalanceSummaryLicense");
			lbBalSumm.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnBalanceSummaryTapped) });

			var lblTreatCard = new Label { Text = MineVik.Resources.Strings.op_treatment_card, Style = labelStyle };
			var rightArrowMarker4 = new Image
			{
				Source = "profile_option.png",
				Opacity = .5,
				WidthRequest = 20,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			var lbTreatCard = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = 
				{
					lblTreatCard,
					rightArrowMarker4
				}
			};
			lbTreatCard.SetBinding(IsVisibleProperty, "TreatmentCardLicense");
			lbTreatCard.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnTreatmentCardTapped) });

			var lblProfAndRefs = new Label { Text = MineVik.Resources.Strings.op_prof_and_refs, Style = labelStyle };
			var rightArrowMarker5 = new Image
			{
				Source = "profile_option.png",
				Opacity = .5,
				WidthRequest = 20,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			var lbProfAndRefs = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = 
				{
					lblProfAndRefs,
					rightArrowMarker5
				}
			};
			lbProfAndRefs.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnProfsAndRefsTapped) });

			var lblDocs = new Label { Text = MineVik.Resources.Strings.op_documents, Style = labelStyle };
			var rightArrowMarker6 = new Image
			{
				Source = "profile_option.png",
				Opacity = .5,
				WidthRequest = 20,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			var lbDocs = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = 
				{
					lblDocs,
					rightArrowMarker6
				}
			};
			lbDocs.SetBinding(IsVisibleProperty, "DocumentsLicense");
			lbDocs.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnDocumentsTapped) });

			var lblQuest = new Label { Text = MineVik.Resources.Strings.op_super_questionnaire, Style = labelStyle };
			var rightArrowMarker7 = new Image
			{
				Source = "profile_option.png",
				Opacity = .5,
				WidthRequest = 20,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			var lbQuest = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = 
				{
					lblQuest,
					rightArrowMarker7
				}
			};
			lbQuest.SetBinding(IsVisibleProperty, "SQuestionnaireLicense");
			lbQuest.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnQuestionnaireTapped) });

			var lblAquariumShare = new Label { Text = MineVik.Resources.Strings.op_aquarium, Style = labelStyle };
			var rightArrowMarker8 = new Image
			{
				Source = "profile_option.png",
				Opacity = .5,
				WidthRequest = 20,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			var lbAquariumShare = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = 
				{
					lblAquariumShare,
					rightArrowMarker8
				}
			};
			lbAquariumShare.SetBinding(IsVisibleProperty, "AquariumShareLicense");
			lbAquariumShare.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnAquariumTapped) });

			// Each bound separator shares a license flag with one option row and hides along with
			// it; where each line actually sits is set by the order of the final stack.
			var sep1 = Utilities.Line();
			sep1.SetBinding(IsVisibleProperty, "AppointmentLicense");

			var sep2 = Utilities.Line();
			sep2.SetBinding(IsVisibleProperty, "BalanceSummaryLicense");

			var sep3 = Utilities.Line();
			sep3.SetBinding(IsVisibleProperty, "TreatmentCardLicense");

			var sep4 = Utilities.Line();
			sep4.SetBinding(IsVisibleProperty, "DocumentsLicense");

			var sep5 = Utilities.Line();
			sep5.SetBinding(IsVisibleProperty, "SQuestionnaireLicense");

			var sep7 = Utilities.Line();
			sep7.SetBinding(IsVisibleProperty, "AquariumShareLicense");

			var sep8 = Utilities.Line();
			sep8.SetBinding(IsVisibleProperty, "CommentsLicense");

			var lblSuperImpose = new Label { Text = MineVik.Resources.Strings.title_super_impose, Style = labelStyle };
			var rightArrowMarker10 = new Image
			{
				Source = "profile_option.png",
				Opacity = .5,
				WidthRequest = 20,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			var lbSuperImpose = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = 
				{
					lblSuperImpose,
					rightArrowMarker10
				}
			};
			lbSuperImpose.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnSuperImposeTapped) });

			var lblPatComments = new Label { Text = MineVik.Resources.Strings.lbl_comments, Style = labelStyle };
			var rightArrowMarker15 = new Image
			{
				Source = "profile_option.png",
				Opacity = .5,
				WidthRequest = 20,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			var lbPatComments = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = 
				{
					lblPatComments,
					rightArrowMarker15
				}
			};
			lbPatComments.SetBinding(IsVisibleProperty, "CommentsLicense");
			lbPatComments.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnCommentsTapped) });

			// The order of Children, not the order the rows were built above, is the order on
			// screen. The two unbound Utilities.Line() separators are always visible.
			var stack = new StackLayout
			{
				Spacing = 10,
				Padding = new Thickness(15, 10, 15, Device.OnPlatform(15, 20, 0)),
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = 
				{
					lbAppts,
					sep1,
					lbPartiesRels,
					Utilities.Line(),
					lbBalSumm,
					sep2,
					lbTreatCard,
					sep3,
					lbPatComments,
					sep8,
					lbProfAndRefs,
					sep5,
					lbQuest,
					sep7,
					lbAquariumShare,
					Utilities.Line(),
					lbSuperImpose,
					sep4,
					lbDocs
				}
			};

			// The finished stack becomes the Content of a Card with corner radius 0, which in turn
			// becomes this view's Content.
			Content = new Card { CornerRadius = 0, Content = stack };
		}

		void OnAppointmentsTapped()
		{
			// The card passes its own Navigation together with the target page type, and the
			// entity ID as the argument that page receives.
			BaseContentPage.NavigateToPage(Navigation, typeof(AppointmentsPage), _vm.EntityID);
		}

		void OnBillingPartiesTapped()
		{
			BaseContentPage.NavigateToPage(Navigation, typeof(BillingPartiesAndRelsPage), _vm.EntityID);
		}

		void OnBalanceSummaryTapped()
		{
			// Balance summary and documents also pass an entity type along with the entity ID.
			BaseContentPage.NavigateToPage(Navigation, typeof(BalanceSummaryPage), _vm.EntityID, DataModel.Core.enumEntityType.Patient);
		}

		void OnTreatmentCardTapped()
		{
			// ProfileMugshot must already be set when the row is tapped, since its Name is read
			// here and passed on with the ID.
			BaseContentPage.NavigateToPage(Navigation, typeof(TreatmentCardPage), _vm.EntityID, _vm.ProfileMugshot.Name);
		}

		void OnProfsAndRefsTapped()
		{
			BaseContentPage.NavigateToPage(Navigation, typeof(ProfsAndRefsPage), _vm.EntityID);
		}

		void OnDocumentsTapped()
		{
			// Passes the same Patient entity type as the balance summary row does.
			BaseContentPage.NavigateToPage(Navigation, typeof(DocumentsPage), _vm.EntityID, DataModel.Core.enumEntityType.Patient);
		}

		void OnQuestionnaireTapped()
		{
			// The view model's IndexName travels with the entity ID as a second argument.
			BaseContentPage.NavigateToPage(Navigation, typeof(QuestionnairePage), _vm.EntityID, _vm.IndexName);
		}

		void OnAquariumTapped()
		{
			// If the page directly beneath the current one is already an AquariumPage, the handler
			// pops back to it instead of pushing another. For example, with a stack of [Home,
			// AquariumPage, Profile], Count is 3 and index 1 is AquariumPage, so it pops. The
			// Count >= 2 test runs first so a one-page stack never reads index -1. PopAsync is
			// started and not awaited.
			if (Navigation.NavigationStack.Count >= 2 && Navigation.NavigationStack[Navigation.NavigationStack.Count - 2].GetType() == typeof(AquariumPage))
				Navigation.PopAsync();
			else
				BaseContentPage.NavigateToPage(Navigation, typeof(AquariumPage), _vm.Patient.ID);
		}

		void OnSuperImposeTapped()
		{
			// Takes the same arguments as the treatment card row, so ProfileMugshot must likewise
			// be set.
			BaseContentPage.NavigateToPage(Navigation, typeof(SuperImposePage), _vm.EntityID, _vm.ProfileMugshot.Name);
		}

		void OnCommentsTapped()
		{
			// Passes the patient's ID and the mugshot name, so ProfileMugshot must be set here
			// too.
			BaseContentPage.NavigateToPage(Navigation, typeof(PatientCommentsPage), _vm.Patient.ID, _vm.ProfileMugshot.Name);
		}
	}
}
