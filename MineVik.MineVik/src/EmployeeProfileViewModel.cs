/*
 * Loads and shows the profile of the employee whose ID is DataFactory.AuthenticatedEmpID. The
 * constructor sets that ID and calls RefreshProfile. RefreshProfile reads a per-user cached flag
 * recording whether the pull-down hint was shown, then calls FindEntity. FindEntity blanks the
 * visible fields and starts an asynchronous employee load. Its callback, EntityLoaded, stores the
 * employee and chains a second asynchronous load for the employee's locations. PopulateData copies
 * birthday, name, email and address into bound properties and plays the pull-down hint once per
 * user.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

using MineVik.Data;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Locations;
using MineVik.DataModel.Entities;
using MineVik.DataModel.Employees;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Locations;
using MineVik.Data.Employees;
using MineVik.DataModel.Core.Entities;
using MineVik.DataModel.Core.Employees;
using MineVik.Utility;
using MineVik.Data.Security;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;

namespace MineVik.MineVik
{
	/// <summary>
	/// Employee profile view model.
	/// </summary>
	public class EmployeeProfileViewModel : BaseProfileViewModel
	{
		Employee _employee;
		List<Location> _locations;

		public string IndexName{ get; private set;}

        /// <summary>
        /// Initializes a new instance of the <see cref="T:MineVik.MineVik.EmployeeProfileViewModel"/> class.
        /// </summary>
		public EmployeeProfileViewModel(string entity_id)
		{
			EntityID = global::MineVik.Data.Security.DataFactory.AuthenticatedEmpID;
			RefreshProfile();
		}
			
		public override void FindEntity()
		{
			IsContentBusy = true;
			ContentIndicatorMessage = Strings.ai_loading;
			// Fields are reset to a single space while loading, so values from an earlier load are
			// not left showing.
			ProfileMugshot.Birthday = " ";
			ProfileMugshot.Age = " ";
			Email = " ";
			Address = " ";

			global::MineVik.Data.Employees.DataFactory.GetEmployeeAsync(Program.GetOcean(), EntityID, new OceanAsyncCallback<IEmployee>(EntityLoaded));
			base.FindEntity();
		}

		private void EntityLoaded(IOceanAsyncResult<IEmployee> ar)
		{
			try {
				// The "as" cast gives null if the result is some other IEmployee type. Any
				// exception while reading the result or starting the next load goes to
				// ExceptionHandler.
				_employee = ar.Result as Employee;

				global::MineVik.Data.Employees.DataFactory.GetEmployeeLocationsAsync(Program.GetOcean(), EntityID, new OceanAsyncCallback<List<Location>>(LoadLocationsCallback));
			}
			catch(Exception ex) {
				ExceptionHandler.HandleException(ex, true);
			}
		}

		void LoadLocationsCallback(IOceanAsyncResult<List<Location>> ar)
		{
			// A null result leaves the previous Locations in place, and the bound list keeps what
			// it showed.
			if (ar != null && ar.Result != null)
				Locations = ar.Result;
		}

		/// <summary>
		/// Refreshs the profile.
		/// </summary>
		protected override void RefreshProfile()
		{
			base.RefreshProfile();

			EntityType = DataModel.Core.enumEntityType.Employee;

			var cache = Program.GetOceanCache();
			// The key joins "ShowPullDown", the entity type and the server's last authenticated
			// user. This lets each user on a server see the hint once, and PopulateData sets the
			// flag under the same key.
			ShowedPullDown = cache.GetEncryptedTempData<bool>(
				global::MineVik.Data.Core.FileCache.CacheScope.Server, "ShowPullDown" + DataModel.Core.enumEntityType.Employee.ToString() + Program.GetActiveServer().LastUserAuthenticated
			);

			FindEntity();

			this.OnProfileRefreshed();
		}

		protected override void PopulateData()
		{
			// A birth date equal to either sentinel value here is treated as unknown, and Birthday
			// and Age keep their blank placeholders.
			if (DateTime.Compare(_employee.BirthDate, new DateTime(1899, 12, 30)) != 0 && DateTime.Compare(_employee.BirthDate, DateTime.MinValue) != 0) {
				ProfileMugshot.Birthday = _employee.BirthDate.ToString(App.Locale.DateTimeFormat.ShortDatePattern);
				ProfileMugshot.Age = ProfileMugshotViewModel.CalculateAge(_employee.BirthDate, DateTime.Today);
			}

            if (!String.IsNullOrWhiteSpace(_employee.Called) && _employee.Called != String.Empty )
            {
                // IndexName is expected as "Last,First"; "Doe,Jane" with Called "JJ" gives "Jane
                // (JJ) Doe". A name without a comma leaves the name as it is.
                string[] nameParts = _employee.IndexName.Split(',');
                if (nameParts.Length > 1)
                    ProfileMugshot.Name = nameParts[1] + " ("+ _employee.Called + ") " + nameParts[0]; 
            }
				
			IndexName = _employee.IndexName;
			Email = _employee.DefaultEmail;
			// The address is formatted as the street on one line, then "City, State PostalCode" on
			// the next.
			Address = _employee.Address.Street + "\n" + _employee.Address.City + ", " + _employee.Address.State + " " + _employee.Address.PostalCode;

			// A non-blank email enables the email action and the drawer entry; a blank one dims
			// the action to half opacity and hides it.
			if (!String.IsNullOrWhiteSpace(Email))
			{
				EmailOpacity = 1.0;
				ShowEmailInDrawer = EmailEnabled = true;
			}
			else
			{
				EmailOpacity = 0.5;
				ShowEmailInDrawer = EmailEnabled = false;
			}

			ShowAddressInDrawer = !EmptyAddress(_employee.Address);


			this.OnAddNumbers(this._numbers);
            // The busy indicator is cleared only after all bound fields are set, so the content
            // appears complete.
            this.IsContentBusy = false;

			// On the first view for this user, the header is pulled down and then pulled up one
			// second later on a background task. The cached flag is set afterwards, so later
			// refreshes skip the hint.
			if (!ShowedPullDown)
			{
				this.OnAutoPullDown();

				Task.Run(async () =>
					{
						await Task.Delay(1000);
						this.OnAutoPullUp();

						Program.GetOceanCache().SetEncryptedTempData<bool>(
							global::MineVik.Data.Core.FileCache.CacheScope.Server, 
							"ShowPullDown" + DataModel.Core.enumEntityType.Employee.ToString() + Program.GetActiveServer().LastUserAuthenticated, 
							true);
					});
			}
		}

		#region Properties

		public List<Location> Locations
		{
			get { return _locations; }
			protected set
			{
				// This compares references: assigning the same list instance raises nothing, while
				// any new list raises Locations changed.
				if (_locations != value)
				{
					_locations = value;
					OnPropertyChanged("Locations");
				}
			}
		}
		#endregion

		protected override IEntity GetEntity()
		{
			return _employee;
		}

		protected override enumEntityType GetEntityType()
		{
			return enumEntityType.Employee;
		}

		protected override ImageSource GetDefaultImagePlaceHolder()
		{
			return ImageSource.FromFile("profile_default.png");
		}
	}
}
