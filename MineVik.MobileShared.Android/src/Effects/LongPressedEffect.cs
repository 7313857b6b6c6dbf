/*
 * Android side of the long-press effect. When attached, it subscribes to the LongClick event of
 * the wrapped native control, or of the container when there is no control. On each long click it
 * runs the command and parameter read from the element through the shared LongPressedEffect's
 * GetCommand and GetCommandParameter. The _attached flag pairs each subscription with one
 * unsubscription. The assembly-wide group name "MineVik" joins each exported effect name to form
 * ids such as "MineVik.LongPressedEffect".
 */
using System.Windows.Input;
using Android.Views;
using MineVik.MobileShared.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("MineVik")]
[assembly: ExportEffect(typeof(MineVik.MobileShared.Android.Effects.LongPressedEffect), "LongPressedEffect")]
namespace MineVik.MobileShared.Android.Effects
{
    public class LongPressedEffect : PlatformEffect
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
                    this.Control.LongClickable = true;
                    this.Control.LongClick += Control_LongClick;
                }
                else
                {
                    Container.LongClickable = true;
                    Container.LongClick += Control_LongClick;
                }

                _attached = true;
            }

        }

        private void Control_LongClick(object sender, global::Android.Views.View.LongClickEventArgs e)
        {
            ICommand command = MineVik.MobileShared.Effects.LongPressedEffect.GetCommand(Element);
            // When no command is set, the long click does nothing.
            command?.Execute(MineVik.MobileShared.Effects.LongPressedEffect.GetCommandParameter(Element));
        }

        protected override void OnDetached()
        {
            if (_attached == true)
            {
                if (this.Control != null)
                {
                    this.Control.LongClickable = true;
                    this.Control.LongClick -= Control_LongClick;
                }
                else
                {
                    Container.LongClickable = true;
                    Container.LongClick -= Control_LongClick;
                }

                _attached = false;
            }
        }
    }
}
