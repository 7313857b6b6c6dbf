/*
 * A doctor extends IEntity with practice details and notes, plus lists of IHistory records and
 * IContact entries.
 */
using System.Collections.Generic;
using MineVik.DataModel.Core.Entities;

namespace MineVik.DataModel.Core.Doctors
{
    public interface IDoctor : IEntity
    {
        string PracticeName { get; set; }
        string Website { get; set; }
        string Spouse { get; set; }
        string Notes { get; set; }
        List<IHistory> History { get; set; }
        List<IContact> Contact { get; set; }
    }
}
