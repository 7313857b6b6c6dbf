/*
 * Wraps calls on AquariumProxy in static methods that catch any exception, pass it to
 * ExceptionHandler and return a fallback value of null, false or an empty list. Each method that
 * talks to the server builds its own new AquariumProxy from the OceanBase it is given. Most calls
 * come in pairs: an Async method queues work on the utility ThreadPool, runs the matching
 * synchronous method there, wraps its value in OceanAsyncResult and hands it to the callback from
 * a finally block. GetDiagnoses and GetTreatments also join link lists from the proxy onto each
 * item's ID lists. The thumbnail and media methods move bytes between presentations, the FileCache
 * and temporary files on disk.
 */
namespace MineVik.Data.Aquarium
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using MineVik.Data.Core;
    using MineVik.Data.Core.Ocean;
    using MineVik.Data.Ocean;
    using MineVik.DataModel.Aquarium;
    using MineVik.DataModel.Core.Aquarium;
    using MineVik.Utility;
    using ThreadPool = MineVik.Utility.ThreadPool;
    using IO = MineVik.Utility.IO;

    /// <summary>
    /// Declares no fields and only static methods, so nothing is kept between calls except what the
    /// caller passes in, such as a cache or a list of presentations.
    /// </summary>
    public class DataFactory : Data.Core.Aquarium.DataFactory
    {
        /// <summary>
        /// Returns at once; the lookup runs on the thread that executes the queued delegate, and
        /// the answer reaches the caller only through callback, which is invoked on that same
        /// thread rather than on the caller's.
        /// </summary>
        public static void GetSharedPresentationIdsByPatientAsync(OceanBase ocean, string patientId, OceanAsyncCallback<string[]> callback, OceanProgressCallback progress)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                // Stays null only if an exception escapes the synchronous call; a failure that
                // call handles itself arrives instead as a wrapped null array.
                OceanAsyncResult<string[]> result = null;
                try
                {
                    result = new OceanAsyncResult<string[]>(GetSharedPresentationIdsByPatient(ocean, patientId, progress));
                }
                finally
                {
                    // Placed in finally so the callback fires even when an exception escapes, in
                    // which case it receives the null result from above and has to cope with it.
                    if (callback != null)
                        callback(result);
                }
            });
        }

        /// <summary>
        /// Returns null when building the proxy or the call throws, after ExceptionHandler has seen
        /// the exception; a caller cannot tell that apart from the proxy itself returning null.
        /// </summary>
        public static string[] GetSharedPresentationIdsByPatient(OceanBase ocean, string patientId, OceanProgressCallback progress)
        {
            string[] result = null;
            try
            {
                var proxy = new AquariumProxy(ocean);
                result = proxy.GetSharedPresentationIdsByPatient(patientId, progress);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }

        /// <summary>
        /// Same queue-and-callback pattern as GetSharedPresentationIdsByPatientAsync, with a bool
        /// result.
        /// </summary>
        public static void SetSharedPresentationsForPatientAsync(OceanBase ocean, string patientId, string[] presentationIds, OceanAsyncCallback<bool> callback, OceanProgressCallback progress)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<bool> result = null;
                try
                {
                    result = new OceanAsyncResult<bool>(SetSharedPresentationsForPatient(ocean, patientId, presentationIds, progress));
                }
                finally
                {
                    if (callback != null)
                        callback(result);
                }
            });
        }
        
        /// <summary>
        /// Returns false on any caught exception, the same value as a proxy call that reports
        /// false, so false alone does not say which of the two happened.
        /// </summary>
        public static bool SetSharedPresentationsForPatient(OceanBase ocean, string patientId, string[] presentationIds, OceanProgressCallback progress)
        {
            bool result = false;
            try
            {
                var proxy = new AquariumProxy(ocean);
                result = proxy.SetSharedPresentationsForPatient(patientId, presentationIds, progress);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }

        /// <summary>
        /// Queues PatientViewedSharedPresentation and reports its bool through the callback from a
        /// finally block.
        /// </summary>
        public static void PatientViewedSharedPresentationAsync(OceanBase ocean, string patientId, string presentationId, OceanAsyncCallback<bool> callback, OceanProgressCallback progress)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<bool> result = null;
                try
                {
                    result = new OceanAsyncResult<bool>(PatientViewedSharedPresentation(ocean, patientId, presentationId, progress));
                }
                finally
                {
                    if (callback != null)
                        callback(result);
                }
            });
        }

        /// <summary>
        /// Passes both IDs to the proxy unchanged; false means either the proxy said false or an
        /// exception was handled.
        /// </summary>
        public static bool PatientViewedSharedPresentation(OceanBase ocean, string patientId, string presentationId, OceanProgressCallback progress)
        {
            bool result = false;
            try
            {
                var proxy = new AquariumProxy(ocean);
                result = proxy.PatientViewedSharedPresentation(patientId, presentationId, progress);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }
        
        /// <summary>
        /// Queues GetAquariumPresentations on the pool and always calls back, with null if an
        /// exception escapes.
        /// </summary>
        public static void GetAquariumPresentationsAsync(OceanBase ocean, OceanFileCache cache, DateTime lastThumbnailRefreshDate, OceanAsyncCallback<List<AquariumPresentation>> callback, OceanProgressCallback progress)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<List<AquariumPresentation>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<AquariumPresentation>>(GetAquariumPresentations(ocean, cache, lastThumbnailRefreshDate, progress));
                }
                finally
                {
                    if (callback != null)
                        callback(result);
                }
            });
        }

        /// <summary>
        /// Hands lastThumbnailRefreshDate to the proxy unchanged; the result is null if the proxy
        /// cannot be built or the call throws.
        /// </summary>
        public static List<AquariumPresentation> GetAquariumPresentations(OceanBase ocean, OceanFileCache cache, DateTime lastThumbnailRefreshDate, OceanProgressCallback progress)
        {
            List<AquariumPresentation> result = null;
            try
            {
                var proxy = new AquariumProxy(ocean);
                result = proxy.GetPresentations(lastThumbnailRefreshDate, progress);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }
        
        /// <summary>
        /// Unlike most wrappers here, takes no progress callback, so the caller sees only the final
        /// list.
        /// </summary>
        public static void GetAquariumThumbImageInfoAsync(OceanBase ocean, DateTime lastThumbnailRefreshDate, OceanAsyncCallback<List<AquariumPresentation>> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<List<AquariumPresentation>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<AquariumPresentation>>(GetAquariumThumbImageInfo(ocean, lastThumbnailRefreshDate));
                }
                finally
                {
                    if (callback != null)
                        callback(result);
                }
            });
        }

        /// <summary>
        /// Returns null on failure, since result starts as null and only the proxy call can replace
        /// it.
        /// </summary>
        public static List<AquariumPresentation> GetAquariumThumbImageInfo(OceanBase ocean, DateTime lastThumbnailRefreshDate)
        {
            List<AquariumPresentation> result = null;
            try
            {
                var proxy = new AquariumProxy(ocean);
                result = proxy.GetThumbImageInfo(lastThumbnailRefreshDate);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }

        /// <summary>
        /// The callback takes no result, so it signals only completion; errors inside
        /// SyncPresentationThumbnails are handled there and do not reach it.
        /// </summary>
        public static void SyncPresentationThumbnailsAsync(FileCache cache, List<AquariumPresentation> presentations, OceanAsyncCallback callback, OceanProgressCallback progress)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    SyncPresentationThumbnails(cache, presentations, progress);
                }
                finally
                {
                    if (callback != null)
                        callback();
                }
            });
        }

        /// <summary>
        /// Walks the list in order and, for each presentation, either loads its thumbnail bytes
        /// from the cache or pushes its existing bytes into the cache. A null list does nothing.
        /// </summary>
        public static void SyncPresentationThumbnails(FileCache cache, List<AquariumPresentation> presentations, OceanProgressCallback progress)
        {
            try
            {
                if (presentations != null)
                {
                    // setup progress interpolator
                    var interpolator = new ProgressInterpolator(300);
                    // One second is 10,000,000 ticks, which fits in an int.
                    interpolator.MinSampleTicks = (int)TimeSpan.TicksPerSecond;

                    // Progress is reported before the item is processed, so with 4 presentations
                    // the counts run 1/4, 2/4, 3/4, 4/4, and 4/4 is sent while the last thumbnail
                    // is still pending.
                    for (int i = 0; i < presentations.Count; i++)
                    {
                        var presentation = presentations[i];
                        
                        // The rate passed here comes from Update calls made for earlier items, so
                        // the first report carries a rate read before any Update.
                        if (progress != null)
                            progress(null, new OceanProgressEventArgs(i + 1, presentations.Count, interpolator.ProgressPerSecond));
                        
                        // An empty array counts the same as null, so a presentation with
                        // zero-length ThumbImage is filled from the cache rather than written into
                        // it.
                        if (presentation.ThumbImage == null || presentation.ThumbImage.Length == 0)
                        {
                            // we want the byte data directly from the image cache
                            presentation.ThumbImage = cache.GetAquariumThumbnail(presentation);
                        }
                        else
                        {
                            // the thumbnail is comming from a serialized object without thumbnail media so reset
                            // the in memory image hashtable only.
                            cache.SetAquariumThumbnail(presentation);
                        }

                        // Fed the count of items finished so far, so after the first presentation
                        // it sees 1 and after the last it sees presentations.Count.
                        interpolator.Update(i + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any item ends the loop; presentations already handled keep
                // their new ThumbImage and later ones are left as they were.
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Repeats the steps of SyncPresentationThumbnails: progress before each item, then the
        /// same ThumbImage test choosing between reading from and writing to the cache.
        /// </summary>
        public static void SyncPresentationThumbnails2(FileCache cache, List<AquariumPresentation> presentations, OceanProgressCallback progress)
        {
            try
            {
                if (presentations != null)
                {
                    // setup progress interpolator
                    var interpolator = new ProgressInterpolator(300);
                    interpolator.MinSampleTicks = (int)TimeSpan.TicksPerSecond;

                    for (int i = 0; i < presentations.Count; i++)
                    {
                        var presentation = presentations[i];

                        if (progress != null)
                            progress(null, new OceanProgressEventArgs(i + 1, presentations.Count, interpolator.ProgressPerSecond));

                        if (presentation.ThumbImage == null || presentation.ThumbImage.Length == 0)
                        {
                            // we want the byte data directly from the image cache
                            presentation.ThumbImage = cache.GetAquariumThumbnail(presentation);
                        }
                        else
                        {
                            // the thumbnail is comming from a serialized object without thumbnail media so reset
                            // the in memory image hashtable only.
                            cache.SetAquariumThumbnail(presentation);
                        }

                        interpolator.Update(i + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
        /// <summary>
        /// Applies the same ThumbImage test to a single presentation, reading bytes from the cache
        /// when it has none and writing them into the cache otherwise; a null presentation does
        /// nothing.
        /// </summary>
        public static void SyncPresentationThumbnails3(FileCache cache, AquariumPresentation presentation, OceanProgressCallback progress)
        {
            try
            {
                if (presentation != null)
                {
                    ProgressInterpolator interpolator = new ProgressInterpolator(300);
                    interpolator.MinSampleTicks = (int)TimeSpan.TicksPerSecond;
                    var instancePresentation = presentation;

                    if (instancePresentation.ThumbImage == null || instancePresentation.ThumbImage.Length == 0)
                    {
                        // we want the byte data directly from the image cache
                        instancePresentation.ThumbImage = cache.GetAquariumThumbnail(instancePresentation);
                    }
                    else
                    {
                        // the thumbnail is comming from a serialized object without thumbnail media so reset
                        // the in memory image hashtable only.
                        cache.SetAquariumThumbnail(instancePresentation);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the cache call is handled here, so callers get no sign of
                // failure apart from ThumbImage staying as it was.
                ExceptionHandler.HandleException(ex, true);
            }
        }
        /// <summary>
        /// Queues GetDiagnoses and calls back with its list, or null if an exception escapes.
        /// </summary>
        public static void GetDiagnosesAsync(OceanBase ocean, OceanAsyncCallback<List<AquariumDiagnosis>> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<List<AquariumDiagnosis>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<AquariumDiagnosis>>(GetDiagnoses(ocean));
                }
                finally
                {
                    if (callback != null)
                        callback(result);
                }
            });
        }

        /// <summary>
        /// Fetches all diagnoses, then the diagnosis–presentation and diagnosis–treatment link
        /// lists, and copies each link's target ID into the matching diagnosis's PresentationIDs or
        /// TreatmentIDs.
        /// </summary>
        public static List<AquariumDiagnosis> GetDiagnoses(OceanBase ocean)
        {
            // If building the proxy or GetDiagnoses throws, this empty list is what the caller
            // gets; once the proxy call returns, its value, which may be null, replaces it.
            List<AquariumDiagnosis> result = new List<AquariumDiagnosis>();
            try
            {
                var proxy = new AquariumProxy(ocean); 
                result = proxy.GetDiagnoses();
                // When the proxy returns null, the link lists are never fetched and null is
                // returned.
                if (result != null) {
                    // Both link lists are fetched once and shared by all diagnoses in the loop
                    // below.
                    List<AquariumDiagnosisPresentation> diagnosesPresentationConnections = proxy.GetDiagnosesPresentations();
                    List<AquariumDiagnosisTreatment> diagnosesTreatmentConnections = proxy.GetDiagnosesTreatments();
                    foreach(AquariumDiagnosis d in result)
                    {
                        if (diagnosesPresentationConnections != null) {
                            // Removing a match shifts later links down one slot, so j is stepped
                            // back to look at the same index again. Example with links
                            // (D1,P1),(D2,P2),(D1,P3) and diagnosis D1: j=0 matches, P1 is added
                            // and removed; j returns to 0 and sees (D2,P2), no match; j=1 sees
                            // (D1,P3), adds P3 and removes it; the loop ends with only (D2,P2)
                            // left.
                            for (int j = 0; j < diagnosesPresentationConnections.Count; j++) {
                                AquariumDiagnosisPresentation con = diagnosesPresentationConnections[j];
                                if (con.DiagnosisID == d.ID) {
                                    // A link repeated in the list adds its presentation ID only
                                    // once.
                                    if (!d.PresentationIDs.Contains(con.PresentationID))
                                        d.PresentationIDs.Add(con.PresentationID);
                                    // Removes matched links from the proxy's list, so later
                                    // diagnoses scan a shorter list; if two diagnoses share an ID,
                                    // the first one claims all of that ID's links. Links whose
                                    // DiagnosisID matches no diagnosis are never attached.
                                    diagnosesPresentationConnections.RemoveAt(j);
                                    j--;
                                }
                            }
                        }
                        if (diagnosesTreatmentConnections != null) {
							// Same scan-and-remove join as above, filling TreatmentIDs from the
							// diagnosis–treatment links.
							for (int j = 0; j < diagnosesTreatmentConnections.Count; j++) {
								AquariumDiagnosisTreatment con = diagnosesTreatmentConnections[j];
								if (con.DiagnosisID == d.ID) {
									if (!d.TreatmentIDs.Contains(con.TreatmentID))
										d.TreatmentIDs.Add(con.TreatmentID);
									diagnosesTreatmentConnections.RemoveAt(j); j--;
								}
							}
                        }
                        // Logs the counts after both joins, so each diagnosis shows how many
                        // presentations and treatments it ended up with.
                        Debug.WriteLine("Diag: {0}, Presentations: {1}, Treatments: {2}", d.Name, d.PresentationIDs.Count, d.TreatmentIDs.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }

        /// <summary>
        /// Queues GetTreatments and calls back with its list, or null if an exception escapes.
        /// </summary>
        public static void GetTreatmentsAsync(OceanBase ocean, OceanAsyncCallback<List<AquariumTreatment>> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<List<AquariumTreatment>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<AquariumTreatment>>(GetTreatments(ocean));
                }
                finally
                {
                    if (callback != null)
                        callback(result);
                }
            });
        }

        /// <summary>
        /// Same join as GetDiagnoses with a single link list: each treatment-presentation link
        /// whose TreatmentID matches a treatment's ID adds its PresentationID once, and the link is
        /// then removed so later treatments scan fewer links.
        /// </summary>
        public static List<AquariumTreatment> GetTreatments(OceanBase ocean)
        {
            // Returned as it is only if building the proxy or GetTreatments throws; otherwise the
            // proxy's value, possibly null, is returned.
            List<AquariumTreatment> result = new List<AquariumTreatment>();
            try
            {
                var proxy = new AquariumProxy(ocean); 
                result = proxy.GetTreatments();
                if (result != null) {
                    List<AquariumTreatmentPresentation> treatmentsPresentationConnections = proxy.GetTreatmentsPresentations();
					foreach(AquariumTreatment d in result) {
						if (treatmentsPresentationConnections != null) {
							for (int j = 0; j < treatmentsPresentationConnections.Count; j++) {
								AquariumTreatmentPresentation con = treatmentsPresentationConnections[j];
								if (con.TreatmentID == d.ID) {
									if (!d.PresentationIDs.Contains(con.PresentationID))
										d.PresentationIDs.Add(con.PresentationID);
									treatmentsPresentationConnections.RemoveAt(j); j--;
								}
							}
                        }
						Debug.WriteLine("Treat: {0}, Presentations: {1}", d.Name, d.PresentationIDs.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }

        /// <summary>
        /// Returns the raw diagnosis–treatment links without attaching them to any objects; the
        /// empty list survives only if the proxy throws before returning.
        /// </summary>
        public static List<AquariumDiagnosisTreatment> GetDiagnosesTreatments(OceanBase ocean)
        {
            List<AquariumDiagnosisTreatment> result = new List<AquariumDiagnosisTreatment>();
            try
            {
                var proxy = new AquariumProxy(ocean);
                result = proxy.GetDiagnosesTreatments();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }

        /// <summary>
        /// Passes DiagnosisID to the proxy unchanged and returns its links, or the empty list if
        /// the call throws.
        /// </summary>
        public static List<AquariumDiagnosisTreatment> GetDiagnosisTreatments(OceanBase ocean, string DiagnosisID)
        {
            List<AquariumDiagnosisTreatment> result = new List<AquariumDiagnosisTreatment>();
            try
            {
                var proxy = new AquariumProxy(ocean);
                result = proxy.GetDiagnosisTreatments(DiagnosisID);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }

        /// <summary>
        /// Looks up links from the treatment side; the empty list is returned only when the call
        /// throws.
        /// </summary>
        public static List<AquariumDiagnosisTreatment> GetTreatmentDiagnoses(OceanBase ocean, string TreatmentID)
        {
            List<AquariumDiagnosisTreatment> result = new List<AquariumDiagnosisTreatment>();
            try
            {
                var proxy = new AquariumProxy(ocean);
                result = proxy.GetTreatmentDiagnoses(TreatmentID);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }

        /// <summary>
        /// Returns every diagnosis–presentation link as the proxy sends it, with no joining.
        /// </summary>
        public static List<AquariumDiagnosisPresentation> GetDiagnosesPresentations(OceanBase ocean)
        {
            List<AquariumDiagnosisPresentation> result = new List<AquariumDiagnosisPresentation>();
            try
            {
                var proxy = new AquariumProxy(ocean);
                result = proxy.GetDiagnosesPresentations();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }

        /// <summary>
        /// Filters on the server side by DiagnosisID; an exception yields the empty list.
        /// </summary>
        public static List<AquariumDiagnosisPresentation> GetDiagnosisPresentations(OceanBase ocean, string DiagnosisID)
        {
            List<AquariumDiagnosisPresentation> result = new List<AquariumDiagnosisPresentation>();
            try
            {
                var proxy = new AquariumProxy(ocean);
                result = proxy.GetDiagnosisPresentations(DiagnosisID);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }

        /// <summary>
        /// Returns every treatment–presentation link as the proxy sends it.
        /// </summary>
        public static List<AquariumTreatmentPresentation> GetTreatmentsPresentations(OceanBase ocean)
        {
            List<AquariumTreatmentPresentation> result = new List<AquariumTreatmentPresentation>();
            try
            {
                var proxy = new AquariumProxy(ocean);
                result = proxy.GetTreatmentsPresentations();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }

        /// <summary>
        /// Same as GetTreatmentsPresentations but limited to one TreatmentID.
        /// </summary>
        public static List<AquariumTreatmentPresentation> GetTreatmentPresentations(OceanBase ocean, string TreatmentID)
        {
            List<AquariumTreatmentPresentation> result = new List<AquariumTreatmentPresentation>();
            try
            {
                var proxy = new AquariumProxy(ocean);
                result = proxy.GetTreatmentPresentations(TreatmentID);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return result;
        }

		/// <summary>
		/// Queues GetLibraries and calls back with its list, or null if an exception escapes.
		/// </summary>
		public static void GetLibrariesAsync(OceanBase ocean, OceanAsyncCallback<List<AquariumLibrary>> callback)
		{
			ThreadPool.QueueUserWorkItem(delegate
				{
					OceanAsyncResult<List<AquariumLibrary>> result = null;
					try
					{
						result = new OceanAsyncResult<List<AquariumLibrary>>(GetLibraries(ocean));
					}
					finally
					{
						if (callback != null)
							callback(result);
					}
				});
		}
		
		/// <summary>
		/// Returns the proxy's library list, or the empty list if the proxy cannot be built or the
		/// call throws.
		/// </summary>
		public static List<AquariumLibrary> GetLibraries(OceanBase ocean)
		{
			List<AquariumLibrary> result = new List<AquariumLibrary>();
			try
			{
				var proxy = new AquariumProxy(ocean); 
				result = proxy.GetLibraries();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
			return result;
		}

		/// <summary>
		/// Queues GetLibrariesPresentations with the same callback-in-finally pattern.
		/// </summary>
		public static void GetLibrariesPresentationsAsync(OceanBase ocean, OceanAsyncCallback<List<AquariumLibraryPresentation>> callback)
		{
			ThreadPool.QueueUserWorkItem(delegate
				{
					OceanAsyncResult<List<AquariumLibraryPresentation>> result = null;
					try
					{
						result = new OceanAsyncResult<List<AquariumLibraryPresentation>>(GetLibrariesPresentations(ocean));
					}
					finally
					{
						if (callback != null)
							callback(result);
					}
				});
		}
		
		/// <summary>
		/// Returns all library–presentation links; the empty list only when the call throws.
		/// </summary>
		public static List<AquariumLibraryPresentation> GetLibrariesPresentations(OceanBase ocean)
		{
			List<AquariumLibraryPresentation> result = new List<AquariumLibraryPresentation>();
			try
			{
				var proxy = new AquariumProxy(ocean); 
				result = proxy.GetLibrariesPresentations();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
			return result;
		}

		/// <summary>
		/// Queues GetLibraryPresentations for one libraryID.
		/// </summary>
		public static void GetLibraryPresentationsAsync(OceanBase ocean, string libraryID, OceanAsyncCallback<List<AquariumLibraryPresentation>> callback)
		{
			ThreadPool.QueueUserWorkItem(delegate
				{
					OceanAsyncResult<List<AquariumLibraryPresentation>> result = null;
					try
					{
						result = new OceanAsyncResult<List<AquariumLibraryPresentation>>(GetLibraryPresentations(ocean, libraryID));
					}
					finally
					{
						if (callback != null)
							callback(result);
					}
				});
		}
		
		/// <summary>
		/// Passes libraryID to the proxy unchanged; the empty list is returned on failure.
		/// </summary>
		public static List<AquariumLibraryPresentation> GetLibraryPresentations(OceanBase ocean, string libraryID)
		{
			List<AquariumLibraryPresentation> result = new List<AquariumLibraryPresentation>();
			try
			{
				var proxy = new AquariumProxy(ocean); 
				result = proxy.GetLibraryPresentations(libraryID);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
			return result;
		}

		/// <summary>
		/// Queues GetPlaylists and calls back with its list, or null if an exception escapes.
		/// </summary>
		public static void GetPlaylistsAsync(OceanBase ocean, OceanAsyncCallback<List<AquariumPlaylist>> callback)
		{
			ThreadPool.QueueUserWorkItem(delegate
				{
					OceanAsyncResult<List<AquariumPlaylist>> result = null;
					try
					{
						result = new OceanAsyncResult<List<AquariumPlaylist>>(GetPlaylists(ocean));
					}
					finally
					{
						if (callback != null)
							callback(result);
					}
				});
		}
		
		/// <summary>
		/// Returns the proxy's playlists, or the empty list if the call throws.
		/// </summary>
		public static List<AquariumPlaylist> GetPlaylists(OceanBase ocean)
		{
			List<AquariumPlaylist> result = new List<AquariumPlaylist>();
			try
			{
				var proxy = new AquariumProxy(ocean); 
				result = proxy.GetPlaylists();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
			return result;
		}

		/// <summary>
		/// Fetches items for all playlists; the overload below with a PlaylistID argument fetches
		/// one playlist instead.
		/// </summary>
		public static void GetPlaylistsItemsAsync(OceanBase ocean, OceanAsyncCallback<List<AquariumPlaylistItem>> callback)
		{
			ThreadPool.QueueUserWorkItem(delegate
				{
					OceanAsyncResult<List<AquariumPlaylistItem>> result = null;
					try
					{
						result = new OceanAsyncResult<List<AquariumPlaylistItem>>(GetPlaylistsItems(ocean));
					}
					finally
					{
						if (callback != null)
							callback(result);
					}
				});
		}
		
		/// <summary>
		/// Returns items across all playlists, or the empty list on failure.
		/// </summary>
		public static List<AquariumPlaylistItem> GetPlaylistsItems(OceanBase ocean)
		{
			List<AquariumPlaylistItem> result = new List<AquariumPlaylistItem>();
			try
			{
				var proxy = new AquariumProxy(ocean); 
				result = proxy.GetPlaylistsItems();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
			return result;
		}

		/// <summary>
		/// This overload calls GetPlaylistItems, the per-playlist lookup, not GetPlaylistsItems;
		/// the compiler picks it because of the extra string argument.
		/// </summary>
		public static void GetPlaylistsItemsAsync(OceanBase ocean, string PlaylistID, OceanAsyncCallback<List<AquariumPlaylistItem>> callback)
		{
			ThreadPool.QueueUserWorkItem(delegate
				{
					OceanAsyncResult<List<AquariumPlaylistItem>> result = null;
					try
					{
						result = new OceanAsyncResult<List<AquariumPlaylistItem>>(GetPlaylistItems(ocean, PlaylistID));
					}
					finally
					{
						if (callback != null)
							callback(result);
					}
				});
		}
		
		/// <summary>
		/// Passes PlaylistID to the proxy unchanged; the empty list is returned on failure.
		/// </summary>
		public static List<AquariumPlaylistItem> GetPlaylistItems(OceanBase ocean, string PlaylistID)
		{
			List<AquariumPlaylistItem> result = new List<AquariumPlaylistItem>();
			try
			{
				var proxy = new AquariumProxy(ocean); 
				result = proxy.GetPlaylistItems(PlaylistID);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
			return result;
		}

        #region Aquarium Media File Source

        /// <summary>
        /// The token is not passed to the fetch; IsCancellationRequested is read only after
        /// GetMediaFileSource returns, so a cancel request stops nothing but is reported to the
        /// callback through the result.
        /// </summary>
        public static void GetMediaFileSourceAsync(OceanBase ocean, AquariumPresentation pres, enumClientOS clientOS, string platformDescription, int width, int height, OceanAsyncCallback<List<IAquariumMediaFileSource>> callback, CancellationTokenSource source)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<List<IAquariumMediaFileSource>> result = null;
                try
                {
                    // If source is null, reading IsCancellationRequested throws here, and the
                    // finally block then calls back with null.
                    result = new OceanAsyncResult<List<IAquariumMediaFileSource>>(
                        GetMediaFileSource(ocean, pres, clientOS, platformDescription, width, height), source.IsCancellationRequested);
                }
                finally
                {
                    if (callback != null)
                    {
                        
                        callback(result);
                    }
                }
            });
        }

        /// <summary>
        /// Same as the overload above, but pairs the list with the presentation it was asked for,
        /// so a caller with several requests in flight can match each answer to its presentation.
        /// </summary>
        public static void GetMediaFileSourceAsync(OceanBase ocean, AquariumPresentation pres, enumClientOS clientOS, string platformDescription, int width, int height, OceanAsyncCallback<Tuple<AquariumPresentation, List<IAquariumMediaFileSource>>> callback, CancellationTokenSource source)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<Tuple<AquariumPresentation, List<IAquariumMediaFileSource>>> result = null;
                try
                {
                    List<IAquariumMediaFileSource> list = GetMediaFileSource(ocean, pres, clientOS, platformDescription, width, height);
                    result = new OceanAsyncResult<Tuple<AquariumPresentation, List<IAquariumMediaFileSource>>>(new Tuple<AquariumPresentation, List<IAquariumMediaFileSource>>(pres, list), source.IsCancellationRequested);
                }
                finally
                {
                    if (callback != null)
                        callback(result);
                }
            });
        }

        /// <summary>
        /// Asks the proxy for the media sources of a presentation, keyed by its media file name
        /// without extension plus client OS, platform text and size.
        /// </summary>
        public static List<IAquariumMediaFileSource> GetMediaFileSource(OceanBase ocean, AquariumPresentation pres, enumClientOS clientOS, string platformDescription, int width, int height)
		{
            List<IAquariumMediaFileSource> result = new List<IAquariumMediaFileSource>();
            try
            {
                var proxy = new AquariumProxy(ocean);
                // Strips folder and extension, so a MediaFileName of "clips/intro.mp4" is sent as
                // "intro". A null pres throws while these arguments are evaluated, and the empty
                // list is returned.
                result = proxy.GetMediaFileSource(Path.GetFileNameWithoutExtension(pres.MediaFileName), pres.MediaType, clientOS, platformDescription, width, height);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
			return result;
		}
        
		/// <summary>
		/// Queues GetMediaFile and calls back with a temp file path, or null.
		/// </summary>
		public static void GetMediaFileAsync(FileCache cache, AquariumMediaFileSource source, OceanAsyncCallback<string> callback, ProgressCallback progressCallback)
		{
			ThreadPool.QueueUserWorkItem(delegate
				{
					OceanAsyncResult<string> result = null;
					try
					{
						result = new OceanAsyncResult<string>(GetMediaFile(cache, source, progressCallback));
					}
					finally
					{
						if (callback != null)
							callback(result);
					}
				});
		}

		/// <summary>
		/// Copies a cached media file, decrypted, into a new temp file and returns its path; null
		/// if the file is not cached or any step throws. This method does not delete the temp file.
		/// </summary>
		public static string GetMediaFile(FileCache cache, AquariumMediaFileSource source, ProgressCallback progressCallback)
		{
            var result = (string)null;
			try
			{
                cache.AquariumMediaFileExists(source);

                // Nothing is written when the cache lacks the file, so the result stays null.
                if (cache.AquariumMediaFileExists(source))
                {
                    // Temp files live in a "Temp" folder under the cache's Assets directory, which
                    // is created on first use.
                    string tempPath = Path.Combine(cache.GetCacheDir(FileCache.CacheScope.Assets), "Temp");
                    if (!IO.Directory.Exists(tempPath))
                        IO.Directory.CreateDirectory(tempPath);

                    // get unique file name
                    string mediaPath = Path.Combine(tempPath, "tmp" + Guid.NewGuid().ToString("N") + ".tmp");

                    // copy decrytpted source to unencrypted temp file
                    IO.File.WriteAllBytes(mediaPath, cache.GetAquariumMediaFileDecrypted(source, progressCallback));

					// The path is returned only if the file is present after the write.
					if (IO.File.Exists(mediaPath))
						result = mediaPath;
                }
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
			return result;
		}

		/// <summary>
		/// Queues GetCustomMediaFile and calls back with a local path, or null.
		/// </summary>
		public static void GetCustomMediaFileAsync(OceanBase ocean, OceanFileCache cache, AquariumPresentation pres, OceanAsyncCallback<string> callback, OceanProgressCallback progressCallback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<string> result = null;
                try
                {
                    result = new OceanAsyncResult<string>(GetCustomMediaFile(ocean, cache, pres, progressCallback));
                }
                finally
                {
                    if (callback != null)
                        callback(result);
                }
            });
		}

		/// <summary>
		/// Downloads a custom media file only when the cache lacks it, stores it, then returns the
		/// cached path; a later call for the same presentation reuses the stored copy.
		/// </summary>
		public static string GetCustomMediaFile(OceanBase ocean, OceanFileCache cache, AquariumPresentation pres, OceanProgressCallback progressCallback)
		{
			string result = null;
			try
			{
				// only maintain one copy of each custom media file locally
                if (!cache.AquariumCustomMediaFileExists(pres))
                {
                    var proxy = new AquariumProxy(ocean);
                    byte[] fileBytes = proxy.GetCustomMediaFile(pres.MediaFileName, progressCallback);
                    // A null or empty download is not stored, so the check below finds nothing and
                    // null is returned.
                    if (fileBytes != null && fileBytes.Length > 0)
                    {
                        cache.SetAquariumCustomMediaFile(pres, fileBytes);
                    }
                }

                // Checked again after the download, so the path is returned whether the file was
                // already cached or has just been stored.
                if (cache.AquariumCustomMediaFileExists(pres))
				{
                    result = cache.GetAquariumCustomMediaPath(pres);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
			return result;
        }
        #endregion

		/// <summary>
		/// Queues GetWatermarkName and calls back with the name, or null.
		/// </summary>
		public static void GetWatermarkNameAsync(OceanBase ocean, OceanAsyncCallback<string> callback)
		{
			ThreadPool.QueueUserWorkItem(delegate
				{
					OceanAsyncResult<string> result = null;
					try
					{
						result = new OceanAsyncResult<string>(GetWatermarkName(ocean));
					}
					finally
					{
						if (callback != null)
							callback(result);
					}
				});
		}

		/// <summary>
		/// Returns the proxy's watermark name, or null if building the proxy or the call throws.
		/// </summary>
		public static string GetWatermarkName(OceanBase ocean)
		{
			string result = null;
			try
			{
				var proxy = new AquariumProxy(ocean);
                result = proxy.GetWatermarkName();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
			return result;
		}
    }
}
