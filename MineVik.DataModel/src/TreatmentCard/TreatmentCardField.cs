/*
 * Describes one field of a treatment card layout: its code, type, width and a set of flags for
 * display and entry rules. Each field gets its lookup-item collection from DataModelFactory when
 * it is constructed, and the setter can replace that collection.
 */
using System;

using MineVik.DataModel.Core.TreatmentCard;

namespace MineVik.DataModel.TreatmentCard{
	public class TreatmentCardField : ITreatmentCardField{
		public string					ID						{	get; set;	}
		public string					Code					{	get; set;	}
		public string					Description				{	get; set;	}
		public int						Width					{	get;set;	}
		public string					Type					{	get; set;	}
		public bool						ShowInDOMO				{	get; set;	}
		public bool						IsRequired				{	get; set;	}
		public int						LookupSelection			{	get; set;	}
		public int						LookupDisplay			{	get; set;	}
		public bool						IsSecurityRestricted	{	get; set;	}
		public bool						PromptForOverride		{	get; set;	}
		public bool						RequireFingerprint		{	get; set;	}
		public bool						IsRichText				{	get; set;	}
		public bool						Continue				{	get;set;	}
		public bool						PrefillWithApptTypeDesc	{	get;set;	}

		private ITreatmentCardFieldLookupItems _LookupItems = DataModelFactory.GetTreatmentCardFieldLookupItems();
		public ITreatmentCardFieldLookupItems	LookupItems			{
			get	{	return _LookupItems;	}
			set{	_LookupItems = value;	}
		}
	}
}
