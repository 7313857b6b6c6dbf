using System.Collections.Generic;
using MineVik.DataModel.Locations;

namespace MineVik.MineVik
{
    /// <summary>
    /// What the patient GPS and light bar pages hand each other when the user switches between
    /// them: the locations and the one chosen, so the other page need not ask again.
    /// </summary>
    public class LightBarGpsDataShare
    {
        public List<Location> Locations { get; set; }
        public Location Location { get; set; }
    }
}
