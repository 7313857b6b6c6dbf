using System.Windows.Input;
using Xamarin.Forms;

namespace MineVik.MobileShared.Effects
{
	/// <summary>
	/// Forms side of the short-press effect: the platform effect registered as
	/// "MineVik.ShortPressedEffect" runs the Command attached to the element, with its
	/// CommandParameter, on a short press.
	/// </summary>
	public class ShortPressedEffect : RoutingEffect
	{
		public static readonly BindableProperty CommandProperty =
			BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(ShortPressedEffect), null);

		public static readonly BindableProperty CommandParameterProperty =
			BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(ShortPressedEffect), null);

		public ShortPressedEffect() : base("MineVik.ShortPressedEffect")
		{
		}

		public static ICommand GetCommand(BindableObject view)
		{
			return (ICommand)view.GetValue(CommandProperty);
		}

		public static void SetCommand(BindableObject view, ICommand value)
		{
			view.SetValue(CommandProperty, value);
		}

		public static object GetCommandParameter(BindableObject view)
		{
			return view.GetValue(CommandParameterProperty);
		}
	}
}
