/*
 * Pushes a page only if it would not duplicate the page on top, for both the modal stack and the
 * normal navigation stack. A page is pushed in three cases: the stack is empty, the top and new
 * pages are profile pages with different EntityID values, or their types differ. Otherwise the
 * call completes without pushing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using MineVik.MineVik;

namespace MineVik.MineVik
{
	public static class NavigationExtensions
	{
		public static async Task PushModalAsyncSingle(this INavigation nav, Page page, bool animated = true)
		{
			var pages = nav.ModalStack;

			if (pages.Count == 0)
			{
				await nav.PushModalAsync(page, animated);
			}
			// we don't want to allow *profile* pages to stack on top of themselves!
			else if ((pages.Last() is BaseProfilePage) && (page is BaseProfilePage))
			{
				// Two profile pages with the same EntityID are never stacked, even when they are
				// different subclasses. For example, if the top page is for entity 5, a new page
				// for 5 is dropped and a new page for 7 is pushed.
				var base_profile_page_current = (BaseProfilePage)pages.Last();
				var base_profile_page_new = (BaseProfilePage)page;

				if (base_profile_page_current.EntityID != base_profile_page_new.EntityID)
					await nav.PushModalAsync(page, animated);
			}
			else if (pages.Last().GetType() != page.GetType())
			{
				await nav.PushModalAsync(page, animated);
			}
		}

		public static async Task PushAsyncSingle(this INavigation nav, Page page, bool animated = true)
		{
			var pages = nav.NavigationStack;

			if (pages.Count == 0)
			{
				await nav.PushAsync(page, animated);
			}
			// we don't want to allow *profile* pages to stack on top of themselves!
			else if ((pages.Last() is BaseProfilePage) && (page is BaseProfilePage))
			{
				var base_profile_page_current = (BaseProfilePage)pages.Last();
				var base_profile_page_new = (BaseProfilePage)page;

				if (base_profile_page_current.EntityID != base_profile_page_new.EntityID)
					await nav.PushAsync(page, animated);
			}
			else if (pages.Last().GetType() != page.GetType())
			{
				await nav.PushAsync(page, animated);
			}
		}
	}
}
