/*
 * Tap version of the long-press effect. It hooks the Android Click event on the native control, or
 * on the container when Control is null, and executes the command read from the element with its
 * parameter. The _attached guard means the handler is added and removed only once. No group name
 * is declared here, so the assembly-wide "MineVik" group from LongPressedEffect.cs prefixes this
 * id as well.
 */
using System;
using System.Windows.Input;
using MineVik.MobileShared.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(MineVik.MobileShared.Android.Effects.ShortPressedEffect), "ShortPressedEffect")]
namespace MineVik.MobileShared.Android.Effects
{
    public class ShortPressedEffect : PlatformEffect
    {
        private bool _attached;

        public static void Initialize()
        {
        }

        protected override void OnAttached()
        {
            if (_attached == false)
            {
                if (this.Control != null)
                {
                    this.Control.Clickable = true;
                    this.Control.Click += Control_Click;
                }
                else
                {
                    Container.Clickable = true;
                    Container.Click += Control_Click;
                }

                _attached = true;
            }

        }

        private void Control_Click(object sender, EventArgs e)
        {
            ICommand command = MineVik.MobileShared.Effects.ShortPressedEffect.GetCommand(Element);
            // Command and parameter are read at click time, so rebinding them on the element takes
            // effect without reattaching the effect.
            command?.Execute(MineVik.MobileShared.Effects.ShortPressedEffect.GetCommandParameter(Element));
        }

        protected override void OnDetached()
        {
            if (_attached == true)
            {
                if (this.Control != null)
                {
                    this.Control.Clickable = true;
                    this.Control.Click -= Control_Click;
                }
                else
                {
                    Container.Clickable = true;
                    Container.Click -= Control_Click;
                }

                _attached = false;
            }
        }
    }
}
