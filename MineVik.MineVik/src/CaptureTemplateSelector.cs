/*
 * Chooses, for each carousel page item, one of two templates made once per selector. Each template
 * builds a list whose ItemsSource binds through the page item's VM property. A tapped row goes to
 * that same VM, read from the list's binding context at tap time, and the list's selection is then
 * cleared.
 */
using MineVik.MineVik.Models;
using MineVik.MineVik.ViewTemplates;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Models;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Pages of the capture carousel: the "Sequence" page lists the capture sequences, the other
    /// page the single images; picking one selects it in the capture view model.
    /// </summary>
    public class CaptureTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Both templates are fields, so every page of the same kind gets the same template
        /// instance instead of a new one per call.
        /// </summary>
        readonly DataTemplate sequences = new DataTemplate(() => CapturePage(true));
        readonly DataTemplate images = new DataTemplate(() => CapturePage(false));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The match is exact and case-sensitive: any other PageTitle, null included, gets the
            // image page, and an item that is not a CaptureSequenceItem throws at the cast.
            return ((CaptureSequenceItem)item).PageTitle == "Sequence" ? sequences : images;
        }

        static View CapturePage(bool sequence)
        {
            var list = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                Footer = "",
                ItemTemplate = new DataTemplate(sequence ? typeof(ImageSequenceAccordionCell) : typeof(CaptureImageRadioButtonCell))
            };
            list.SetBinding(ListView.ItemsSourceProperty, sequence ? "VM.CaptureSequenceItems" : "VM.CaptureImageItems");
            list.ItemSelected += (sender, e) =>
            {
                // Clearing SelectedItem below raises ItemSelected again with null; this return
                // keeps that second call from reaching the VM.
                if (e.SelectedItem == null)
                    return;
                var vm = ((CaptureSequenceItem)list.BindingContext).VM;
                if (sequence)
                    vm.SelectSequence((SelectableSequenceItem)e.SelectedItem);
                else
                    vm.SelectSingleImage((SelectableIdItem)e.SelectedItem);
                // ItemSelected fires only when the selection changes, so clearing it lets the same
                // row be tapped again.
                list.SelectedItem = null;
            };
            return new ContentView { Content = list };
        }
    }
}
