/*
 * Relationship links to another entity with a description, and raises change notices for binding.
 * The entity type and thumbnail bytes are mirrored into ThumbImageInfo, and every change to any of
 * the three raises "ThumbImageInfo", so bound views refresh the combined thumbnail data.
 */
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Entities;
using MineVik.DataModel.Settings;
using System.ComponentModel;

namespace MineVik.DataModel.Entities
{
    public class Relationship : IRelationship, IProfileThumbnail, System.ComponentModel.INotifyPropertyChanged
    {
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first keeps an unsubscribe between the null check and the call
            // from causing a null invoke.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string EntityID { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string IndexName { get; set; }

        public override string ToString()
        {
            // E.g. "Jane Doe (Mother)".
            return Name + " (" + Description + ")";
        }

        /// <summary>
        /// New relationships default to Relation until EntityType is set.
        /// </summary>
        private enumEntityType _EntityType = enumEntityType.Relation;

        public enumEntityType EntityType
        {
            get
            { return _EntityType; }
            set
            {
                _EntityType = value;
                _ThumbImageInfo.EntityType = _EntityType;
                // Raises "ThumbImageInfo" only, not "EntityType", so bindings to EntityType itself
                // get no notice.
                OnPropertyChanged("ThumbImageInfo");
            }
        }

        private byte[] thumbimage;

        public byte[] ThumbImage
        {
            get
            {
                return thumbimage;
            }

            set
            {
                // Compares array references, so a different array with the same bytes still counts
                // as a change.
                if (thumbimage != value)
                {
                    thumbimage = value;
                    _ThumbImageInfo.ThumbImage = thumbimage;
                    OnPropertyChanged("ThumbImageInfo");
                }
            }
        }

        private RecentEntity.sThumbImageInfo _ThumbImageInfo;

        public RecentEntity.sThumbImageInfo ThumbImageInfo
        {
            get
            { return _ThumbImageInfo; }
            set
            {
                // Replacing the whole value does not update thumbimage or _EntityType, so
                // ThumbImage and EntityType can then differ from it.
                _ThumbImageInfo = value;
                OnPropertyChanged("ThumbImageInfo");
            }
        }

    }
}
