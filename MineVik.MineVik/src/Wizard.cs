using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Shows a series of popup steps one after another in a single popup; Next moves on, and
    /// Completed is raised after the last step. Steps may be added while the wizard runs.
    /// </summary>
    public class Wizard : ContentView
    {
        readonly List<View> steps = new List<View>();
        int current = -1;

        public event EventHandler<EventArgs> Completed;

        public void AddStep(View step)
        {
            steps.Add(step);
            if (current < 0)
                Next();
        }

        public void Next()
        {
            current++;
            if (current < steps.Count)
            {
                Device.BeginInvokeOnMainThread(() => Content = steps[current]);
            }
            else if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }
    }
}
