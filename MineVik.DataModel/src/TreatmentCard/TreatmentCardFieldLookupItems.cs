/*
 * A list of lookup items plus an IsLoaded flag that callers set themselves; nothing in the list
 * changes it.
 */
using System.Collections.Generic;

using MineVik.DataModel.Core.TreatmentCard;

namespace MineVik.DataModel.TreatmentCard{
	public class TreatmentCardFieldLookupItems : List<ITreatmentCardFieldLookupItem>, ITreatmentCardFieldLookupItems{
		private bool _IsLoaded;

		public bool IsLoaded{
			get{	return _IsLoaded;	}
			set{	_IsLoaded = value;	}
		}
	}
}
