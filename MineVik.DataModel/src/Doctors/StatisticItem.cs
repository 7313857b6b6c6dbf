/*
 * Description and decimal Value pair for IStatisticItem, without any validation or behaviour.
 */
using System;
using MineVik.DataModel.Core.Doctors;

namespace MineVik.DataModel.Doctors
{
    public class StatisticItem :IStatisticItem
    {
        #region Properties

        public string Description { get; set; }
        public Decimal Value { get; set; }

        #endregion
    }
}
