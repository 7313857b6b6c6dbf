/*
 * Describes one treatment card layout (ID, name, description and index) and its list of fields.
 * Fields starts as an empty list, so a new layout can be added to directly; the setter can replace
 * it, including with null.
 */
using System;
using System.Collections.Generic;

using MineVik.DataModel.Core.TreatmentCard;

namespace MineVik.DataModel.TreatmentCard{
	public class TreatmentCardLayout : ITreatmentCardLayout{
		public 	String									ID			{	get; set;	}
		public	String									Name		{	get; set;	}
		public	String									Description	{	get; set;	}
		public	int										Index		{	get; set;	}

		private List<ITreatmentCardField>				_Fields = new List<ITreatmentCardField>();
		public	List<ITreatmentCardField>				Fields		{
			get	{	return _Fields;	}
			set	{	_Fields = value;}
		}
	}
}
