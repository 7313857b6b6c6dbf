using System;
using System.Collections;
using System.Reflection;
using MineVik.Data.Ocean;
using MineVik.MineVik;

namespace MineVik.Tests.Harness
{
    public static class NewLaunch
    {
        /// <summary>
        /// The app launched anew over what it stored, in this test process: what a new process
        /// would not hold is dropped first (the app's static state and the Android stand-in's
        /// loaded preference files, so settings are read back from their files), then the app
        /// starts as Relaunch starts it. Returns the StartPage.
        /// </summary>
        public static StartPage Restart(this AppFixture app)
        {
            UI.Run(() =>
            {
                foreach (Type type in new[] { typeof(Program), typeof(PasscodeGracePeriodController), typeof(OceanFileCache), typeof(global::MineVik.Data.Security.DataFactory) })
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        if (!field.IsLiteral && !field.IsInitOnly)
                            field.SetValue(null, null);
                var loaded = (IDictionary)typeof(Android.Content.Context).Assembly.GetType("Android.Content.SharedPreferences")
                    .GetField("s_open", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                lock (loaded) loaded.Clear();
            });
            return app.Relaunch();
        }
    }
}
