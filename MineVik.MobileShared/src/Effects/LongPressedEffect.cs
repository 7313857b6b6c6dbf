using System.Windows.Input;
using Xamarin.Forms;

namespace MineVik.MobileShared.Effects
{
	/// <summary>
	/// Forms side of the long-press effect: the platform effect registered as
	/// "MineVik.LongPressedEffect" runs the Command attached to the element, with its
	/// CommandParameter, on a long press.
	/// </summary>
	public class LongPressedEffect : RoutingEffect
	{
		public static readonly BindableProperty CommandProperty =
			BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), null);

		public static readonly BindableProperty CommandParameterProperty =
			BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect), null);

		public LongPressedEffect() : base("MineVik.LongPressedEffect")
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
