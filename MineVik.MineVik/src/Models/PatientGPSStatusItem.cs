/*
 * One patient status group with its appointment count and drawing colors, from which a caption is
 * built.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using System.Xml.Serialization;
using MineVik.MobileShared.Models;

namespace MineVik.MineVik.Models
{
    public class PatientGPSStatusItem : BaseItem
    {
        public Guid Id { get; set; }
        public bool IsSeated { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Count feeds the read-only Title, which is rebuilt on each read: Description "Waiting"
        /// with Count 3 gives "Waiting (3)".
        /// </summary>
        public int Count { get; set; }
        public Color BackgroundColor { get; set; }
        public Color ForegroundColor { get; set; }
        public int StrokeWidth { get; set; }
        /// <summary>
        /// Tab caption: the status and how many appointments are in it.
        /// </summary>
        public string Title { get { return Description + " (" + Count + ")"; } }
    }
}
