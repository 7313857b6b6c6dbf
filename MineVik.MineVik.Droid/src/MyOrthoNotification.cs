/*
 * Holds one tracked notification; NotificationReceiver stores a JSON list of these and removes
 * entries by Id.
 */
using System;

using MineVik.MineVik.Models;

namespace MineVik.MineVik.Droid
{
    public class MyOrthoNotification
    {
        public int Id { get; set; }
        public int Count { get; set; }
        public string Message { get; set; }
        public PushNotificationType Type { get; set; }
    }
}
