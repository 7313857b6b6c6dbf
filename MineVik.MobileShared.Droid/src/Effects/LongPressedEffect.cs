/*
 * Android side of a Forms effect that turns a native long click into the shared effect's command.
 * On attach it enables long clicks on the native control, or on the container when there is no
 * control, and subscribes a handler; on detach it unsubscribes. The command and its parameter are
 * read from the element at the moment of each press.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using AView = Android.Views.View;
using MineVik.MobileShared.Droid.Effects;


[assembly: ExportEffect(typeof(LongPressedEffect), nameof(LongPressedEffect))]

namespace MineVik.MobileShared.Droid.Effects
{
    public class LongPressedEffect : PlatformEffect
    {
        
          private bool _attached;
  
          public static void Initialize()
          {
          }
  
          public LongPressedEffect()
          {
          }
  
          protected override void OnAttached()
          {
              // The flag stops a repeated attach from subscribing twice, which would run the
              // command twice per press.
              if (!_attached)
              {
                  if (Control != null)
                  {
                      Control.LongClickable = true;
                      Control.LongClick += Control_LongClick;
                  }
                  else
                  {
                      Container.LongClickable = true;
                      Container.LongClick += Control_LongClick;
                  }
                  _attached = true;
              }
          }
  
          private void Control_LongClick(object sender, AView.LongClickEventArgs e)
          {
              // If no command is bound, the press does nothing.
              var command = MobileShared.Effects.LongPressedEffect.GetCommand(Element);
              command?.Execute(MobileShared.Effects.LongPressedEffect.GetCommandParameter(Element));
          }
  
          protected override void OnDetached()
          {
              if (_attached)
              {
                  if (Control != null)
                  {
                      Control.LongClickable = true;
                      Control.LongClick -= Control_LongClick;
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
