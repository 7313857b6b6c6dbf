/*
 * Holds the text of one recent search, stored as an XML attribute and empty until set.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;

using MineVik.Utility;

namespace MineVik.DataModel.Settings{
	[DataContract]
	public class RecentSearch{
		private string					_Text = string.Empty;
		[XmlAttributeAttribute]
		public	string					Text							{	get{	return ( _Text );	}
																			set{	_Text = value;		}	}
	}
}
