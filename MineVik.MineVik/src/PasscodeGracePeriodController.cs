/*
 * Holds one shared grace period type for the passcode and turns a type into a stored period. When
 * the stored value is not positive, it first seeds the store with a default for that type.
 */
namespace MineVik.MineVik
{
	public class PasscodeGracePeriodController
	{
		public enum PasscodeGracePeriodType
		{
			Default,
			AndroidAquarium,
			None
		}

		/// <summary>
		/// Created lazily by Controller; the private constructor starts it at Default.
		/// </summary>
		static PasscodeGracePeriodController _Controller;
		PasscodeGracePeriodType _CurrentGracePeriodType;

		public static PasscodeGracePeriodController Controller
		{
			get
			{
				if (_Controller == null)
				{
					_Controller = new PasscodeGracePeriodController();
				}

				return _Controller;
			}
		}

		public PasscodeGracePeriodType CurrentGracePeriodType
		{
			get
			{
				return _CurrentGracePeriodType;
			}

			set
			{
				_CurrentGracePeriodType = value;
			}
		}

		public int CurrentGracePeriod
		{
			get
			{
				return GracePeriodForType(CurrentGracePeriodType);
			}
		}

		PasscodeGracePeriodController()
		{
			_CurrentGracePeriodType = PasscodeGracePeriodType.Default;
		}

		public static int GracePeriodForType(PasscodeGracePeriodType type)
		{
			int currentGracePeriod = Program.GetPasscodeGracePeriod(type);
			
			// A stored value of 0 or less counts as unset. For AndroidAquarium it writes 600 and
			// returns whatever is read back. For None the default is itself 0, so the value is
			// written again on every call.
			if (currentGracePeriod <= 0)
			{
				Program.SetPasscodeGracePeriod(DefaultPeriodForGracePeriodType(type), type);
				currentGracePeriod = Program.GetPasscodeGracePeriod(type);
			}
			
			return currentGracePeriod;
		}

		static int DefaultPeriodForGracePeriodType(PasscodeGracePeriodType type)
		{
			int returnPeriod = 0;

			switch(type)
			{
				case PasscodeGracePeriodType.Default:
				default:
					returnPeriod = 120;
                    break;
				case PasscodeGracePeriodType.AndroidAquarium:
					returnPeriod = 600;
                    break;
				case PasscodeGracePeriodType.None:
					returnPeriod = 0;
                    break;
			}

			return returnPeriod;
		}
	}
}
