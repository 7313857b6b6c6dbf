/*
 * Kinds of schedule search list: appointment class, types within a class, provider, assistant and
 * specialty.
 */
using MineVik.DataModel.Employees;
using MineVik.DataModel.Locations;
using MineVik.DataModel.Schedule;
using MineVik.DataModel.Specialties;
using MineVik.MineVik.Models;
using MineVik.MineVik.Views;
using MineVik.MobileShared.Models;
using Xamarin.Forms;

namespace MineVik.MineVik.ViewModels
{
    public enum SearchType
    {
        /// <summary>
        /// AppointmentTypeClass shares value 0 with this member, so ToString of 0 may give either
        /// name and a switch cannot have cases for both.
        /// </summary>
        TypeClass = 0,
        // Name the schedule search uses for TypeClass.
        AppointmentTypeClass = TypeClass,
        TypesFromClass = 1,
        Provider = 2,
        Assistant = 3,
        Specialty = 4
    }
}
