/*
 * Doctor record that extends Entity with practice name, website, spouse and notes, plus history
 * and contact lists. It adds no behaviour of its own.
 */
using System.Collections.Generic;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Doctors;
using MineVik.DataModel.Core.Entities;
using MineVik.DataModel.Entities;

namespace MineVik.DataModel.Doctors
{
    public class Doctor : Entity, IDoctor
    {
        #region Properties

        public string PracticeName { get; set; }
        public string Website { get; set; }
              
        public string Spouse { get; set; }
        public string Notes { get; set; }


        /// <summary>
        /// No initializer here; a caller adding items must first assign a list.
        /// </summary>
        public List<IHistory> History { get; set; }
        public List<IContact> Contact { get; set; }

        #endregion
    }
}
