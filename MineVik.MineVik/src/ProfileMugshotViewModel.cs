/*
 * Holds the display fields of a profile header (name, formatted birthday, age text, id and a
 * picture) for data binding. Assigning Entity fills name, birthday and age, and resets the picture
 * to the bundled default. LoadDefaultImage then requests a 96x96 picture; its callback stores any
 * bytes it gets and raises DefaultImageLoaded. DefaultImageSource is built lazily from whatever
 * bytes are held at the time it is read.
 */
using MineVik.Data.Core.Ocean;
using MineVik.Data.Images;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Entities;
using MineVik.MineVik.ViewModels;
using MineVik.Utility;
using System;
using System.IO;
using Xamarin.Forms;
using Strings = MineVik.MineVik.Resources.Strings;

namespace MineVik.MineVik
{
	public class ProfileMugshotViewModel : BaseViewModel
	{
		#region Fields

		private IEntity _Entity = null;
		private string _Name;
		private string _Birthday;
		private string _Age;
		private string _Id;

		private byte[] _DefaultImage = null;
		private ImageSource _DefaultImageSource = null;
		private bool _IsDefaultImageBusy = false;
		private bool _ShowId = false;
		#endregion

		#region Events

		public event EventHandler<EventArgs> DefaultImageLoaded;

		#endregion

		#region Constructors
		public ProfileMugshotViewModel()
		{
			_Name = "";
			_Birthday = "";
			_Age = "";
			_Id = "";
			_ShowId = false;
		}
		#endregion

		#region Calculations

		/// <summary>
		/// Returns "" when Cday falls before Bday; otherwise whole years plus leftover months, e.g.
		/// 2000-01-15 to 2010-03-20 gives 10 years 2 months.
		/// </summary>
		public static string CalculateAge(DateTime Bday, DateTime Cday)
		{
			if (Cday.Year - Bday.Year > 0 ||
            (Cday.Year - Bday.Year == 0 && (Bday.Month < Cday.Month || ((Bday.Month == Cday.Month) && Bday.Day <= Cday.Day))))
			{
				int years, months;
				int daysInBdayMonth = DateTime.DaysInMonth(Bday.Year, Bday.Month);
				// Days left in the birth month plus days into the current month; dividing by the
				// birth month's length gives 1 only when Cday.Day >= Bday.Day, which adds one
				// completed month.
				int remDays = Cday.Day + (daysInBdayMonth - Bday.Day);

				if (Cday.Month > Bday.Month)
				{
					years = Cday.Year - Bday.Year;
					// Trace for 2000-01-15 to 2010-03-20: remDays = 20 + 16 = 36, 36 / 31 = 1, so
					// months = 3 - 2 + 1 = 2.
					months = Cday.Month - (Bday.Month + 1) + Math.Abs(remDays / daysInBdayMonth);
				}
				else if (Cday.Month == Bday.Month)
				{
					if (Cday.Day >= Bday.Day)
					{
						years = Cday.Year - Bday.Year; 
						months = 0;
					}
					else
					{
						// The birthday month has come round but not the day yet, so the last year
						// is incomplete and 11 full months have passed.
						years = Cday.Year - 1 - Bday.Year; 
						months = 11;
					}
				}
				else
				{
					years = Cday.Year - 1 - Bday.Year;
					// For 2000-10-05 to 2010-03-07 this gives years 9 and months 3 + 1 + (7 + 26)
					// / 31 = 5.
					months = Cday.Month + (11 - Bday.Month) + Math.Abs(remDays / daysInBdayMonth);
				}

				// Result //
				if (months == 0)
				{
					return years.ToString() + Strings.yrs_old;
				}
				else
				{
					return years.ToString() + Strings.yrs + months.ToString() + Strings.mos_old;
				}
			}
			else
			{
				return "";
			}

		}

