using System.ComponentModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Patients;
using MineVik.DataModel.Settings;

namespace MineVik.MineVik.Models
{
    /// <summary>
    /// Referral extended with a grouping key used for list display, and the thumbnail the
    /// profile thumbnail loader fills in (cells bind ThumbImageInfo, as for Relationship).
    /// </summary>
    public class PatientReferralItem : PatientReferral, IProfileThumbnail, INotifyPropertyChanged
    {
        /// <summary>
        /// The list groups GroupType holds, as ProfessionalsAndReferralsViewModel numbers them.
        /// </summary>
        public enum enumGroupType { Professionals = 0, YouReferBy = 1, Weref = 2, RefUs = 3 }

        public int GroupType { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        byte[] thumb_image;
        public byte[] ThumbImage
        {
            get { return thumb_image; }
            set
            {
                if (thumb_image != value)
                {
                    thumb_image = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ThumbImageInfo)));
                }
            }
        }

        public RecentEntity.sThumbImageInfo ThumbImageInfo
        {
            get { return new RecentEntity.sThumbImageInfo { ThumbImage = thumb_image, EntityType = EntityType }; }
        }
    }
}
