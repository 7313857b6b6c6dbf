/*
 * Names one tooth chart view by ID and shows its Name wherever it is turned into text.
 */
using MineVik.DataModel.Core.TreatmentCard;

namespace MineVik.DataModel.TreatmentCard{
	public class ToothChartView : IToothChartView{
		public string	ID		{	get; set;	}
		public string	Name	{	get; set;	}

		public override string ToString(){
			return ( Name );
		}
	}
}
