/*
 * Bindable view model for one chair in a light bar display, holding patient and appointment
 * identifiers plus visual state such as colors, progress and flashing. Each wrapped property
 * raises OnPropertyChanged from BaseModel only when the new value differs, so the UI refreshes
 * without redundant notifications. The plain auto-properties and the public backing members change
 * silently.
 */
using System;

using MineVik.MobileShared.Models;

using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class LightBarChairItem : BaseModel
    {
        /// <summary>
        /// These auto-properties raise no change notification, so bound views will not see later
        /// edits to them.
        /// </summary>
        public Guid PatientId { get; set; }
        public string PatientName { get; set; }
        public DateTime AptDate { get; set; }
        public Guid AptId { get; set; }
        public Guid Id { get; set; }
        public string ChairName { get; set; }
        public double FontSize { get; set; }

        /// <summary>
        /// This backing field is public. Assigning it directly bypasses TextColor's notification,
        /// so the UI only updates through the property.
        /// </summary>
        public Color text_color;
        public Color TextColor
        {
            get => text_color;
            set
            {
                // The equality guard skips the event when the same color is assigned again.
                if (text_color != value)
                {
                    text_color = value;
                    // The string must match the property name exactly, or bindings to TextColor
                    // will not refresh.
                    OnPropertyChanged("TextColor");
                }
            }
        }

        /// <summary>
        /// Here the backing store is itself an auto-property, but the same rule holds: only
        /// ChairColor notifies.
        /// </summary>
        public Color chair_color { get; set; }
        public Color ChairColor
        {
            get => chair_color;
            set
            {
                if (chair_color != value)
                {
                    chair_color = value;
                    OnPropertyChanged("ChairColor");
                }
            }
        }

        /// <summary>
        /// Writing specialty_color directly updates the value without notifying bindings.
        /// </summary>
        public Color specialty_color { get; set; }
        public Color SpecialtyColor
        {
            get => specialty_color;
            set
            {
                if (specialty_color != value)
                {
                    specialty_color = value;
                    OnPropertyChanged("SpecialtyColor");
                }
            }
        }

        public Color appointment_type_color;
        public Color AppointmentTypeColor
        {
            get => appointment_type_color;
            set
            {
                if (appointment_type_color != value)
                {
                    appointment_type_color = value;
                    OnPropertyChanged("AppointmentTypeColor");
                }
            }
        }

        public Color progress_color { get; set; }
        public Color ProgressColor
        {
            get => progress_color;
            set
            {
                if (progress_color != value)
                {
                    progress_color = value;
                    OnPropertyChanged("ProgressColor");
                }
            }
        }

        /// <summary>
        /// Flipping is_empty directly leaves bound visibility stale until another notification
        /// occurs.
        /// </summary>
        public bool is_empty;
        public bool IsEmpty
        {
            get => is_empty;
            set
            {
                if (is_empty != value)
                {
                    is_empty = value;
                    OnPropertyChanged("IsEmpty");
                }
            }
        }

        public string priority;
        public string Priority
        {
            get => priority;
            set
            {
                if (priority != value)
                {
                    priority = value;
                    OnPropertyChanged("Priority");
                }
            }
        }

        public string background;
        public string Background
        {
            get => background;
            set
            {
                if (background != value)
                {
                    background = value;
                    OnPropertyChanged("Background");
                }
            }
        }

        /// <summary>
        /// The comparison uses exact double equality, so any tiny change, such as 0.5 to 0.5000001,
        /// still raises Progress.
        /// </summary>
        public double progress;
        public double Progress
        {
            get => progress;
            set
            {
                if (progress != value)
                {
                    progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }
        
        public bool flashing;
        public bool Flashing
        {
            get => flashing;
            set
            {
                if (flashing != value)
                {
                    flashing = value;
                    OnPropertyChanged("Flashing");
                }
            }
        }

        /// <summary>
        /// String inequality compares by value, so assigning an equal string does not notify.
        /// </summary>
        public string text;
        public string Text
        {
            get => text;
            set
            {
                if (text != value)
                {
                    text = value;
                    OnPropertyChanged("Text");
                }
            }
        }
    }
}
