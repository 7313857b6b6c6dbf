using System;
using System.Collections.Generic;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Documents;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Converters;
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using NControl.Controls;

namespace MineVik.MineVik
{
    /// <summary>
    /// Page that browses one entity's documents folder by folder, with a breadcrumb bar above the
    /// list and a button for uploading media.
    /// </summary>
    public class DocumentsPage : BaseContentPage
    {
        /// <summary>
        /// Pairs a breadcrumb label with the folder it stands for, so a tapped label can be mapped
        /// back to the folder to browse.
        /// </summary>
        public struct BreadCrumb
        {
            public Label Crumb;
            public IDocumentItem File;
        }

        StackLayout _bread_layout;
        /// <summary>
        /// Holds crumbs in order from root to current folder; only labels are stored here, while
        /// _bread_layout also holds the separators between them.
        /// </summary>
        List<BreadCrumb> _crumbs;
        DocumentsViewModel vm;
        string entity_id;
        enumEntityType entity_type;
        /// <summary>
        /// Zero until the first size change, so FormatBreadCrumbs hides every crumb if called
        /// before the page has a size.
        /// </summary>
        double bread_crumb_width;

        public DocumentsPage(string entity_id, enumEntityType entity_type)
        {
            Title = Strings.title_documents;
            this.entity_id = entity_id;
            this.entity_type = entity_type;

            _crumbs = new List<BreadCrumb>();
            vm = new DocumentsViewModel(entity_id, entity_type);
            vm.SharingMedia += (sender, e) =>
            {
                LaunchSharePage();
            };
            // Crumbs are built on the main thread because the view model may raise this event from
            // a background task.
            vm.AddBreadCrumb += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var file = (IDocumentItem)e.Content;
                    AddBreadCrumb(file);
                });
            };
            BindingContext = vm;
            SizeChanged += (object sender, EventArgs args) =>
            {
                // Skips the first size pass, when the page has no size yet and the width would
                // come out as zero.
                if (Width == 0 && this.Height == 0)
                    return;

                // When landscape, the breadcrumbs only need to cover 85% of screen width.
                // When portrait, the breadcrumbs need to cover up to 73% of screen width, so the file viewer can be slightly smaller. UX...
                if (Width > Height)
                    bread_crumb_width = ((DocumentsPage)sender).Width * 0.85;
                else
                    bread_crumb_width = ((DocumentsPage)sender).Width * 0.73;
                // Crumbs are reformatted on every size change, so rotating the device recomputes
                // which crumbs fit.
                _bread_layout.WidthRequest = bread_crumb_width;
                FormatBreadCrumbs();
            };
            SetupLayout();
        }

        void SetupLayout()
        {
            var parent = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            var docList = new ListView
            {
                HasUnevenRows = true,
                Footer = "",
                ItemTemplate = new DataTemplate(typeof(DocumentsCell)),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            docList.SetBinding(ListView.IsVisibleProperty, "HasDocuments");
            docList.SetBinding(ListView.ItemsSourceProperty, "ItemsSource");
            docList.ItemSelected += (sender, args) =>
            {
                if (args.SelectedItem == null)
                    return;
                var file = (IDocumentItem)args.SelectedItem;

                // Clearing the selection lets the same row be tapped again; the null check above
                // ignores the event this reset raises.
                docList.SelectedItem = null;

                // Type "D" marks a folder, which is browsed in place instead of being opened in
                // the previewer.
                if (file.Type == "D")
                {
                    vm.BrowseDirectoryCommand.Execute(file);
                    return;
                }

                // Reset ViewModel Property if it was set to another entityID
                vm.ResetVars();

                // It's a File, so attempt to open it
                NavigateToPage(Navigation, typeof(FilePreviewerPage), vm, file);
            };

            var noDocumentsLabel = new Label
            {
                Text = Strings.no_documents,
                FontSize = 24,
                Opacity = 0.54,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            noDocumentsLabel.SetBinding(Label.IsVisibleProperty, new Binding("HasDocuments", converter: new NegateBooleanConverter()));

            // Plus button with FAB styling - lives on top of list and can be disabled if permissions do not allow upload
            var btn = new ViewButton
            {
                Margin = new Thickness(0, 0, 30, 30),
                WidthRequest = 60,
                HeightRequest = 60,
                StrokeWidth = 0,
                ShapeType = ShapeType.Circle,
                Color = Color.FromHex(Colors.primary),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                View = new SvgImage
                {
                    SvgAssemblyType = typeof(global::MineVik.MineVik.Resources.SVG.ResourceLoader),
                    SvgResource = $"{typeof(global::MineVik.MineVik.Resources.SVG.ResourceLoader).Namespace}.add.svg",
                    HeightRequest = 35,
                    WidthRequest = 35,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    ColorMapping = "#000000=#FFFFFF"
                }
            };
            // The upload button is shown only while the view model allows sharing.
            btn.SetBinding(VisualElement.IsVisibleProperty, "CanShare");
            btn.Clicked += (sender, e) =>
            {
                // Ignores taps while content is loading, so a second picker cannot be opened over
                // a running upload.
                if (!vm.IsContentBusy)
                    vm.MediaPicker();
            };
            parent.Children.Add(new StackLayout
            {
                Children = {
                    docList, noDocumentsLabel
                }
            }, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Both children cover the whole parent, and the button is added second so it draws on
            // top of the list.
            parent.Children.Add(btn, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            ActivityIndicator.Content = parent;
            ActivityIndicator.VerticalOptions = LayoutOptions.FillAndExpand;

			var layout = new StackLayout
			{
                BackgroundColor = Color.FromHex(Colors.main_bg),
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 0,
			};
            layout.Children.Add(BuildFileNavbar());
            layout.Children.Add(ActivityIndicator);

			Content = layout;            
        }

		public View BuildFileNavbar() 
        {
			var parent = new RelativeLayout
			{
                HeightRequest = 30,
				BackgroundColor = Color.FromHex(Colors.primary),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill
			};
           
            _bread_layout = new StackLayout
            {
                Spacing = 3,
                Padding = 0,
                Orientation = StackOrientation.Horizontal
            };

            parent.Children.Add(_bread_layout,
                xConstraint: Constraint.RelativeToParent(p => (Device.OnPlatform(15, 20, default(int))+20+20)),
                yConstraint: Constraint.Constant(0),
			    widthConstraint: null,
			    heightConstraint: Constraint.RelativeToParent(p => (p.Height + Device.OnPlatform(20, 0, default(int)))) 
		    );
            return parent;
        }

        private void AddBreadCrumb(IDocumentItem file)
        {
            // Compares by reference, so a folder item that is re-fetched as a new object gets a
            // new crumb even if it has the same name.
            if (_crumbs.Exists(x => x.File == file))
                return; // It already exists so we are most likely navigating back rather than into... let's not recreate it
            var crumb = new Label
            {
                Text = file.Name,
                TextColor = Color.White,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.NoWrap
            };
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                var label = (Label)s;
                BreadCrumbClicked(label);
            };
            crumb.GestureRecognizers.Add(tapGestureRecognizer);

            // Only the newest crumb is shown without transparency
            foreach(var c in _crumbs)
            {
                // Earlier crumbs are dimmed here, and BreadCrumbClicked sets full opacity again on
                // the crumb it returns to.
                c.Crumb.Opacity = 0.54;
            }

            _crumbs.Add(new BreadCrumb {Crumb = crumb, File = file});

            // If we have more than one crumb, we need a separator
            if (_crumbs.Count > 1)
            {
                var sep = new StackLayout
                {
                    Padding = new Thickness(0, Device.OnPlatform(4, 5, default(int)), 0, 0), // This will push the Image down in the view, so it appears centered. There is probably a better way to do this...
                    Children = {
                        new Image {
                            Source = "document_arrow.png",
                            WidthRequest = 10,
                            HeightRequest = 10,
                            VerticalOptions = LayoutOptions.Start,
                            Opacity = 0.50
                        }
                    }
                };
                _bread_layout.Children.Add(sep);
            }

            _bread_layout.Children.Add(crumb);

            // Size and reshuffle labels
            _bread_layout.ForceLayout();

            FormatBreadCrumbs();
        }

        /// <summary>
        /// Moves back to a previous folder by dropping every crumb and separator after the tapped
        /// one and browsing to that folder.
        /// </summary>
        void BreadCrumbClicked(Label label)
        {
            if (_crumbs[_crumbs.Count - 1].Crumb == label)
                return; // If it's the last breadcrumb then no reason to do anything

            var crumb = _crumbs.Find(x => x.Crumb == label);
            var file = crumb.File;

            {
                // remove statements from model that come after label and layout
                var start = _crumbs.FindIndex(x => x.Crumb == label);
                var end = _crumbs.Count - 1;
                // For example, with 4 crumbs and the second tapped, start is 1 and end is 3, so
                // crumbs 2 and 3 are removed.
                _crumbs.RemoveRange(start+1, end-start);
            }
            {
                // Find index of label in layout
                var start = 0;
                var end = _bread_layout.Children.Count - 1;
                foreach (var v in _bread_layout.Children)
                {
                    if (v is Label && (Label)v == label)
                        break;
                    start++;
                }
                // remove layouts falling after label
                if (end - start > 1)
                    for (var i = end; i >= start+1; i--)
                        _bread_layout.Children.RemoveAt(i);

                _bread_layout.Children[start].Opacity = 1;
            }
                
            FormatBreadCrumbs();

            vm.BrowseDirectoryCommand.Execute(file);
        }

        /// <summary>
        /// Shows as many crumbs from the newest backwards as fit in the width and hides the rest,
        /// counting about 7 units of width per character.
        /// </summary>
        private void FormatBreadCrumbs()
        {
            #region Format longer crumbs
            // Assumes each character is half of the 14 font size wide; for example, 300 units of
            // width gives 300 / 7 = 42 characters.
            var nonHiddenCharacterMax = (int)(bread_crumb_width / (0.5 * 14));

            var nchc = 0;
            var i = _bread_layout.Children.Count - 1;

            // Starting from the end and going backwards to determine what is hidden and what isn't
            for (i = _bread_layout.Children.Count - 1; i >= 0 ; i--)
            {
                var c = _bread_layout.Children[i];
                // Each label counts its text length, and each separator counts as one character.
                if (c is Label)
                    nchc += ((Label)c).Text.Length;
                else
                    nchc++; // Crude way of accounting for width of separator

                if (nchc > nonHiddenCharacterMax)
                {
                    if (i + 1 < _bread_layout.Children.Count && _bread_layout.Children[i + 1] is StackLayout)
                        ++i; // We hit the actual separator.. make this visible as well
                    break;
                }
                else
                    _bread_layout.Children[i].IsVisible = true;
            }

            // If only the last crumb fits and there are earlier crumbs,
            // we still show the separator and the second to last crumb,
            // and crop the last crumb in the middle
            if (i == _bread_layout.Children.Count - 2 && _bread_layout.Children.Count > 2)
            {
                _bread_layout.Children[i--].IsVisible = true;
                _bread_layout.Children[i--].IsVisible = true;
                ((Label)_bread_layout.Children[_bread_layout.Children.Count - 1]).LineBreakMode = LineBreakMode.MiddleTruncation;
            }

            // Then we need to hide all crumbs that are not within the appropriate length, i and less in the list!
            while (i >= 0)
            {
                _bread_layout.Children[i].IsVisible = false;
                --i;
            }
            #endregion
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads the folder each time the page appears, for example after returning from the
            // previewer.
            vm.RefreshDirectory();
        }

        public void LaunchSharePage()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The share page is opened for the current folder, so new media is uploaded into
                // it, and the list refreshes when sharing is done.
                var p = new ShareMediaDocumentsPage(entity_type, entity_id, vm.CurrentPath);
                p.DoneSharing += (s, args) => vm.RefreshDirectory();

                await Navigation.PushModalAsyncSingle(p);
            });
        }
    }
}
