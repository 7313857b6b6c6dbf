/*
 * Android side of a Forms effect that runs the shared effect's command on a native tap. Attaching
 * makes the native control, or the container when there is no control, clickable and subscribes a
 * click handler; detaching removes it. The command and its parameter are looked up on the element
 * at each click.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;
using Android.Views;
using AView = Android.Views.View;
using MineVik.MobileShared.Droid.Effects;


[assembly: ExportEffect(typeof(ShortPressedEffect), nameof(ShortPressedEffect))]

namespace MineVik.MobileShared.Droid.Effects
{
    public class ShortPressedEffect : PlatformEffect
    {
        
          private bool _attached;
  
          public static void Initialize()
          {
          }
  
          public ShortPressedEffect()
          {
          }
  
          protected override void OnAttached()
          {
              // The flag stops a second attach from adding the handler again, which would execute
              // the command twice per tap.
              if (!_attached)
              {
                  if (Control != null)
                  {
                      Control.Clickable = true;
                      Control.Click += Control_Click;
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
              // A null command leaves the tap unhandled without error.
              var command = MobileShared.Effects.ShortPressedEffect.GetCommand(Element);
              command?.Execute(MobileShared.Effects.ShortPressedEffect.GetCommandParameter(Element));
          }
  
          protected override void OnDetached()
          {
              if (_attached)
              {
                  if (Control != null)
                  {
                      Control.Clickable = true;
                      Control.Click -= Control_Click;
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