		public IEntity Entity
		{
			get
			{
				return _Entity;
			}
			set
			{
				// The new value must be non-null, because its Name is read right away. Id and
				// ShowId are not taken from the entity.
				if (_Entity != value)
				{
					_Entity = value;

					Name = _Entity.Name;
					// A birth date of 1899-12-30 is treated as "no birth date", which leaves
					// Birthday and Age empty.
					if (DateTime.Compare(_Entity.BirthDate, new DateTime(1899, 12, 30)) != 0)
					{
						Birthday = _Entity.BirthDate.ToString(App.Locale.DateTimeFormat.ShortDatePattern);
						Age = CalculateAge(_Entity.BirthDate, DateTime.Today);
					}
					else
					{
						Birthday = "";
						Age = "";
					}
					// Drops any picture from the previous entity so the bundled default shows
					// until LoadDefaultImage delivers a new one.
					DefaultImage = null;
				}
			}
		}

		public string Name
		{
			get
			{
				return _Name;
			}

			set
			{
				if (_Name != value)
				{
					_Name = value;
					OnPropertyChanged("Name");
				}
			}
		}

		public string Birthday
		{
			get
			{
				return _Birthday;
			}

			set
			{
				if (_Birthday != value)
				{
					_Birthday = value;
					OnPropertyChanged("Birthday");
				}
			}
		}

		public string Age
		{
			get
			{
				return _Age;
			}

			set
			{
				if (_Age != value)
				{
					_Age = value;
					OnPropertyChanged("Age");
				}
			}
		}

		public string Id 
		{
			get 
			{ 
				return _Id; 
			}

			set
			{
				if (_Id != value)
				{
					_Id = value;
					OnPropertyChanged("Id");
				}
			}
		}

		public bool ShowId
		{
			get
			{
				return _ShowId;
			}

			set
			{
				if (_ShowId != value)
				{
					_ShowId = value;
					OnPropertyChanged("ShowId");
				}
			}
		}

		public byte[] DefaultImage
		{
			get
			{
				return _DefaultImage;
			}

			set
			{
				if (_DefaultImage != value)
				{
					_DefaultImage = value;
					// Clears the cached source so the next DefaultImageSource read rebuilds it
					// from the new bytes.
					_DefaultImageSource = null;
					OnPropertyChanged("DefaultImage");
					OnPropertyChanged("DefaultImageSource");
				}
			}
		}
		#endregion

		#region View Bindings

		public ImageSource DefaultImageSource
		{
			get
			{
				if (_DefaultImageSource == null)
				{
					if (_DefaultImage != null)
					{
						// The stream factory reads _DefaultImage each time it runs, not when the
						// source is created.
						_DefaultImageSource = ImageSource.FromStream(() => new MemoryStream(_DefaultImage));
					}
					else
					{
						_DefaultImageSource = ImageSource.FromFile("profile_default.png");
					}
				}
				return _DefaultImageSource;
			}
			set
			{
				if (_DefaultImageSource != value)
				{
					_DefaultImageSource = value;
					OnPropertyChanged("DefaultImageSource");
				}
			}
		}
		#endregion

		#region Methods

		public void LoadDefaultImage(string entity_id, enumEntityType entityType)
		{
            int nWidth = 96;
            int nHeight = 96;

            if (Program.FeatureSupported(enumAppFeature.DIBase))
            {
				DataFactory.GetEntityDefaultImageAsync(Program.GetOcean(), entity_id, entityType, nWidth, nHeight, new OceanAsyncCallback<byte[]>(this.LoadDefaultImageCallback));
            }
            else
            {
                // Without the feature the callback runs at once with no result, so the picture is
                // unchanged but DefaultImageLoaded still fires.
                LoadDefaultImageCallback(null);
            }
        }

		protected void LoadDefaultImageCallback(IOceanAsyncResult<Byte[]> ar)
        {
            try
            {
                IsDefaultImageBusy = false;

                // A cancelled, empty or missing result keeps the current picture.
                if (ar != null && ar.Cancel == false && ar.Result != null && ar.Result.Length > 0)
                {
                    DefaultImage = ar.Result;
                }
                if (DefaultImageLoaded != null)
                {
                    DefaultImageLoaded(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // Errors from setters or event handlers are passed to ExceptionHandler and not
                // rethrown to the caller.
                ExceptionHandler.HandleException(ex, true);
            }
        }

		public bool IsDefaultImageBusy
		{
			get
			{
				return _IsDefaultImageBusy;
			}
			set
			{
				// Raises a change on every assignment, even when the value is the same.
				_IsDefaultImageBusy = value;
				OnPropertyChanged("IsDefaultImageBusy");
			}
		}

		#endregion
	}
}
