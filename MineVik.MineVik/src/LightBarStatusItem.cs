/*
 * Holds one status button's id, colour and caption, plus a stroke width that raises a change
 * notification so bound button outlines update.
 */
using MineVik.MobileShared.Models;
using System;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Model class the light bar status grid can use to create views.
    /// </summary>
    public class LightBarStatusItem : BaseModel
    {
        public Guid Id { get; set; }
        public Color Color { get; set; }
        public String Description { get; set; }
        public int stroke_width;
        public int StrokeWidth
        {
            get
            {
                return stroke_width;
            }

            set
            {
                // Notifies only on a real change; assigning the public field stroke_width directly
                // raises no notification.
                if (stroke_width != value)
                {
                    this.stroke_width = value;
                    OnPropertyChanged("StrokeWidth");
                }
            }
        }
    }
}
