/*
 * Drives a tablet kiosk screen where patients sign themselves in at a chosen practice location. It
 * exposes bindable visibility, color and text properties, plus events that the page handles.
 * Construction restores today's signed-in appointment ids from the cache, then either loads the
 * employee's locations or raises a device warning. Picking a location fetches its sign-in options,
 * which choose the background and the input mode: patient list, keyboard or unsupported. Every
 * server call is asynchronous and completes in a callback that updates properties and clears the
 * busy flag; all sign-in paths end in PatientSignedIn, which records the appointment, builds the
 * message to show and, for face matches, sends the captured image back as training data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Diagnostics.Contracts;

using Xamarin.Forms;

using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Models;
using MineVik.DataModel;
using MineVik.DataModel.PatientSignIn;
using MineVik.DataModel.Images;
using MineVik.Data.Core.Ocean;
using MineVik.Data.PatientSignIn;
using MineVik.MineVik.Models;
using MineVik.MobileShared;
using MineVik.MineVik.Resources;
using MineVik.DataModel.Locations;
using MineVik.Utility;
using MineVik.MobileShared.Utils;


using SecurityDataFactory = MineVik.Data.Security.DataFactory;
using EmployeesDataFactory = MineVik.Data.Employees.DataFactory;
using Color = Xamarin.Forms.Color;

namespace MineVik.MineVik.ViewModels
{
	/// <summary>
	/// Later callbacks read per-session state: the selected location id, the loaded options and the
	/// pending recognition result. LocationSelected must run before any sign-in method, since those
	/// methods send selected_loc_id and PatientSignedIn reads options.
	/// </summary>
	public class PatientSignInViewModel : BaseViewModel
	{

		/// <summary>
		/// Seconds a result message stays up, copied from ShowMessageSeconds through DisplayDelay.
		/// </summary>
		private int display_delay;
		private string practice_text;
		private string signin_prompt;
		/// <summary>
		/// Today's date converted to UTC and formatted MM.dd.yyyy; it keys the cached list of
		/// signed-in appointment ids, so a new day starts a new list.
		/// </summary>
		private string cache_key;

		private int p_text_size;
		private int p_greeting_size;

		bool patient_list_vis;
		bool signin_prompt_vis;
		bool scanner_vis;
		bool background_img_vis;
		bool practice_text_vis;
		bool non_support_vis;
		bool keyboard_vis;
		bool face_preview_vis;
		bool face_detection;
		bool face_rec_feature_supported;
		bool os_supported;
		bool camera_permission;

		string selected_loc_id;
		string selected_patient_name;

		byte[] background_img_data;

		Color text_color;
		Color bg_color;
		public Color DefaultBGColor { get; protected set; }

		/// <summary>
		/// Recognizer used when starting model training; it stays Eigen until SelectedFaceAlgorithm
		/// picks another.
		/// </summary>
		enumFaceRecognizer face_algorithm = enumFaceRecognizer.Eigen;
		List<Location> location_list;

		/// <summary>
		/// Re-fetches today's appointments for the kiosk list; it is created in AppointmentsLoaded
		/// and stopped by ExitPatientSignIn.
		/// </summary>
		MobileShared.Utils.Timer RefreshPatientListTimer;

		/// <summary>
		/// Sign-in options of the selected location; null until OptionsLoaded succeeds, and read
		/// again by PatientSignedIn to decide how to refresh the list.
		/// </summary>
		LocationSignInOptions options;

		/// <summary>
		/// Last patient chosen from the list; when non-null, a successful kiosk sign-in re-fetches
		/// the whole list instead of removing one row.
		/// </summary>
		PatientSignInItem patient_list_patient_item;

		ObservableCollection<PatientSignInItem> patient_list_source;

		ObservableCollection<SelectableIdItem> face_algorithm_source;

		/// <summary>
		/// Id of the background training job that check_job_status_timer polls; the QA and regular
		/// training paths share both this id and the timer.
		/// </summary>
		Guid model_training_job_id;

		MobileShared.Utils.Timer check_job_status_timer;

		/// <summary>
		/// Appointment ids signed in today, loaded from and saved back to the cache; face matches
		/// for these appointments are ignored.
		/// </summary>
		List<Guid> signed_in_appts;

		/// <summary>
		/// Face image sent for recognition; while it is non-null, PatientSignedIn submits it as
		/// extra training data for the matched patient.
		/// </summary>
		byte[] recognized_face_data;
		FaceRecognitionResult recognized_face;

		public event EventHandler<ContentEventArgs> DisplayMessage;
		public event EventHandler<EventArgs> LocationsLoaded;
		public event EventHandler<ContentEventArgs> PromptBirthday;
        public event EventHandler<ContentEventArgs> ScrollToTime;
		public event EventHandler<ContentEventArgs> PromptRecognized;
		public event EventHandler<EventArgs> DisplayWarning;
		public event EventHandler<EventArgs> DisplayExitReminder;
		public event EventHandler<ContentEventArgs> QAModelTrainedE;
		public event EventHandler<EventArgs> PromptCameraPermissionRequest;

        /// <summary>
        /// The Ids 0, 1 and 2 are the keys SelectedFaceAlgorithm maps to Eigen, Fischer and LBPH;
        /// Eigen starts selected to match the face_algorithm default.
        /// </summary>
        public PatientSignInViewModel()
		{

			FaceAlgorithms = new ObservableCollection<SelectableIdItem>();
			FaceAlgorithms.Add(new SelectableIdItem()
			{
				Id = "0",
				Title = "Eigen",
				IsSelected = true
			});

			FaceAlgorithms.Add(new SelectableIdItem()
			{
				Id = "1",
				Title = "Fisher",
				IsSelected = false
			});

			FaceAlgorithms.Add(new SelectableIdItem()
			{
				Id = "2",
				Title = "LBPH",
				IsSelected = false
			});

			PatientListSource = new ObservableCollection<PatientSignInItem>();

			PracticeText = string.Empty;
			PracticeTextVis = false;
			SignInPrompt = string.Empty;
			SignInPromptVis = false;
			PatientListVis = false;
			ScannerVis = false;
			KeyboardVis = false;
			NonSupportVis = false;

			BackgroundImgData = null;
			BackgroundImgVis = false;
			DefaultBGColor = Color.FromHex("0B008B");
			BackgroundColor = DefaultBGColor;

			FacePreviewVis = false;
			FaceDetection = false;
			TextColor = Color.White;

			this.cache_key = Program.DateNow.Date.ToUniversalTime().ToString("MM.dd.yyyy");

			// The list is read before ClearPatientSignInCache and written back after it, so
			// today's entry is restored whatever the clear removes.
			signed_in_appts = Program.GetCache().GetPatientSignInData<List<Guid>>(cache_key);

			Program.GetCache().ClearPatientSignInCache();
			Program.GetCache().SetPatientSignInData<List<Guid>>(cache_key, signed_in_appts);

			// On iOS, os_supported comes from a version check against 11.0; on other platforms it
			// stays true.
			var os = DependencyService.Get<IDeviceHelper>().GetOSVersion();
			os_supported = true;
			if (Device.RuntimePlatform == Device.iOS)
			{
				os_supported = os.CheckAgainstOSVersion(11, 0);
			}

			// Only tablets go on to load locations; phones and other idioms just get the device
			// warning.
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				LoadLocations();
			}
			else
			{
				PromptWarningAboutDevice();
			}
		}

		/// <summary>
		/// Selects the item whose Id equals the given one and clears the rest, maps that Id to a
		/// recognizer, and immediately starts model training for today at the selected location;
		/// QAModelStartedTraining handles the reply. An Id outside 0 to 2 still starts training,
		/// using the previous recognizer.
		/// </summary>
		public void SelectedFaceAlgorithm(SelectableIdItem algorithm)
		{
			foreach (var a in FaceAlgorithms)
			{
				a.IsSelected = false;
				if (a.Id.Equals(algorithm.Id))
				{
					a.IsSelected = true;
					if (a.Id.Equals("0"))
					{
						face_algorithm = enumFaceRecognizer.Eigen;
					}
					else if (a.Id.Equals("1"))
					{
						face_algorithm = enumFaceRecognizer.Fischer;
					}
					else if (a.Id.Equals("2"))
					{
						face_algorithm = enumFaceRecognizer.LBPH;
					}

					DataFactory.StartModelTrainingAsync(Program.GetOcean(), face_algorithm, Program.DateNow.Date.ToUniversalTime(), 0, 0, selected_loc_id, QAModelStartedTraining);
				}
			}
		}

		/// <summary>
		/// Reads the camera permission first, then shows the busy indicator and requests the
		/// authenticated employee's locations; LoadLocationsCallback clears the busy flag.
		/// </summary>
		public async void LoadLocations()
		{
			camera_permission = await App.Current.GetCameraPermissionStatus();

			IsPageBusy = true;
			PageIndicatorMessage = Strings.ai_loading_locations;
			var emp_id = SecurityDataFactory.AuthenticatedEmpID;
			EmployeesDataFactory.GetEmployeeLocationsAsync(Program.GetOcean(), emp_id, LoadLocationsCallback);
		}

		/// <summary>
		/// A cancelled request only clears the busy flag: LocationList is left as it was and no
		/// event is raised.
		/// </summary>
		void LoadLocationsCallback(IOceanAsyncResult<List<Location>> ar)
		{
			IsPageBusy = false;
			if (!ar.Cancel)
			{
				LocationList = ar.Result;
				OnLocationsLoaded();
			}
		}

		/// <summary>
		/// The busy flag is cleared and DisplayWarning is raised from a thread-pool task after a
		/// delay of about 200 ms, so handlers run off the main thread.
		/// </summary>
		void PromptWarningAboutDevice()
		{
			IsPageBusy = true;
			PageIndicatorMessage = Strings.ai_setting_up;
			Task.Run(async () =>
			{
				await Task.Delay(200);
				IsPageBusy = false;
				OnDisplayWarning();
			});
		}

		/// <summary>
		/// Entry point after the user picks a location; every later server call uses the id stored
		/// here.
		/// </summary>
		public void LocationSelected(Location loc)
		{
			selected_loc_id = loc.ID;
			SetupLocationSignIn();
		}

		void SetupLocationSignIn()
		{
			IsPageBusy = true;
			PageIndicatorMessage = Strings.ai_setting_up;
			DataFactory.GetPracticeLocationSignInOptionsByLocIDAsync(Program.GetOcean(), selected_loc_id, OptionsLoaded);
		}

		/// <summary>
		/// Rebuilds the screen from the location's options: background, sizes, scanner, prompt and
		/// input mode. A null result only clears the busy flag, leaving the list empty and the rest
		/// of the screen as it was.
		/// </summary>
		void OptionsLoaded(IOceanAsyncResult<LocationSignInOptions> result)
		{
			PatientListSource.Clear();

			if (result != null && result.Result != null)
			{
				options = result.Result;

				// Image styles need non-empty image data, otherwise the default background stays.
				// The Solid style sets its color only when there is practice text, so Solid
				// without text also keeps the default.
				if (options.BgStyle == LocationSignInOptions.BackgroundStyle.Image
				   || options.BgStyle == LocationSignInOptions.BackgroundStyle.ImageTranslucent)
				{
					if (options.ImageData != null && options.ImageData.Length > 0)
					{
						BackgroundImgVis = true;
						BackgroundImgData = options.ImageData;
						BackgroundColor = Color.Transparent;
					}

				}
				else if (options.BgStyle == LocationSignInOptions.BackgroundStyle.Solid
				             && !string.IsNullOrEmpty(options.PracticeText))
				{
					PracticeTextVis = true;
					PracticeText = options.PracticeText;
					BackgroundColor = Utilities.ColorFromRGB(options.BackgroundColor);
				}

				DisplayDelay = options.ShowMessageSeconds;

				// Zero means unset: a practice text size of 0 becomes 64 and a greeting size of 0
				// becomes 32.
				PracticeTextSize = options.PracticeTextSize.Equals(0) ? 64 : options.PracticeTextSize;
				PracticeGreetingSize = options.PracticeGreetingSize.Equals(0) ? 32 : options.PracticeGreetingSize;

				// The QR scanner shows only when the MOBase feature is supported and the options
				// do not disable QR codes.
				ScannerVis = Program.FeatureSupported(enumAppFeature.MOBase)
				             && !options.DisableQRCode;

				TextColor = Utilities.ColorFromRGB(options.FontColor);

				face_rec_feature_supported = false;

				// new override text feature
				if (!string.IsNullOrEmpty(options.SignInPromptOverride))
				{
					SignInPromptVis = true;
					SignInPrompt = options.SignInPromptOverride;
				}

				// Kiosk mode returns early. AppointmentsLoaded then clears the busy flag, raises
				// the exit reminder and may start training, mirroring the tail of this method.
				if (options.InputDevice == PatientSignInDevice.Kiosk)
				{
					PatientListVis = true;

					DataFactory.GetListOfAppointmentsAsync(Program.GetOcean(), 
					                                       new List<string>
					{
						selected_loc_id
					},
					                                       Program.DateNow.Date.ToUniversalTime(), 
					                                       AppointmentsLoaded);
					return;
				}
				else if (options.InputDevice != PatientSignInDevice.Keyboard)
				{
					TextColor = Color.White;
					BackgroundColor = DefaultBGColor;
					BackgroundImgVis = false;

					PracticeTextVis = false;
					ScannerVis = false;
					SignInPromptVis = false;
					FacePreviewVis = false;

					NonSupportVis = true;
				}
				else
				{
					KeyboardVis = true;
				}

				IsPageBusy = false;
				OnDisplayExitReminder();

				// Training is started only when face_rec_feature_supported is true;
				// ModelStartTraining handles the reply.
				if (face_rec_feature_supported)
					DataFactory.StartModelTrainingAsync(Program.GetOcean(), face_algorithm, Program.DateNow.Date.ToUniversalTime(), 0, 0, selected_loc_id, ModelStartTraining);
			} 
			else
			{
				IsPageBusy = false;
			}
		}

		/// <summary>
		/// Fills the list, then creates a ten-minute refresh timer whose tick re-fetches today's
		/// appointments into RefreshAppointmentsLoaded and starts the timer again.
		/// </summary>
		void AppointmentsLoaded(IOceanAsyncResult<List<PatientSignInAppointment>> result)
		{
			PatientListSource.Clear();

			if (result != null && result.Result != null)
			{
				UpdateAppointmentList(result.Result);
			}

			// The tick does nothing once selected_loc_id or the timer reference is null, and it
			// restarts the timer only after sending the request.
			RefreshPatientListTimer = new MobileShared.Utils.Timer(TimeSpan.FromMinutes(10), () =>
			{
				if (selected_loc_id != null && RefreshPatientListTimer != null)
				{
					IsPageBusy = true;
					PageIndicatorMessage = Strings.ai_updating_list;
					DataFactory.GetListOfAppointmentsAsync(Program.GetOcean(), 
					                                       new List<string>
					{
						selected_loc_id
					},
					                                       Program.DateNow.Date.ToUniversalTime(),
					                                       RefreshAppointmentsLoaded);

					RefreshPatientListTimer.Start();
				}
			});
			RefreshPatientListTimer.Start();

			IsPageBusy = false;
			OnDisplayExitReminder();

			if (face_rec_feature_supported)
				DataFactory.StartModelTrainingAsync(Program.GetOcean(), face_algorithm, Program.DateNow.Date.ToUniversalTime(), 0, 0, selected_loc_id, ModelStartTraining);
		}

		/// <summary>
		/// Does the same list rebuild as AppointmentsLoaded without creating a new timer; the Clear
		/// runs before the result check, so a failed refresh leaves the list empty.
		/// </summary>
		void RefreshAppointmentsLoaded(IOceanAsyncResult<List<PatientSignInAppointment>> result)
		{
			PatientListSource.Clear();

			if (result != null && result.Result != null)
			{
				UpdateAppointmentList(result.Result);
			}

			IsPageBusy = false;
		}

		/// <summary>
		/// Builds list rows on the main thread and picks the row to scroll to. The first row starts
		/// as the target; a later row replaces it only if its UTC time of day is before the cutoff
		/// and after the current target. Example at 10:00 with rows 8:00, 9:00, 9:30, 11:00: the
		/// cutoff is 9:45, the target moves 8:00, 9:00, 9:30, and 11:00 is skipped, so ScrollToTime
		/// gets 9:30.
		/// </summary>
		void UpdateAppointmentList(List<PatientSignInAppointment> list)
		{
			try
			{
				PatientSignInItem scroll_to = null;
				// The cutoff is the UTC time of day fifteen minutes before now; rows are compared
				// by their own UTC time of day only, so dates play no part.
				TimeSpan current_time = Program.DateNow.AddMinutes(-15).ToUniversalTime().TimeOfDay;

				if (list.Count > 0)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						foreach (var appt in list)
						{
							// The title falls back to first and last name joined by a space when
							// FullName is empty; the time string uses the h:mm tt pattern, such as
							// 9:05 AM.
							PatientSignInItem temp = new PatientSignInItem()
							{
								Title = string.IsNullOrEmpty(appt.FullName) ? appt.FirstName + " " + appt.LastName : appt.FullName,
								AppointmentID = appt.AppointmentID,
								AppointmentTime = appt.AppointmentTime,
								AppointmentTimeStr = appt.AppointmentTime.ToString("h:mm tt"),
								PatientID = appt.PatientID,
								PatientBirthday = appt.PatientBirthdate
							};

							PatientListSource.Add(temp);

							if (scroll_to == null)
							{
								scroll_to = temp;
							}
							else
							{
								// we've already passed scroll to
								if (temp.AppointmentTime.ToUniversalTime().TimeOfDay < current_time)
								{
									// if the appt is later in the day than scroll to
									if (temp.AppointmentTime.ToUniversalTime().TimeOfDay > scroll_to.AppointmentTime.ToUniversalTime().TimeOfDay)
									{
										scroll_to = temp;
									}
								}
							}
						}

						if (PatientListSource.Count > 0 && scroll_to != null)
						{
							OnScrollToTime(scroll_to);
						}
					});
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Handles the reply to training started from SelectedFaceAlgorithm. While training, it
		/// stores the job id and polls the job status every five seconds into QAModelTrained. When
		/// training is already completed, it shows the face preview if supported and re-enables
		/// detection. A Training reply without a job id starts no polling.
		/// </summary>
		void QAModelStartedTraining(IOceanAsyncResult<ResponseMessage> result)
		{
			if (result != null && result.Result != null)
			{
				if (result.Result.TrainingStatus == enumModelTrainingStatus.Training)
				{
					if (result.Result.JobId != null)
					{
						model_training_job_id = result.Result.JobId.GetValueOrDefault();

						// The tick stops the timer before asking for the job status, so a new
						// query is sent only after QAModelTrained restarts the timer.
						check_job_status_timer = 
							new MobileShared.Utils.Timer(TimeSpan.FromSeconds(5), () =>
							{
								check_job_status_timer.Stop();
								DataFactory.GetBackGroundJobStatusAsync(Program.GetOcean(), model_training_job_id, QAModelTrained);
							});
						
						check_job_status_timer.Start();
					}

				}
				else if (result.Result.TrainingStatus == enumModelTrainingStatus.Completed)
				{
					FacePreviewVis = face_rec_feature_supported;
					RestartFaceDetection();
				}
			}
		}

		/// <summary>
		/// Completed shows the preview, restarts detection and raises QAModelTrainedE with the
		/// recognizer. Error stops polling. Any other status restarts the timer for another
		/// five-second wait.
		/// </summary>
		void QAModelTrained(IOceanAsyncResult<ResponseMessage> result)
		{
			if (result != null && result.Result != null)
			{
				if (result.Result.TrainingStatus == enumModelTrainingStatus.Completed)
				{
					FacePreviewVis = face_rec_feature_supported;
					RestartFaceDetection();
					OnQAModelTrained(face_algorithm);
				}
				else if (result.Result.TrainingStatus != enumModelTrainingStatus.Error)
				{
					check_job_status_timer.Start();
				}
			}
		}

		/// <summary>
		/// Same flow as QAModelStartedTraining, for training started after location setup, except
		/// that poll results go to ModelTrained, which raises no event.
		/// </summary>
		void ModelStartTraining(IOceanAsyncResult<ResponseMessage> result)
		{
			if (result != null && result.Result != null)
			{
				if (result.Result.TrainingStatus == enumModelTrainingStatus.Training)
				{
					if (result.Result.JobId != null)
					{
						model_training_job_id = result.Result.JobId.GetValueOrDefault();

						check_job_status_timer =
							new MobileShared.Utils.Timer(TimeSpan.FromSeconds(5), () =>
							{
								check_job_status_timer.Stop();
								DataFactory.GetBackGroundJobStatusAsync(Program.GetOcean(), model_training_job_id, ModelTrained);
							});

						check_job_status_timer.Start();
					}

				}
				else if (result.Result.TrainingStatus == enumModelTrainingStatus.Completed)
				{
					FacePreviewVis = face_rec_feature_supported;
					RestartFaceDetection();
				}
			}
		}

		/// <summary>
		/// Completed ends polling and re-enables detection; Error ends it with no message; any
		/// other status polls again.
		/// </summary>
		void ModelTrained(IOceanAsyncResult<ResponseMessage> result)
		{
			if (result != null && result.Result != null)
			{
				if (result.Result.TrainingStatus == enumModelTrainingStatus.Completed)
				{
					FacePreviewVis = face_rec_feature_supported;
					RestartFaceDetection();
				}
				else if (result.Result.TrainingStatus != enumModelTrainingStatus.Error)
				{
					check_job_status_timer.Start();
				}
			}
		}

		/// <summary>
		/// Shows the preview only if the face feature is supported; detection itself is switched
		/// through FaceDetection or RestartFaceDetection.
		/// </summary>
		public void CameraPermissionGranted()
		{
			FacePreviewVis = face_rec_feature_supported;
		}

		/// <summary>
		/// Turns detection off so no further frames are sent while this request is pending, drops
		/// any earlier match and keeps the image for later training augmentation.
		/// </summary>
		public void RecognizePatientFace(byte[] face_data)
		{
			FaceDetection = false;
			recognized_face = null;
			recognized_face_data = face_data;
			DataFactory.RecognizePatientAsync(Program.GetOcean(), face_data, selected_loc_id, OnRecognizedPatientFace);
		}

		/// <summary>
		/// A match counts only when both the patient and appointment ids are set and the
		/// appointment is not in signed_in_appts. The name is then raised through PromptRecognized,
		/// and detection stays off until the user answers. Any other outcome drops the image and
		/// turns detection back on when the preview is visible.
		/// </summary>
		void OnRecognizedPatientFace(IOceanAsyncResult<FaceRecognitionResult> result)
		{
			if (result != null && result.Result != null)
			{
				var r = result.Result;
				if (!NullHelpers.IsNullGuid(r.PatId)
				    && !NullHelpers.IsNullGuid(r.AppointmentId))
				{
					if (!signed_in_appts.Contains(r.AppointmentId.Value))
					{
						recognized_face = r;
						OnPromptRecognized(recognized_face.PatName);
					}
					else
					{
						recognized_face_data = null;
						FaceDetection = FacePreviewVis;
					}
				}
				else
				{
					recognized_face_data = null;
					FaceDetection = FacePreviewVis;
				}
			}
			else
			{
				recognized_face_data = null;
				FaceDetection = FacePreviewVis;
			}
		}

		/// <summary>
		/// Signs in the match kept by OnRecognizedPatientFace, so it must follow a successful
		/// match. Ids are formatted with the B specifier (in braces), as the list path does, and a
		/// missing id is passed as null.
		/// </summary>
		public void ConfirmRecognizedPatient()
		{
			IsPageBusy = true;
			PageIndicatorMessage = Strings.ai_signing_in;
			selected_patient_name = recognized_face.PatName;
			DataFactory.SignInPatientFromListAsync(Program.GetOcean(), 
			                                       recognized_face.PatId.HasValue ? recognized_face.PatId.GetValueOrDefault().ToString("B") : null,
			                                       recognized_face.AppointmentId.HasValue ? recognized_face.AppointmentId.GetValueOrDefault().ToString("B") : null,
			                                       selected_loc_id,
			                                       PatientSignedIn);
		}

		/// <summary>
		/// Detection follows the preview's visibility, so this cannot enable detection while the
		/// preview is hidden.
		/// </summary>
		public void RestartFaceDetection()
		{
			FaceDetection = FacePreviewVis;
		}

		/// <summary>
		/// Stops the list refresh timer if kiosk mode created one.
		/// </summary>
		public void ExitPatientSignIn()
		{
			if (RefreshPatientListTimer != null)
			{
				RefreshPatientListTimer.Stop();
			}
		}

		#region INPUT DEVICES

		/// <summary>
		/// Sign-in from a tapped list row; storing the row makes PatientSignedIn re-fetch the list
		/// afterwards.
		/// </summary>
		public void SignInPatient(PatientSignInItem patient_item)
		{
			IsPageBusy = true;
			PageIndicatorMessage = Strings.ai_signing_in;

			selected_patient_name = patient_item.Title;
			patient_list_patient_item = patient_item;

			DataFactory.SignInPatientFromListAsync(Program.GetOcean(), 
			                                       patient_item.PatientID.ToString("B"),
			                                       patient_item.AppointmentID.ToString("B"),
			                                       selected_loc_id,
			                                       PatientSignedIn);
		}

		/// <summary>
		/// Sends the scanned code as is; the reply goes through the same PatientSignedIn handling
		/// as the other inputs.
		/// </summary>
		public void SignInPatientQRCode(string qr_code)
		{
			IsPageBusy = true;
			PageIndicatorMessage = Strings.ai_please_wait_find;
			DataFactory.SignInPatientFromQRCodeAsync(Program.GetOcean(), qr_code, selected_loc_id, PatientSignedIn);
		}

		/// <summary>
		/// Keyboard sign-in by name alone, passing default(DateTime) as the birthday. A PROMPTBD
		/// reply makes ParseErrorMessages raise PromptBirthday, after which the page can call the
		/// overload that takes a birthday.
		/// </summary>
		public void SignInPatient(string PatientName)
		{
			IsPageBusy = true;
			PageIndicatorMessage = Strings.ai_please_wait_find;
			
			PatientName = PatientName.Replace("’", "'"); // replace possible incorrect apostrophes
			selected_patient_name = PatientName;
			DataFactory.SignInPatientFromKeyboardAsync(Program.GetOcean(), PatientName, default(DateTime), selected_loc_id, PatientSignedIn);
		}

		/// <summary>
		/// Sign-in with the birthday the patient entered; the name is sent without the apostrophe
		/// replacement done by the name-only overload.
		/// </summary>
		public void SignInPatient(string PatientName, DateTime Birthday)
		{
			IsPageBusy = true;
			PageIndicatorMessage = Strings.ai_please_wait_find;
			selected_patient_name = PatientName;
			DataFactory.SignInPatientFromKeyboardAsync(Program.GetOcean(), PatientName, Birthday, selected_loc_id, PatientSignedIn);
		}

		/// <summary>
		/// Handles every sign-in reply, after ParseMessages has turned server codes into display
		/// text. On success, APPOINTMENTID: entries are recorded in signed_in_appts and the cache
		/// instead of being shown. The other messages are joined with blank lines, and their
		/// non-zero font sizes are averaged with integer division; an average below 10 becomes 32.
		/// For sizes 24, 0 and 40, the count is 2, the sum 64 and the size 32. Failures go to
		/// ParseErrorMessages.
		/// </summary>
		void PatientSignedIn(IOceanAsyncResult<RequestResponse2> result)
		{
			if (result != null && result.Result != null)
			{
				// multiple messages can contain vary in font sizes
				// we'll average those
				var font_size_count = 0;
				var font_size = 0;
				var display_message = string.Empty;

				var r = result.Result;
				ParseMessages(r.Messages);

				if (r.Result)
				{
					foreach (RequestResponse2.Message message in r.Messages)
					{
						if (!string.IsNullOrEmpty(message.MessageStr))
						{
							if (message.MessageStr.Contains("APPOINTMENTID:"))
							{
								// The text after the first colon must parse as a Guid, or
								// Guid.Parse throws; an empty part is skipped.
								if (!string.IsNullOrEmpty(message.MessageStr.Split(':')[1]))
								{
									var appt = Guid.Parse(message.MessageStr.Split(':')[1]);
									signed_in_appts.Add(appt);
									Program.GetCache().SetPatientSignInData<List<Guid>>(cache_key, signed_in_appts);
								}
							}
							else
							{
								if (!message.FontSize.Equals(0))
								{
									font_size_count++;
									font_size += message.FontSize;
								}

								display_message += message.MessageStr + "\n\n";
							}
						}
					}

					// get average font size
					if (font_size_count != 0)
					{
						font_size = font_size / font_size_count;
					}

					if (font_size.Equals(0) || font_size < 10)
					{
						font_size = 32;
					}

					// In kiosk mode, a list sign-in re-fetches the whole list, while a face
					// sign-in only removes the row with the matched appointment id locally.
					if (options.InputDevice == PatientSignInDevice.Kiosk)
					{
						if (patient_list_patient_item != null)
						{
							DataFactory.GetListOfAppointmentsAsync(Program.GetOcean(), 
							                                       new List<string>
							{
								selected_loc_id
							},
							                                       Program.DateNow.Date.ToUniversalTime(),
							                                       RefreshAppointmentsLoaded);
						}
						else if (recognized_face != null)
						{
							PatientSignInItem temp = null;
							foreach (var pi in PatientListSource)
							{
								if (pi.AppointmentID.Equals(recognized_face.AppointmentId.Value))
								{
									temp = pi;
									break;
								}
							}

							if (temp != null)
							{
								PatientListSource.Remove(temp);
							}
						}
					}

					OnDisplayMessage(new RequestResponse2.Message()
					{
						FontSize = font_size,
						MessageStr = display_message
					});
				}
				else
				{
					// failure handler
					ParseErrorMessages(r.Messages);
				}
			}

			IsPageBusy = false;

			// Runs after success and failure alike; OnAugmentPatientTrainingData then clears the
			// match and turns detection back on.
			if (recognized_face_data != null)
			{
				DataFactory.AugmentPatientTrainingDataAsync(Program.GetOcean(), 
				                                           recognized_face_data, 
				                                           recognized_face.PatId.HasValue ? recognized_face.PatId.GetValueOrDefault().ToString("B") : null,
				                                            OnAugmentPatientTrainingData);
			}
		}

		/// <summary>
		/// The result is ignored: whatever it is, the match is dropped and detection resumes if the
		/// preview is visible.
		/// </summary>
		void OnAugmentPatientTrainingData(IOceanAsyncResult<bool> result)
		{
			recognized_face = null;
			recognized_face_data = null;
			FaceDetection = FacePreviewVis;
		}

		/// <summary>
		/// Rewrites known server codes in place with localized text, before either success or
		/// failure handling reads them. BDAYCDDAYS:3 becomes the many-days text formatted with 3;
		/// an empty number yields an empty string, which PatientSignedIn then skips. ALREADY is
		/// formatted with the name kept from the sign-in call.
		/// </summary>
		void ParseMessages(List<RequestResponse2.Message> messages)
		{
			for (int i = 0; i < messages.Count; i++)
			{
				if (messages[i].MessageStr.Equals("WRONGBIRTHDAY"))
				{
					messages[i].MessageStr = Strings.error_incorrect_bday_psignin;
				}
				else if (messages[i].MessageStr.Equals("BDAYCDDAY"))
				{
					messages[i].MessageStr = Strings.lbl_bday_one_cd;
				}
				else if (messages[i].MessageStr.Contains("BDAYCDDAYS:"))
				{
					if (!string.IsNullOrEmpty(messages[i].MessageStr.Split(':')[1]))
					{
						var days = Convert.ToInt32(messages[i].MessageStr.Split(':')[1]);
						messages[i].MessageStr = string.Format(Strings.lbl_bday_many_cd, days);
					}
					else
					{
						messages[i].MessageStr = string.Empty;
					}
				}
				else if (messages[i].MessageStr.Equals("ALREADY"))
				{
					messages[i].MessageStr = string.Format(Strings.lbl_already_signedin, selected_patient_name);
				}
			}
		}

		/// <summary>
		/// Builds the failure message. PROMPTBD raises PromptBirthday and shows nothing else. A
		/// FATAL entry expects two messages after it: the first goes to ExceptionHandler, the
		/// second's font size is counted, the generic exception text is added and the loop ends.
		/// Other messages are joined, and their font sizes averaged as in PatientSignedIn, with the
		/// same fallback to 32.
		/// </summary>
		void ParseErrorMessages(List<RequestResponse2.Message> messages)
		{
			var font_size_count = 0;
			var font_size = 0;
			var display_message = string.Empty;

			for (int i = 0; i < messages.Count; i++)
			{
				if (messages[i].MessageStr.Equals("PROMPTBD"))
				{
					OnPromptBirthday(string.Format(Strings.lbl_prompt_birthday, selected_patient_name));
					return;
				}

				if (messages[i].Type.Equals(RequestResponse2.Response2Type.FATAL))
				{
					ExceptionHandler.HandleException(messages[++i].MessageStr, true);

					if (!messages[++i].FontSize.Equals(0))
					{
						font_size_count++;
						font_size += messages[i].FontSize;
					}

					display_message += Strings.lbl_psignin_exception + "\n\n";
					break;
				}

				if (!messages[i].FontSize.Equals(0))
				{
					font_size_count++;
					font_size += messages[i].FontSize;
				}

				display_message += messages[i].MessageStr + "\n\n";
			}

			// get average font size
			if (font_size_count != 0)
			{
				font_size = font_size / font_size_count;
			}

			if (font_size.Equals(0) || font_size < 10)
			{
				font_size = 32;
			}

			OnDisplayMessage(new RequestResponse2.Message()
			{
				FontSize = font_size,
				MessageStr = display_message
			});
		}
			
		#endregion

		/// <summary>
		/// Each bindable property raises PropertyChanged with its name only when the value changes;
		/// the setters are protected, so only this class's methods change them.
		/// </summary>
		public ObservableCollection<PatientSignInItem> PatientListSource
		{
			get { return patient_list_source; }
			protected set
			{
				if (patient_list_source != value)
				{
					patient_list_source = value;
					OnPropertyChanged("PatientListSource");
				}
			}
		}

		public List<Location> LocationList
		{
			get { return location_list; }
			protected set
			{
				if (location_list != value)
				{
					location_list = value;
					OnPropertyChanged("LocationList");
				}
			}
		}

		public bool PatientListVis
		{
			get { return patient_list_vis; }
			protected set
			{
				if (patient_list_vis != value)
				{
					patient_list_vis = value;
					OnPropertyChanged("PatientListVis");
				}
			}
		}

		public bool BackgroundImgVis
		{
			get { return background_img_vis; }
			protected set
			{
				if (background_img_vis != value)
				{
					background_img_vis = value;
					OnPropertyChanged("BackgroundImgVis");
				}
			}
		}

		public bool ScannerVis
		{
			get { return scanner_vis; }
			protected set
			{
				if (scanner_vis != value)
				{
					scanner_vis = value;
					OnPropertyChanged("ScannerVis");
				}
			}
		}

		public bool SignInPromptVis
		{
			get { return signin_prompt_vis; }
			protected set
			{
				if (signin_prompt_vis != value)
				{
					signin_prompt_vis = value;
					OnPropertyChanged("SignInPromptVis");
				}
			}
		}

		public bool PracticeTextVis
		{
			get { return practice_text_vis; }
			protected set
			{
				if (practice_text_vis != value)
				{
					practice_text_vis = value;
					OnPropertyChanged("PracticeTextVis");
				}
			}
		}

		public bool NonSupportVis
		{
			get { return non_support_vis; }
			protected set
			{
				if (non_support_vis != value)
				{
					non_support_vis = value;
					OnPropertyChanged("NonSupportVis");
				}
			}
		}

		public bool KeyboardVis
		{
			get { return keyboard_vis; }
			protected set
			{
				if (keyboard_vis != value)
				{
					keyboard_vis = value;
					OnPropertyChanged("KeyboardVis");
				}
			}
		}

		public string PracticeText
		{
			get { return practice_text; }
			protected set
			{
				if (practice_text != value)
				{
					practice_text = value;
					OnPropertyChanged("PracticeText");
				}
			}
		}

		public string SignInPrompt
		{
			get { return signin_prompt; }
			protected set
			{
				if (signin_prompt != value)
				{
					signin_prompt = value;
					OnPropertyChanged("SignInPrompt");
				}
			}
		}

		/// <summary>
		/// The change check compares array references, so assigning the same array again raises no
		/// notification.
		/// </summary>
		public byte[] BackgroundImgData
		{
			get { return background_img_data; }
			protected set
			{
				if (background_img_data != value)
				{
					background_img_data = value;
					OnPropertyChanged("BackgroundImgData");
				}
			}
		}

		public Color TextColor
		{
			get { return text_color; }
			protected set
			{
				if (text_color != value)
				{
					text_color = value;
					OnPropertyChanged("TextColor");
				}
			}
		}

		public Color BackgroundColor
		{
			get { return bg_color; }
			protected set
			{
				if (bg_color != value)
				{
					bg_color = value;
					OnPropertyChanged("BackgroundColor");
				}
			}
		}

		public int DisplayDelay
		{
			get { return display_delay; }
			protected set
			{
				if (display_delay != value)
				{
					display_delay = value;
					OnPropertyChanged("DisplayDelay");
				}
			}
		}

		public bool FacePreviewVis
		{
			get { return face_preview_vis; }
			protected set
			{
				if (face_preview_vis != value)
				{
					face_preview_vis = value;
					OnPropertyChanged("FacePreviewVis");
				}
			}
		}

		/// <summary>
		/// The only public setter among these properties, so the page can switch detection
		/// directly.
		/// </summary>
		public bool FaceDetection
		{
			get { return face_detection; }
			set
			{
				if (face_detection != value)
				{
					face_detection = value;
					OnPropertyChanged("FaceDetection");
				}
			}
		}

		public int PracticeTextSize
		{
			get { return p_text_size; }
			protected set
			{
				if (p_text_size != value)
				{
					p_text_size = value;
					OnPropertyChanged("PracticeTextSize");
				}
			}
		}

		public int PracticeGreetingSize
		{
			get { return p_greeting_size; }
			protected set
			{
				if (p_greeting_size != value)
				{
					p_greeting_size = value;
					OnPropertyChanged("PracticeGreetingSize");
				}
			}
		}

		public ObservableCollection<SelectableIdItem> FaceAlgorithms
		{
			get { return face_algorithm_source; }
			protected set
			{
				if (face_algorithm_source != value)
				{
					face_algorithm_source = value;
					OnPropertyChanged("FaceAlgorithms");
				}
			}
		}

		/// <summary>
		/// Each raiser checks for subscribers before invoking; DisplayMessage carries a
		/// RequestResponse2.Message in Content.
		/// </summary>
		void OnDisplayMessage(object message)
		{
			if (DisplayMessage != null)
			{
				DisplayMessage(this, new ContentEventArgs()
				               {
					Content = message
				});
			}
		}

		void OnLocationsLoaded()
		{
			if (LocationsLoaded != null)
			{
				LocationsLoaded(this, EventArgs.Empty);
			}
		}

		void OnPromptBirthday(object message)
		{
			if (PromptBirthday != null)
			{
				PromptBirthday(this, new ContentEventArgs()
				{
					Content = message
				});
			}
		}

		void OnDisplayWarning()
		{
			if (DisplayWarning != null)
			{
				DisplayWarning(this, EventArgs.Empty);
			}
		}

		void OnDisplayExitReminder()
		{
			if (DisplayExitReminder != null)
			{
				DisplayExitReminder(this, EventArgs.Empty);
			}
		}

        /// <summary>
        /// Content is the PatientSignInItem chosen by UpdateAppointmentList.
        /// </summary>
        void OnScrollToTime(object obj)
        {
            if (ScrollToTime != null)
            {
                ScrollToTime(this, new ContentEventArgs()
                             {
					Content = obj
				});
            }
        }

		/// <summary>
		/// Content is the recognized patient's name.
		/// </summary>
		void OnPromptRecognized(object obj)
		{
			if (PromptRecognized != null)
			{
				PromptRecognized(this, new ContentEventArgs()
				{
					Content = obj
				});
			}
		}

		void OnPromptCameraPermissionRequest()
		{
			if (PromptCameraPermissionRequest != null)
			{
				PromptCameraPermissionRequest(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Content is the recognizer whose training finished.
		/// </summary>
		void OnQAModelTrained(enumFaceRecognizer algorithm)
		{
			if (QAModelTrainedE != null)
			{
				QAModelTrainedE(this, new ContentEventArgs()
				{
					Content = algorithm
				});
			}
		}
	}
}
