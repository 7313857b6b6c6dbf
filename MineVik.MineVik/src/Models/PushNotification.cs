/*
 * Holds a push notification's identifier, text, scheduled and sent times, type and a selectable
 * flag as plain settable properties.
 */
using System;
using MineVik.MobileShared.Models;

namespace MineVik.MineVik.Models
{
    public class PushNotification
    {
        public Guid noId { get; set; }

        public string noText
        {
            get;
            set;
        }

        /// <summary>
        /// Both times are non-nullable DateTime values, so an unset one reads as DateTime.MinValue.
        /// </summary>
        public DateTime noToSend
        {
            get;
            set;
        }

        public DateTime noSent
        {
            get;
            set;
        }

        public PushNotificationType noType
        {
            get;
            set;
        }

        public bool selectable
        {
            get;
            set;
        }
    }
}
