/*
 * Holds a static Init entry point that reads the current local time.
 */
using System;

namespace MineVik.MobileShared.Droid
{
    public class MobileSharedLibrary
    {
        public MobileSharedLibrary()
        {
        }

        public static async void Init()
        {
            var now = DateTime.Now;
        }
    }
}
