/*
 * Describes one timepoint, with its identifier, code, descriptions and date, and the list of
 * images taken at that timepoint.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel.Core.Images;
using MineVik.Utility;

namespace MineVik.DataModel.Images
{
    public class Timepoint : ITimepoint
    {
        #region ITimepoint Members

        public string ID
        {
            get;
            set;
        }

        public short Code
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public DateTime DateTime
        {
            get;
            set;
        }

        public string DateTimeFormatted
        {
            get;
            set;
        }

        /// <summary>
        /// No constructor creates this list, so it stays null until it is assigned.
        /// </summary>
        public List<IPatientTimepointImage> Images
        {
            get;
            set;
        }
               
        #endregion

    }
}
