/*
 * Whether navigation goes back or to a new page.
 */
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Core;
using MineVik.MobileShared;

namespace MineVik.MineVik
{
    public enum NavigationMode
    {
        Back,
        New
    }
}
