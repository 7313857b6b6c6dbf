/*
 * Backs entity search screens by showing either a stored list of recently selected entities or the
 * results of a name lookup, both through one observable ItemsSource. The constructor's commands
 * send view actions to SetupRecent, OnFilterSearch, OnEmptySearch, item selection and image
 * refresh. Lookups run asynchronously, and a counter lets only the newest request's callback fill
 * the list. Recent entries are kept per entity type in an encrypted server-scope cache, newest
 * first and capped at ten. SetupRecent is expected to run first, since ClearCache and
 * OnEmptySearch read _RecentList without a null check.
 */
namespace MineVik.MineVik.ViewModels
{
    //------------------------------------------------------------------------------------------------
    using Data.Entities;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Data.Core.Ocean;
	using Data.Ocean;
	using DataModel;
	using DataModel.Core;
	using DataModel.Core.Entities;
	using DataModel.Settings;
	using MobileShared.Models;
	using Utility;
    using Xamarin.Forms;
	//------------------------------------------------------------------------------------------------
	public abstract class BaseSearchViewModel : BaseViewModel
	    {
	        /// <summary>
	        /// Becomes true when a filter search starts; OnEmptySearch uses it to decide whether
	        /// the recent list must be put back.
	        /// </summary>
	        private bool       _has_searched;
	        /// <summary>
	        /// Incremented by every filter search and every empty search; a lookup callback
	        /// compares its captured value with this to know whether it is still the latest.
	        /// </summary>
	        private int        _search_id;
	        private bool       _no_results;
	        private bool       _has_results;
	        private string     _placeholder;
	        /// <summary>
	        /// Loads thumbnails for the current ItemsSource; it is cancelled whenever the list is
	        /// about to be replaced or the page disappears.
	        /// </summary>
	        private ProfileThumbnailLoader         _prof_thumb_loader;
			protected enumEntityType               _EntityType;
	        /// <summary>
	        /// Reused buffer holding the last lookup's converted results; SearchComplete clears it
	        /// before filling it.
	        /// </summary>
	        protected List<RecentEntity>           _SearchResults = new List<RecentEntity>(); 
	        private ObservableRangeCollection<RecentEntity> _items_source;
			/// <summary>
			/// Null until SetupRecent loads it from the cache; SaveSelectedEntity skips saving
			/// while it is null.
			/// </summary>
			protected List<RecentEntity>           _RecentList;
            //------------------------------------------------------------------------------------------------
	        public BaseSearchViewModel() : base()
	        {
	            // Start in the state that shows the list rather than the no-results message.
	            HasResults 				= true;
	            NoResults   			= false;
	            ItemsSource         	= new ObservableRangeCollection<RecentEntity>();
				SearchEntityList        = new List<EntityListItem>();
	            _prof_thumb_loader      = new ProfileThumbnailLoader();
				
                // The recent list and cache are updated before ItemSelected is raised, so
                // listeners already see the selection in the recent list.
                ItemSelectedCommand = new Command<RecentEntity>(parameter =>
					{
                        SaveSelectedEntity(parameter);
						OnItemSelected(parameter);
                    });

                EmptySearchCommand = new Command(() =>
  					{
						OnEmptySearch();
                    });

                FilterSearchCommand = new Command<string>(parameter =>
					{
                        OnFilterSearch(parameter);
                    });

                ShowRecentCommand = new Command(() =>
					{
                        SetupRecent();
				    });

                RefreshImagesCommand = new Command(() =>
	                {
                        RefreshProfileImages();
				    });
	        }
            //------------------------------------------------------------------------------------------------
	        public System.Windows.Input.ICommand RefreshImagesCommand { get; protected set; }
	        public System.Windows.Input.ICommand ShowRecentCommand    { get; protected set; }
	        public System.Windows.Input.ICommand ItemSelectedCommand  { get; protected set; }
	        public System.Windows.Input.ICommand EmptySearchCommand   { get; protected set; }
	        public System.Windows.Input.ICommand FilterSearchCommand  { get; protected set; }
            //------------------------------------------------------------------------------------------------
			public void ClearCache()
			{
                List<RecentEntity> all = new List<RecentEntity>(); 
	       		foreach(RecentEntity person in ItemsSource)
		   		{
		       		all.Add(person); 
	       		}
	       	
                // Items shown that are not in the recent list, compared by the element type's
                // equality; an empty result means only recent entries, or nothing, are shown, so
                // the visible list is cleared, while search results stay on screen.
                var inter = all.Except(_RecentList).ToList(); 
				if (inter.Count == 0)
				{
					ItemsSource.Clear(); 
				}
				
				// Cleared in place and then written back, so the cache entry becomes an empty list
				// rather than being removed.
				_RecentList.Clear();
	
	    		// clear the recent from the oceancache
                OceanFileCache oc = Program.GetOceanCache(); 
				oc.SetEncryptedTempData<List<RecentEntity>>(global::MineVik.Data.Core.FileCache.CacheScope.Server, "Recent" + this._EntityType.ToString(), _RecentList); 
			}
			//------------------------------------------------------------------------------------------------
		    public void OnDisappearing()
		    {
				_prof_thumb_loader.Cancel(); 
		    }
            //------------------------------------------------------------------------------------------------
            protected void OnEmptySearch()
            {
				_prof_thumb_loader.Cancel(); 
				// Makes any pending lookup stale, so its callback cannot overwrite the recent list
				// restored below.
				_search_id++;
		        HasResults   = true;
				NoResults    = false;
    
		        // Only restore when a search replaced the list; otherwise the recent list is still
		        // showing.
		        if (_has_searched == true)
		        {
		            _has_searched = false;
		            ItemsSource.Clear();
                    SearchEntityList.Clear(); 
		            foreach(RecentEntity person in _RecentList)
		            {
                        // SearchEntityList mirrors ItemsSource with just the name and ID of each
                        // entry.
                        SearchEntityList.Add(new EntityListItem(){Name = person.Name, ID = person.ID}); 
		            }
		            ItemsSource.AddRange(_RecentList);
		        }
            }
			//------------------------------------------------------------------------------------------------
		    protected void OnFilterSearch(string name)
		    {
				_prof_thumb_loader.Cancel(); 

                HasResults      = true;
		        NoResults       = false;
		        // Set before the lookup starts because a stale callback checks it to decide
		        // whether to raise EndSearch.
		        _has_searched   = true;

                //patch for apostrophe's s a funny char
                name = name.Replace("’", "'");
                
				// start timer display
		        OnBeginSearch(); 

                // retrieve the data from the service 
                int search_id = ++_search_id;
                // Example: a search for "a" gets id 5, then "ab" gets id 6; the callback for 5
                // sees 6 and is ignored while "ab" is pending, and only the callback for 6 fills
                // the list. If the box is emptied instead, id becomes 6 and _has_searched false,
                // so the callback for 5 only raises EndSearch to end the display started by
                // OnBeginSearch.
                DataFactory.GetEntityListAsync(Program.GetOcean(), _EntityType, name, (IOceanAsyncResult<List<IEntity>> ar) =>
                    {
                        // Only the latest lookup may change the list; older ones are ignored.
                        if (search_id == _search_id)
                            SearchComplete(ar);
                        else if (!_has_searched)
                            OnEndSearch();
                    }); 
            }
            //------------------------------------------------------------------------------------------------
		    private void SearchComplete(IOceanAsyncResult<List<IEntity>> ar)
		    {
		        try
		        {
		            // Both lists are rebuilt from scratch, so results from an earlier lookup never
		            // mix in.
		            _SearchResults.Clear();
					SearchEntityList.Clear(); 
		            
					// A null or empty result switches the view to its no-results message and
					// leaves the list empty.
					if (ar.Result != null && ar.Result.Count > 0)
		            {
		                foreach(IEntity person in ar.Result)
		                {
		                    // Entries are marked as not history to tell them apart from recent
		                    // ones; the description is "DOB: " with the short date, or empty when
		                    // the birth date is the default DateTime.
		                    _SearchResults.Add(new RecentEntity()
		                    {
		                        ID          = person.ID,
		                        Name        = person.Name,
                                Description = person.BirthDate != default(DateTime)? "DOB: " + person.BirthDate.ToString("d") : "",
                                IndexName   = person.IndexName, 
		                        EntityType  = _EntityType,
								IsHistory   = false, 
		                    });                

					    	SearchEntityList.Add(new EntityListItem(){Name = person.Name, ID = person.ID}); 
		                }
		            }
		            else
		            {
						// display the message "no results found"
		                HasResults  = false;
						NoResults   = true;
		            }
		        }

		        catch (Exception ex)
		        {
		            ExceptionHandler.HandleException(ex, true);
		        }

		        finally
		        {
		            // Runs even after an exception, so the view always gets the list and
		            // EndSearch; if conversion failed midway, the entries converted so far are
		            // shown.
		            ItemsSource.Clear();
					ItemsSource.AddRange(_SearchResults);
		            OnEndSearch();
		        	RefreshProfileImages(); 
				}
		    }
            //------------------------------------------------------------------------------------------------
			protected void SetupRecent()
            {
                // get the recent from the oceancache
                OceanFileCache oc = Program.GetOceanCache(); 
                // Stored under "Recent" plus the entity type name, so each entity type has its own
                // list; a missing entry yields null, replaced by an empty list below.
                _RecentList = oc.GetEncryptedTempData<List<RecentEntity>>(global::MineVik.Data.Core.FileCache.CacheScope.Server, "Recent" + this._EntityType.ToString());

                if (_RecentList == null)
                    _RecentList = new List<RecentEntity>(); 

                ItemsSource.Clear();
                SearchEntityList.Clear();
				foreach(RecentEntity person in _RecentList)
				{
                    // Every loaded entry is flagged as history, whatever was stored.
                    person.IsHistory = true; 
                    SearchEntityList.Add(new EntityListItem(){Name = person.Name, ID = person.ID}); 
				}
				ItemsSource.AddRange(_RecentList);
				
                // Thumbnails start only after ItemsSource holds the recent entries.
                RefreshProfileImages();
            }
            //------------------------------------------------------------------------------------------------
			private void RefreshProfileImages()
			{
	            // Works on the live collection, which is why the list-changing methods cancel the
	            // loader first.
	            _prof_thumb_loader.Run(ItemsSource); 
			}
			//------------------------------------------------------------------------------------------------
		    protected virtual void SaveSelectedEntity(RecentEntity recent)
		    {
				// Nothing is recorded until SetupRecent has loaded the list.
				if (_RecentList != null)
                {
					// mark the recent as a history
					recent.IsHistory = true; 
			    	foreach(RecentEntity person in _RecentList)
			    	{
			        	// An earlier entry with the same ID is dropped so the entity appears once;
			        	// the break is needed because removing from a List during foreach would
			        	// throw on the next step.
			        	if (person.ID == recent.ID)
			        	{
			            	_RecentList.Remove(person);
			            	break;
			        	}
			    	}
			
			    	// add to front
			    	_RecentList.Insert(0, recent);
			
			    	// Keeps at most ten entries: with ten stored, a new ID makes eleven and the
			    	// oldest, at the end, is removed.
			    	while (_RecentList.Count > 10)
			    	{
			        	_RecentList.RemoveAt(_RecentList.Count - 1);
			    	}
			
			    	// add the recent to the oceancache
                	OceanFileCache oc = Program.GetOceanCache(); 
		            // The cache is rewritten on every selection, so the order survives reloads.
		            oc.SetEncryptedTempData<List<RecentEntity>>(global::MineVik.Data.Core.FileCache.CacheScope.Server, "Recent" + this._EntityType.ToString(), _RecentList); 
				}
		    }
			//------------------------------------------------------------------------------------------------
	        public string Placeholder
	        {
	            get { return _placeholder; }
	            protected set
	            {
	                // Change events fire only when the value actually differs; the same pattern is
	                // used by the properties below.
	                if (_placeholder != value)
	                {
	                    _placeholder = value;
	                    OnPropertyChanged("Placeholder");
	                }
	            }
	        }
            //------------------------------------------------------------------------------------------------
	        public ObservableRangeCollection<RecentEntity> ItemsSource
	        {
	            get { return _items_source; }
	            protected set
	            {
	                if (_items_source != value)
	                {
	                    _items_source = value;
	                    OnPropertyChanged("ItemsSource");
	                }
	            }
	        }
	
