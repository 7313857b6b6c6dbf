/*
 * Holds the state for entering a passcode twice. Characters build up in Input until there are
 * four, then confirm mode sends further characters to InputConfirm. At four confirm characters, a
 * match saves the passcode, loads doli items asynchronously and raises Saved on the main thread; a
 * mismatch resets everything and raises Errored. The four pin colours follow the active entry's
 * length for the dot indicators, and ClearDigitsCommand's CanExecute is refreshed after every
 * change.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using Xamarin.Forms;
using MineVik.DataModel.Core.Licensing;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Licensing;
using MineVik.Utility;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;

namespace MineVik.MineVik.ViewModels
{
	public class PasscodeSetupViewModel : BaseViewModel
	{
		#region Private Variables

		private string _input;
		private string _input_confirm;
		private string _directions;
		/// <summary>
		/// Decides which entry AddDigitCommand and ClearDigitsCommand act on.
		/// </summary>
		private bool _confirm_mode;

		private Color pin_one;
		private Color pin_two;
		private Color pin_three;
		private Color pin_four;

		#endregion

		public event EventHandler<EventArgs> Saved;
		public event EventHandler<EventArgs> Errored;

		#region Constructors

		public PasscodeSetupViewModel()
		{
			SetupVariables();
			// Appending goes through the property setters, whose four-character checks drive the
			// move to confirm mode and the final compare.
			AddDigitCommand = new Command<string>((string digit) => {
				if (_confirm_mode)
				{
					InputConfirm += digit;
				}
				else
				{
					Input += digit;
				}
			});
			ClearDigitsCommand = new Command((object nothing) => { 
				if(_confirm_mode)
				{
					InputConfirm = "";
				} else {
					Input = "";
				}
			}, (object nothing) => {

				// Clear is enabled only while the active entry holds at least one character.
				return _confirm_mode ? InputConfirm.Length > 0 : Input.Length > 0;
			});
		}
		#endregion

		#region Private Methods

		private void SavePasscode()
		{
			PageIndicatorMessage = global::MineVik.MineVik.Resources.Strings.ai_saving_passcode;
			IsPageBusy = true;
			try
			{
				Program.SavePasscode(InputConfirm);
				// The page stays busy until DoliItemsLoaded runs; failures from the save or from
				// starting the load go to ExceptionHandler.
				DataFactory.GetDoliItemsAsync(Program.GetOcean(), DoliItemsLoaded);
			}
			catch(Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		private void DoliItemsLoaded(IOceanAsyncResult<Dictionary<string, IDoliItem>> result)
		{
			IsPageBusy = false;
			Program.SetDoliItems(result.Result);

			// The load callback may arrive off the UI thread, so Saved is raised through the main
			// thread for the page's popup and navigation.
			Device.BeginInvokeOnMainThread(() => {
				OnSaved();
			});
		}

		#endregion

		#region Public Properties

		public ICommand AddDigitCommand  { get; protected set; }
		public ICommand ClearDigitsCommand { get; protected set; }

		public string Input {
			
			get { return _input; }
			
			protected set {

				if (_input != value) {

					_input = value;
					// Updates the dot colours rather than raising a change for Input itself; for
					// example, going from "12" to "123" colours PinThree.
					CalculatePin(_input.Length);

					// Input keeps its four characters for the later compare, while the dots are
					// cleared for the second pass.
					if (_input.Length == 4)
					{
						_confirm_mode = true;
						ClearPin();
						Directions = global::MineVik.MineVik.Resources.Strings.enter_passcode_again;
					}
					(ClearDigitsCommand as Command).ChangeCanExecute();
				}
			}
		}

		public string InputConfirm {
			
			get { return _input_confirm; }
			
			protected set {

				if (_input_confirm != value) {

					_input_confirm = value;
					CalculatePin(_input_confirm.Length);

					if (_input_confirm.Length == 4) {
						// A CompareTo result of 0 counts the two entries as equal.
						if (Input.CompareTo(_input_confirm) == 0) {
							SavePasscode();
						}
						else {
							// On a mismatch, both entries, the mode and the prompt reset, so the
							// user starts again from the first entry.
							SetupVariables();
							OnErrored();
						}
					}
					(ClearDigitsCommand as Command).ChangeCanExecute();
				}
			}
		}

		public string Directions {
			get { return _directions; }
			protected set {
				if (_directions != value) {
					_directions = value;
					OnPropertyChanged("Directions");
				}
			}
		}

		public Color PinOne
		{
			get
			{
				return pin_one;
			}
			protected set
			{
				if (pin_one != value)
				{
					pin_one = value;
					OnPropertyChanged("PinOne");
				}
			}
		}
		public Color PinTwo
		{
			get
			{
				return pin_two;
			}
			protected set
			{
				if (pin_two != value)
				{
					pin_two = value;
					OnPropertyChanged("PinTwo");
				}
			}
		}
		public Color PinThree
		{
			get
			{
				return pin_three;
			}
			protected set
			{
				if (pin_three != value)
				{
					pin_three = value;
					OnPropertyChanged("PinThree");
				}
			}
		}
		public Color PinFour
		{
			get
			{
				return pin_four;
			}
			protected set
			{
				if (pin_four != value)
				{
					pin_four = value;
					OnPropertyChanged("PinFour");
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Writes the backing fields rather than the setters, so no four-character check or
		/// ChangeCanExecute runs. This matters in the constructor, where it runs before
		/// ClearDigitsCommand exists.
		/// </summary>
		private void SetupVariables()
		{
			_input = "";
			_input_confirm = "";
			_confirm_mode = false;
			ClearPin();
			Directions = global::MineVik.MineVik.Resources.Strings.enter_passcode;
		}

		private void ClearPin()
		{
			PinOne = Color.White;
			PinTwo = Color.White;
			PinThree = Color.White;
			PinFour = Color.White;
		}

		/// <summary>
		/// Colours only the dot at position count and relies on the entry growing one character at
		/// a time, so earlier dots stay coloured. A count of 0, from clearing, whitens all four.
		/// </summary>
		private void CalculatePin(int count)
		{

			if (count == 0)
			{
				PinOne = Color.White;
				PinTwo = Color.White;
				PinThree = Color.White;
				PinFour = Color.White;
			}
			else if (count == 1)
			{
				PinOne = Color.FromHex(global::MineVik.MineVik.Resources.Colors.btn_passcode_digit_bg);
			}
			else if (count == 2)
			{
				PinTwo = Color.FromHex(global::MineVik.MineVik.Resources.Colors.btn_passcode_digit_bg);
			}
			else if (count == 3)
			{
				PinThree = Color.FromHex(global::MineVik.MineVik.Resources.Colors.btn_passcode_digit_bg);
			}
			else if (count == 4)
			{
				PinFour = Color.FromHex(global::MineVik.MineVik.Resources.Colors.btn_passcode_digit_bg);
			}
		}
		#endregion

		#region Event Handlers

		private void OnSaved()
		{
			if (Saved != null)
			{
				Saved(this, EventArgs.Empty);
			}
		}

		private void OnErrored()
		{
			if (Errored != null)
			{
				Errored(this, EventArgs.Empty);
			}
		}

		#endregion
	}
}
