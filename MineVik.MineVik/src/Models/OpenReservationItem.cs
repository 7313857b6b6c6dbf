/*
 * Plain data for one open reservation on a chair. It holds ids, the date and time span, display
 * strings, location, provider, chair and template names, and foreground and background colors. It
 * has no logic of its own.
 */
using System;
using Xamarin.Forms;

namespace MineVik.MineVik.Models
{
    public class OpenReservationItem
    {
        public Guid Id { get; set; }
        public Guid ChairId { get; set; }

        public DateTime Date { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Minutes { get; set; }

        /// <summary>
        /// These strings are not derived from Date, StartTime, EndTime or Minutes here, so whoever
        /// fills the item must keep them consistent.
        /// </summary>
        public string DateStr { get; set; }
        public string TimeStr { get; set; }
        public string MinsStr { get; set; }

        public string LocationName { get; set; }
        public Guid? ProviderId { get; set; }
        public string ProviderName { get; set; }
        public bool ProviderVis { get; set; }
        public string ChairName { get; set; }
        public string TemplateName { get; set; }

        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }
    }
}
