/*
 * Selectable id item extended with an optional employee type id and a list of specialty type ids.
 */
using System;
using MineVik.MobileShared.Models;

namespace MineVik.MineVik.Models
{
    public class SelectableEmployeeItem : SelectableIdItem
    {
        public Guid? EmployeeTypeId { get; set; }
        public int[] SpecialtyTypeIds { get; set; }
    }
}
