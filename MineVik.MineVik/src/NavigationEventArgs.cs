/*
 * Immutable pairing of a page with a navigation mode; the internal constructor means only this
 * assembly can create instances.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public sealed class NavigationEventArgs
    {
        internal NavigationEventArgs (Page p, NavigationMode mode)
        {
            Page = p;
            NavigationMode = mode;
        }

        public Page Page { get; private set; }

        public NavigationMode NavigationMode { get; private set; }
    }
}
