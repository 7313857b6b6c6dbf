/*
 * Serves as the base view model for a profile page that shows one entity from a list, with email,
 * text and call actions and a mugshot image. FindEntity starts asynchronous loads of phone
 * numbers, and of email addresses for persons when the feature is on. LoadPhoneNumbersCallback
 * picks the default and SMS numbers, sets whether text and call are enabled, and then starts the
 * mugshot's default image load. When PopulateData runs depends on ShowedPullDown: if it is true,
 * it runs straight after the numbers load; otherwise it runs when the mugshot reports its default
 * image loaded. Swipes move ListIndex through ProfileList. A captured image is kept and sent
 * through SetEntityImageAsync, and the callback either reloads the mugshot or raises
 * ImageSendFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Xamarin.Forms;
using MineVik.MobileShared.Interfaces;

using MineVik.Data.Core;
using MineVik.Data;
using MineVik.Data.Core.Ocean;
using MineVik.MobileShared;

using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Licensing;

using MineVik.MineVik.Resources;
using MineVik.DataModel.Core.Entities;
using MineVik.DataModel.Entities;

using MineVik.Utility;

namespace MineVik.MineVik.ViewModels
{
    public abstract class BaseProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// After a successful load this refers to the list returned by the data call, not the one
        /// created in the constructor.
        /// </summary>
        protected List<IPhoneNumber> _numbers;
        private string _default_phone_number;
        /// <summary>
        /// The number SMSCommand texts: the first number CanUseSMS accepts, or the first number if
        /// none qualifies; null until numbers load.
        /// </summary>
        private string _sms_phone_number;
        protected List<IEmailAddress> _emails;

        private string email;
        private string address;
        private string website;

        private double email_opacity;
        private double txt_opacity;
        private double call_opacity;
        private bool email_enabled;
        private bool txt_enabled;
        private bool call_enabled;

        private bool show_email_drawer;
        private bool show_address_drawer;
        private bool show_website_drawer;

        /// <summary>
        /// If true, PopulateData runs from LoadPhoneNumbersCallback; if false, it runs from the
        /// mugshot's DefaultImageLoaded handler.
        /// </summary>
        protected bool ShowedPullDown;

        private IPhoneService phone_service;

        /// <summary>
        /// FindEntity compares this field, while the data calls pass GetEntityType(); the two are
        /// read separately.
        /// </summary>
        protected enumEntityType EntityType;
        protected Dictionary<string, IDoliItem> _DoliItems;

        public event EventHandler<ContentEventArgs> AddNumbers;
        public event EventHandler<EventArgs> ImageSendFailed;
        public event EventHandler<EventArgs> ProfileRefreshed;
        public event EventHandler<EventArgs> AutoPullDown;
        public event EventHandler<EventArgs> AutoPullUp;
        public bool DefaultSave {get;set;}

        protected abstract void PopulateData();
        protected abstract enumEntityType GetEntityType();
        protected abstract ImageSource GetDefaultImagePlaceHolder();
        protected abstract IEntity GetEntity();
        /// <summary>
        /// Kept after a send so ResendCapturedImageCommand can send the same bytes again without a
        /// new capture.
        /// </summary>
        private byte[] _DefaultImageToSet;

        public ProfileMugshotViewModel ProfileMugshot {get;protected set;}
        public string EntityID {get;protected set;}

        /// <summary>
        /// Set to ProfileList[ListIndex] by the swipe methods before RefreshProfile runs.
        /// </summary>
        protected EntityListItem _current_profile;
        public int ListIndex {get;protected set;}
        public List<EntityListItem> ProfileList {get;protected set;}

        public BaseProfileViewModel()
        {
            _numbers = new List<IPhoneNumber>();
            _emails = new List<IEmailAddress>();

            _DoliItems = Program.GetDoliItems();

            phone_service = DependencyService.Get<IPhoneService>();

            EmailOpacity = 1.0f;

            ProfileMugshot = new ProfileMugshotViewModel();
            // Only populates here when ShowedPullDown is false; otherwise LoadPhoneNumbersCallback
            // has already called PopulateData.
            ProfileMugshot.DefaultImageLoaded += (sender, e) => 
            {
                if(!ShowedPullDown)
                    PopulateData();
            };

            // Text and call start from what the device can do; LoadPhoneNumbersCallback later
            // disables both when the profile has no numbers and restores them when it has some.
            if(!phone_service.CanSendSMS)
            {
                TextOpacity = .5f;
                TextEnabled = false;
            }
            else
            {
                TextOpacity = 1.0f;
                TextEnabled = true;
            }

            if(!phone_service.CanDialNumber)
            {
                CallOpacity = .5f;
                CallEnabled = false;
            }
            else
            {
                CallOpacity = 1.0f;
                CallEnabled = true;
            }


            // Email is concatenated as is, so a null Email opens a bare "mailto:" URI.
            EmailCommand = new Command(()=> 
                {
                    Device.OpenUri(new Uri("mailto:"+Email));
                });

            SMSCommand = new Command(()=> 
                {
                    // Sends to _sms_phone_number, which stays null until LoadPhoneNumbersCallback
                    // finds numbers.
                    if(phone_service.CanSendSMS)
                        phone_service.SendSMS(_sms_phone_number, "");
                });

            CallCommand = new Command<string>((string number)=>
                {
                    // The prefix setting is prepended as text, e.g. prefix "9" and number "123"
                    // dials "9123".
                    phone_service.DialNumber(Program.GetPhoneCallPrefixSetting()+number);
                });


            ImageCapturedCommand = new Command<byte[]>((byte[] parameter) =>
                {
                    _DefaultImageToSet = parameter;
                    SetEntityImage();
                }
                );

            ResendCapturedImageCommand = new Command(()=>
                {
                    SetEntityImage();
                }
                );
        }

       
        private void SetEntityImage()
        {
            // The busy state set here is cleared at the start of SetEntityImageCallback, whatever
            // the outcome.
            PageIndicatorMessage = Strings.ai_saving_image;
            IsPageBusy = true;
            global::MineVik.Data.Images.DataFactory.SetEntityImageAsync(Program.GetOcean(), GetEntity(), EntityType, DefaultSave, _DefaultImageToSet, SetEntityImageCallback);
        }
        
        /// <summary>
        /// These raisers check for subscribers first, since invoking an event with no handlers
        /// would throw.
        /// </summary>
        protected void OnAutoPullDown()
        {
            if(AutoPullDown != null)
                AutoPullDown(this, EventArgs.Empty);
        }

        protected void OnAutoPullUp()
        {
            if(AutoPullUp != null)
                AutoPullUp(this, EventArgs.Empty);
        }

        protected void OnAddNumbers(object numbers)
        {
            if(AddNumbers != null)
                AddNumbers(this, new ContentEventArgs{Content = numbers});
        }

        protected void OnImageSendFailed()
        {
            if(ImageSendFailed != null)
                ImageSendFailed(this, EventArgs.Empty);
        }

        protected void OnProfileRefreshed()
        {
            if(ProfileRefreshed != null)
                ProfileRefreshed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Texts the given number rather than the chosen SMS number, and does nothing when the
        /// device cannot send SMS.
        /// </summary>
        public void TextNumber(string number)
        {
            if(phone_service.CanSendSMS)
                phone_service.SendSMS(number, "");
        }

        public virtual void SwipedLeft()
        {
            // At the last item the swipe is ignored, e.g. with Count 3 and ListIndex 2, 3 >= 3
            // returns.
            if(ListIndex + 1 >= ProfileList.Count)
                return;
            // The compound assignment updates ListIndex first, and the new value is used as the
            // index.
            _current_profile = ProfileList[ListIndex+=1];                
            RefreshProfile();
        }

        public virtual void SwipedRight()
        {
            // At the first item (ListIndex 0) a right swipe is ignored.
            if(ListIndex - 1 < 0)
                return;
            _current_profile = ProfileList[ListIndex-=1];
            RefreshProfile();
        }

        protected virtual void RefreshProfile()
        {
            // Puts the placeholder back, replacing the previous profile's image until a new one
            // loads.
            ProfileMugshot.DefaultImageSource = GetDefaultImagePlaceHolder();
            OnPropertyChanged("DefaultImageSource");
        }

        public ICommand EmailCommand {get;protected set;}
        public ICommand SMSCommand {get;protected set;}
        public ICommand CallCommand {get;protected set;}

        public ICommand ImageCapturedCommand {get;protected set;}
        public ICommand ResendCapturedImageCommand {get;protected set;}
        

        public virtual void FindEntity()
        {          
            if(Program.FeatureSupported(enumAppFeature.PhoneNumbersForPerson))
            {
                // Email addresses are fetched only for persons; other entity types keep whatever
                // Email already holds.
                if(EntityType == enumEntityType.Person)
                    global::MineVik.Data.Entities.DataFactory.GetEntityEmailAddressesAsync(Program.GetOcean(), EntityID, LoadEmailAddressesCallback);
                global::MineVik.Data.Entities.DataFactory.GetEntityPhoneNumbers2Async(Program.GetOcean(), EntityID, GetEntityType(), LoadPhoneNumbersCallback);
            }
            else
            {
                global::MineVik.Data.Entities.DataFactory.GetEntityPhoneNumbersAsync(Program.GetOcean(), EntityID, GetEntityType(), LoadPhoneNumbersCallback);
            }
        }

        protected void LoadPhoneNumbersCallback(IOceanAsyncResult<List<IPhoneNumber>> ar)
        {
            try
            {
                // Resets the numbers before reading the result, so a null or empty result leaves
                // no numbers from an earlier profile.
                _numbers.Clear();
                DefaultPhoneNumber = null;
                _sms_phone_number = null;

                // A null result is handled the same as an empty list: text and call are dimmed to
                // .5 and disabled.
                if(ar != null && ar.Result != null)
                {
                    _numbers = ar.Result;

                    if(_numbers.Count > 0)
                    {
                        // With numbers present, enablement again follows the device's ability, as
                        // in the constructor.
                        TextOpacity = phone_service.CanSendSMS ? 1.0f : .5f;
                        TextEnabled = phone_service.CanSendSMS;
                        CallOpacity = phone_service.CanDialNumber ? 1.0f : .5f;
                        CallEnabled = phone_service.CanDialNumber;
                        // The default is always the first number, and the SMS number starts as
                        // that default. For [office, mobile] the default is office and SMS is
                        // mobile; for [office] both are office.
                        DefaultPhoneNumber = _numbers[0].Number;
                        _sms_phone_number = DefaultPhoneNumber;
                        foreach(IPhoneNumber phone in _numbers)
                        {
                            if(CanUseSMS(phone))
                            {
                                _sms_phone_number = phone.Number;
                                break;
                            }                        
                        }
                    }
                    else
                    {
                        TextOpacity = .5f;
                        TextEnabled = false;
                        CallOpacity = .5f;
                        CallEnabled = false;     
                    }
                }
                else
                {
                    TextOpacity = .5f;
                    TextEnabled = false;
                    CallOpacity = .5f;
                    CallEnabled = false;
                }
          
                // Loading the image here is what later triggers DefaultImageLoaded, and through it
                // PopulateData when ShowedPullDown is false.
                ProfileMugshot.LoadDefaultImage(EntityID, GetEntityType());
                if(ShowedPullDown)
                    PopulateData();     
            }
            catch(Exception e)
            {
                // Any exception in the callback, including one from PopulateData, goes to the
                // shared handler rather than escaping.
                ExceptionHandler.HandleException(e, true);
            }
        }

        protected void LoadEmailAddressesCallback(IOceanAsyncResult<List<IEmailAddress>> ar)
        {
            try
            {
                _emails.Clear();
                if(ar != null && ar.Result != null)
                {
                    _emails = ar.Result;
                    // Email is set only when at least one address comes back; otherwise it keeps
                    // its earlier value.
                    if(_emails.Count > 0)
                        Email = _emails[0].Address;
                }

            }
            catch(Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// Uses the exact type, so only a PhoneNumber2 instance uses its UseForSMS flag; every
        /// other type falls back to matching its Description.
        /// </summary>
        public bool CanUseSMS(IPhoneNumber number)
        {
            bool s = false;

            if(number.GetType() == typeof(PhoneNumber2))
                s = (number as IPhoneNumber2).UseForSMS;
            else
            {
                // Matching ignores case and surrounding spaces, so " Mobile " and "CELL" both
                // count as SMS-capable.
                string d = number.Description.ToLower().Trim();
                s = (d == "cell" || d == "mobile");
            }
            return s;
        }

        /// <summary>
        /// Counts as empty only when street, city, state and postal code are all null, empty or
        /// whitespace.
        /// </summary>
        public bool EmptyAddress(IAddress address)
        {
            if(string.IsNullOrWhiteSpace(address.Street) && string.IsNullOrWhiteSpace(address.City) && 
                string.IsNullOrWhiteSpace(address.State) && string.IsNullOrWhiteSpace(address.PostalCode))
                return true;
            return false;
        }

        /// <summary>
        /// The protected setters below raise PropertyChanged only when the value actually changes.
        /// </summary>
        public double EmailOpacity
        {
            get{return email_opacity;}
            protected set
            {
                if(email_opacity != value)
                {
                    email_opacity = value;
                    OnPropertyChanged("EmailOpacity");
                }
            }
        }

        public double TextOpacity
        {
            get{return txt_opacity;}
            protected set
            {
                if(txt_opacity != value)
                {
                    txt_opacity = value;
                    OnPropertyChanged("TextOpacity");
                }
            }
        }

        public double CallOpacity
        {
            get{return call_opacity;}
            protected set
            {
                if(call_opacity != value)
                {
                    call_opacity = value;
                    OnPropertyChanged("CallOpacity");
                }
            }
        }

        public bool EmailEnabled
        {
            get{return email_enabled;}
            protected set
            {
                if(email_enabled != value)
                {
                    email_enabled = value;
                    OnPropertyChanged("EmailEnabled");
                }
            }
        }

        public bool TextEnabled
        {
            get{return txt_enabled;}
            protected set
            {
                if(txt_enabled != value)
                {
                    txt_enabled = value;
                    OnPropertyChanged("TextEnabled");
                }
            }
        }

        public bool CallEnabled
        {
            get{return call_enabled;}
            protected set
            {
                if(call_enabled != value)
                {
                    call_enabled = value;
                    OnPropertyChanged("CallEnabled");
                }
            }
        }

        public string Email
        {
            get{return email;}
            protected set
            {
                if(email != value)
                {
                    email = value;
                    OnPropertyChanged("Email");
                }
            }
        }

        public string Address
        {
            get{return address;}
            protected set
            {
                if(address != value)
                {
                    address = value;
                    OnPropertyChanged("Address");
                }
            }
        }

        public string DefaultPhoneNumber
        {
            get { return _default_phone_number; }
            // Unlike the other setters, this one is public and raises PropertyChanged on every
            // assignment, even if the value is the same.
            set 
            { 
                _default_phone_number = value;
                OnPropertyChanged("DefaultPhoneNumber");
            }
        }

        public string Website
        {
            get{return website;}
            protected set
            {
                if(website != value)
                {
                    website = value;
                    OnPropertyChanged("Website");
                }
            }
        }
            
        /// <summary>
        /// The drawer flags also notify on every set, changed or not.
        /// </summary>
        public bool ShowEmailInDrawer
        {
            get{return show_email_drawer;}
            set{show_email_drawer = value; OnPropertyChanged("ShowEmailInDrawer");}
        }
        public bool ShowAddressInDrawer
        {
            get{return show_address_drawer;}
            set{show_address_drawer = value; OnPropertyChanged("ShowAddressInDrawer");}
        }
        public bool ShowWebsiteInDrawer
        {
            get{return show_website_drawer;}
            set{show_website_drawer = value; OnPropertyChanged("ShowWebsiteInDrawer");}
        }

        public void SetEntityImageCallback(IOceanAsyncResult<bool> ar)
        {
            IsPageBusy = false;
            // A cancelled send only clears the busy state; neither the image reload nor the
            // failure event happens.
            if(!ar.Cancel)
            {
                // The result is handled on the main thread because it updates the mugshot or
                // raises an event that the UI handles.
                Device.BeginInvokeOnMainThread(() => 
                    {
                        if(ar.Result)
                            ProfileMugshot.LoadDefaultImage(GetEntity().ID,  GetEntityType());
                        else
                            OnImageSendFailed();
                    }
                );
            }
        }
    }
}