	        public bool HasResults
	        {
	            get { return _has_results; }
	            protected set
	            {
	                if (_has_results != value)
	                {
	                    _has_results = value;
	                    OnPropertyChanged("HasResults");
	                }
	            }
	        }
	
	        public bool NoResults
	        {
	            get { return _no_results; }
	            protected set
	            {
	                if (_no_results != value)
	                {
	                    _no_results = value;
	                    OnPropertyChanged("NoResults");
	                }
	            }
	        }

            /// <summary>
            /// A plain list with no change notification, kept in step with ItemsSource by the
            /// methods above.
            /// </summary>
            public List<EntityListItem> SearchEntityList { get; protected set; }
            //------------------------------------------------------------------------------------------------
	        public event EventHandler<MobileShared.ContentEventArgs> ItemSelected;
	
	        protected void OnItemSelected(RecentEntity person)
	        {
	            if (ItemSelected != null)
	            {
	                ItemSelected(this, new MobileShared.ContentEventArgs {Content = person});
	            }
	        }
       	    //------------------------------------------------------------------------------------------------
		    public event EventHandler<EventArgs> BeginSearch;

		    /// <summary>
		    /// Raised at the start of every filter search; the matching EndSearch comes from
		    /// SearchComplete or a stale callback.
		    /// </summary>
		    protected void OnBeginSearch()
		    {
		        if (BeginSearch != null)
		        {
		            BeginSearch(this, EventArgs.Empty);
		        }
		    }
       	    //------------------------------------------------------------------------------------------------
		    public event EventHandler<EventArgs> EndSearch;

		    protected void OnEndSearch()
		    {
		        if (EndSearch != null)
		        {
		            EndSearch(this, EventArgs.Empty);
		        }
		    }
       	}
    //------------------------------------------------------------------------------------------------
}
