/*
 * Builds the profile page that matches an entity type over a shared list and index, then pushes it
 * onto the navigation stack. GetPageFromType chooses and creates the page, and for every type
 * except Patient it attaches the optional callback to the page's ChangedDefaultImage event. An
 * entity type with no case yields null, and NavigateToEntity then pushes nothing.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ProfileNavigator
    {
        /// <summary>
        /// Because it is async void, control returns to the caller at the await, so callers cannot
        /// wait for the push to finish or catch its exceptions.
        /// </summary>
        public static async void NavigateToEntity(INavigation navigation, List<EntityListItem> list, int index, enumEntityType type, EventHandler<EventArgs> callback = null)
        {
            BaseProfilePage page = null;
            page = GetPageFromType(list, index, type, callback);

            if(page != null)
                await navigation.PushAsyncSingle(page, true);
        }

        /// <summary>
        /// The list and index are handed unchanged to the page constructor, so the index must refer
        /// to an entry in that same list.
        /// </summary>
        static BaseProfilePage GetPageFromType(List<EntityListItem> list, int index, enumEntityType type, EventHandler<EventArgs> callback)
        {
            BaseProfilePage rtnPage = null;

            switch (type)
            {
                // A Patient page gets no ChangedDefaultImage subscription, so any callback passed
                // for this type is ignored.
                case enumEntityType.Patient:
                    rtnPage = new PatientProfilePage(list, index);
                    break;
                case enumEntityType.BillingParty:
                    rtnPage = new BillingPartyProfilePage(list, index);
                    rtnPage.ChangedDefaultImage += callback;
                    break;
                case enumEntityType.Doctor:
                    rtnPage = new DoctorProfilePage(list, index);
                    rtnPage.ChangedDefaultImage += callback;
                    break;
                // NonPatient and Person both open the same NonPatientProfilePage.
                case enumEntityType.NonPatient:
                case enumEntityType.Person:
                    rtnPage = new NonPatientProfilePage(list, index);
                    rtnPage.ChangedDefaultImage += callback;
                    break;
                case enumEntityType.EntityContact:
                    rtnPage = new EntityContactProfilePage(list, index);
                    rtnPage.ChangedDefaultImage += callback;
                    break;
            }

            return rtnPage;
        }
    }
}
