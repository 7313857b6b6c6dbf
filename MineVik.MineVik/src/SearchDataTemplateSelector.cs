using MineVik.DataModel.Core;
using MineVik.DataModel.Settings;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class SearchDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate RecentSearchTemplate { get; set; }
        public DataTemplate RecentPatientSearchTemplate { get; set; }
        public DataTemplate SearchTemplate { get; set; }
        public DataTemplate PatientSearchTemplate { get; set; }

        public SearchDataTemplateSelector() : base()
        {
            RecentSearchTemplate = new DataTemplate(typeof(RecentEntityCell));
            RecentPatientSearchTemplate = new DataTemplate(typeof(RecentEntityDetailCell));
            SearchTemplate = new DataTemplate(typeof(EntityCell));
            PatientSearchTemplate = new DataTemplate(typeof(EntityDetailCell));
        }

        /// <summary>
        /// Picks one of four cells from two flags: whether the entry is history and whether it is a
        /// patient. A history patient gets RecentEntityDetailCell; a non-history
        /// other type gets EntityCell.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Every item must be a RecentEntity; any other type leaves ty null and the next line
            // throws.
            var ty = item as RecentEntity;

            if (ty.IsHistory)
            {
                if (ty.EntityType == enumEntityType.Patient)
                    return RecentPatientSearchTemplate;

                return RecentSearchTemplate;
            }
            else
            {
                if (ty.EntityType == enumEntityType.Patient)
                    return PatientSearchTemplate;

                return SearchTemplate;
            }
        }

    }
}
