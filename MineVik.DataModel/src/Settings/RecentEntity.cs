/*
 * Describes one recently used entity (ID, name, index name, description and type) for lists that
 * show a thumbnail and react to change notifications. The thumbnail bytes and the entity type are
 * mirrored into a ThumbImageInfo struct. Each update to either of them raises PropertyChanged for
 * ThumbImageInfo, so a bound view reloads the pair together.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;
using System.ComponentModel;

using MineVik.DataModel.Core;

namespace MineVik.DataModel.Settings{
	[DataContract]
	public class RecentEntity : IProfileThumbnail, INotifyPropertyChanged{
		#region INotifyPropertyChanged implementation
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged( string propertyName ){
			if ( PropertyChanged != null )
				PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
		}
		#endregion //INotifyPropertyChanged implementation

		public struct sThumbImageInfo{
			public	byte[]				ThumbImage;
			public	enumEntityType		EntityType;
		}

		public	bool						IsHistory							{	get; set;	}

		private string						_ID = string.Empty;
		[XmlAttributeAttribute]
		public	string						ID								{	get{	return ( _ID );		}
																				set{	_ID = value;		}	}
		private string						_Name = string.Empty;
		[XmlAttributeAttribute]
		public	string						Name							{	get{	return ( _Name );	}
																				set{	_Name = value;		}	}
		private string						_IndexName = string.Empty;
		[XmlAttributeAttribute]
		public	string						IndexName						{	get{	return ( _IndexName );	}
																				set{	_IndexName = value;	}	}
		private string						_Description = string.Empty;
		[XmlAttributeAttribute]
		public	string						Description						{	get{	return ( _Description );	}
																				set{	_Description = value;		}	}

		private enumEntityType				_EntityType = enumEntityType.Appointment;
		[XmlAttributeAttribute]
		public	enumEntityType				EntityType						{	get{	return ( _EntityType );	}
																				// Setting the type also writes it into the mirrored
																				// struct and announces ThumbImageInfo, not
																				// EntityType, so bindings on EntityType itself get
																				// no notice.
																				set{	_EntityType = value;	_ThumbImageInfo.EntityType = _EntityType;	OnPropertyChanged("ThumbImageInfo");}	}

		byte[] thumbimage;
		public 	byte[]						ThumbImage						{	get { return thumbimage; }
																				set {
																					// Arrays compare by reference, so assigning the same
																					// array again raises nothing, even if its bytes were
																					// changed in place.
																					if (thumbimage != value) {
																						thumbimage = value;
																						_ThumbImageInfo.ThumbImage = thumbimage;
																						OnPropertyChanged ("ThumbImageInfo");
																					}
																				}
																			}

		/// <summary>
		/// Alias for ID; it reads and writes the same field.
		/// </summary>
		public	string						EntityID						{	get{	return ( ID );	}
																				set{	ID = value;	}	}

		private	sThumbImageInfo				_ThumbImageInfo;
		/// <summary>
		/// The getter returns a copy of the struct, so editing the returned value changes nothing
		/// here. Setting the whole struct does not update ThumbImage or EntityType, so the two can
		/// drift apart.
		/// </summary>
		public	sThumbImageInfo				ThumbImageInfo					{	get{	return ( _ThumbImageInfo );	}
																				set{	_ThumbImageInfo = value;	OnPropertyChanged("ThumbImageInfo");	}	}
	}
}
