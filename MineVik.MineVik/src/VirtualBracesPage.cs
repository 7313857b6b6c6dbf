/*
 * Page based on BaseContentPage whose constructor adds no content of its own.
 */
using MineVik.MineVik.Resources;
using Xamarin.Forms;


namespace MineVik.MineVik
{
    public class VirtualBracesPage : BaseContentPage
    {
        public VirtualBracesPage()
        {}
    }
}
