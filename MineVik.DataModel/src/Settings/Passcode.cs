/*
 * Holds one stored passcode record: user name, code, password and creation time, each written as
 * an XML attribute. Key is an upper-cased copy of Username and is left out of XML, so lookups
 * keyed on it match whatever the letter case. DateCreated starts at the local time of construction
 * and is replaced when a stored value is read in.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;

using MineVik.Utility;

namespace MineVik.DataModel.Settings{
	[DataContract]
	public class Passcode{
		[XmlIgnore]
		public	string				Key				{	get{	return ( _Username.ToUpper() );	}	}

		private string				_Username = string.Empty;
		[XmlAttributeAttribute]
		public	string				Username		{	get{	return ( _Username );		}
														set{	_Username = value;			}	}

		private string				_Code = string.Empty;
		[XmlAttributeAttribute]
		public	string				Code			{	get{	return ( _Code );		}
														set{	_Code = value;			}	}

		private string				_Password = string.Empty;
		[XmlAttributeAttribute]
		public	string				Password		{	get{	return ( _Password );		}
														set{	_Password = value;			}	}

		private DateTime			_DateCreated = DateTime.Now;
		[XmlAttributeAttribute]
		public	DateTime			DateCreated		{	get{	return ( _DateCreated );	}
														set{	_DateCreated = value;		}	}
	}
}
