/*
 * One selectable value for a lookup field; Value starts empty and is what ToString shows.
 */
using MineVik.DataModel.Core.TreatmentCard;

namespace MineVik.DataModel.TreatmentCard{
	public class TreatmentCardFieldLookupItem : ITreatmentCardFieldLookupItem{

		private string _Value = string.Empty;
		public		string Value{
			get	{	return _Value;	}
			set{	_Value = value;	}
		}

		public override string ToString()
		{
			return string.Format("{0}", Value );
		}
	}
}
