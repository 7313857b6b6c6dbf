using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using AndroidHost;
using MineVik.MineVik;
using Xamarin.Forms;

namespace MineVik.Tests.Harness
{
    /// <summary>
    /// Drives the started app's Forms tree as a user would: every call runs on the Forms main
    /// thread (see AppHarness.cs for the whole API).
    /// </summary>
    public static class UI
    {
        /// <summary>How long a wait lasts: the app's background calls run one a second, one after another.</summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        public static T Run<T>(Func<T> func) => Android.OS.Looper.MainLooper.IsCurrentThread ? func() : Host.OnMainThread(func);

        public static void Run(Action action) => Run(() => { action(); return 0; });

        /// <summary>The page the user sees: the top modal, else the main page's current page.</summary>
        public static Page Current => Run(() =>
        {
            Page main = Application.Current.MainPage;
            Page page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            while (true)
            {
                if (page is MasterDetailPage md) page = md.Detail;
                else if (page is NavigationPage nav) page = nav.CurrentPage;
                else return page;
            }
        });

        /// <summary>Polls the condition on the main thread until it gives a value (not null/false).</summary>
        public static T WaitFor<T>(Func<T> probe, string what, TimeSpan? timeout = null)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                T value = Run(probe);
                if (!EqualityComparer<T>.Default.Equals(value, default(T)))
                    return value;
                if (clock.Elapsed > (timeout ?? Timeout))
                    throw new TimeoutException($"Waited {clock.Elapsed.TotalSeconds:0}s for {what}; the page shown is {Run(() => Describe(Current))}");
                Thread.Sleep(20);
            }
        }

        public static void WaitFor(Func<bool> condition, string what, TimeSpan? timeout = null) => WaitFor<bool>(condition, what, timeout);

        /// <summary>Waits until the page the user sees is a T (and lets its Appearing run).</summary>
        public static T WaitForPage<T>(TimeSpan? timeout = null) where T : Page
        {
            T page = WaitFor(() => Current as T, "page " + typeof(T).Name, timeout);
            Run(() => 0);
            return page;
        }

        /// <summary>The element and everything below it (popups and toasts included).</summary>
        public static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element =>
            Run(() => Tree(root).OfType<T>().FirstOrDefault(e => match == null || match(e)));

        /// <summary>Waits for an element of type T under root (e.g. a popup the page shows).</summary>
        public static T WaitFind<T>(Element root, Func<T, bool> match = null, TimeSpan? timeout = null) where T : Element =>
            WaitFor(() => Tree(root).OfType<T>().FirstOrDefault(e => match == null || match(e)), typeof(T).Name + " on " + root.GetType().Name, timeout);

        /// <summary>A cell of the page's table view.</summary>
        public static T Cell<T>(Page page, Func<T, bool> match = null) where T : Cell =>
            Run(() => Find<TableView>(page).Root.SelectMany(s => s).OfType<T>().First(c => match == null || match(c)));

        /// <summary>A tap on the table's row, as the platform reports it.</summary>
        public static void TapCell(Page page, Cell cell) => Run(() => ((ITableViewController)Find<TableView>(page)).Model.RowSelected(cell));

        public static Button Button(Element root, string text) => WaitFind<Button>(root, b => b.Text == text && b.IsVisible);

        public static void Click(Button button) => Run(() => button.SendClicked());

        public static void Click(Element root, string text) => Click(Button(root, text));

        /// <summary>Types into the entry (bindings carry it to the view model).</summary>
        public static void Type(Entry entry, string text) => Run(() => entry.Text = text);

        public static void Complete(Entry entry) => Run(() => entry.SendCompleted());

        /// <summary>Taps a view that carries a TapGestureRecognizer.</summary>
        public static void Tap(View view) => Run(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

        /// <summary>Selects (as a tap on its row) the first item of type T that matches, in a ListView under root.</summary>
        public static void Select<T>(Element root, Func<T, bool> match)
        {
            ListView list = WaitFor(() => Tree(root).OfType<ListView>().FirstOrDefault(l => l.ItemsSource != null && l.ItemsSource.OfType<T>().Any(match)),
                "a list item " + typeof(T).Name + " on " + root.GetType().Name);
            Run(() => list.SelectedItem = list.ItemsSource.OfType<T>().First(match));
        }

        /// <summary>The row (cell) the list shows for the first item that matches.</summary>
        public static Cell Cell(ListView list, Func<object, bool> match) => Run(() =>
        {
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            return Enumerable.Range(0, rows.Count).Select(i => rows[i]).First(c => match(c.BindingContext));
        });

        public static void Execute(System.Windows.Input.ICommand command, object parameter = null) => Run(() => command.Execute(parameter));

        /// <summary>The texts of the toasts the page has shown (latest last).</summary>
        public static List<string> Toasts(Element page) =>
            Run(() => Tree(page).OfType<TextToast>().SelectMany(t => Tree(t).OfType<Label>()).Select(l => l.Text).ToList());

        /// <summary>Waits for a toast with this text.</summary>
        public static void WaitForToast(Element page, string text) =>
            WaitFor(() => Toasts(page).Contains(text), $"toast \"{text}\" (shown: {string.Join(" | ", Toasts(page))})");

        /// <summary>All label texts under root, for asserting what a page or popup says.</summary>
        public static List<string> Texts(Element root) =>
            Run(() => Tree(root).OfType<Label>().Where(l => l.IsVisible && !string.IsNullOrEmpty(l.Text)).Select(l => l.Text).ToList());

        static string Describe(Page page) => page == null ? "none" : $"{page.GetType().Name} \"{page.Title}\"";
    }
}
