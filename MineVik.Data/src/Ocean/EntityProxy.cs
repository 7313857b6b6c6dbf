/*
 * Reads an entity's history and contact records from the server and maps the JSON replies onto
 * History and Contact objects. Each method puts one id into a fixed query template and appends it
 * to the Ocean base URL. The caller's progress callback is passed through with the request.
 * Failures are routed to ExceptionHandler.HandleException. Afterwards the methods return whatever
 * result they started with: an empty list or a new, empty Contact.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel.Entities;
using MineVik.DataModel.Core;
using Newtonsoft.Json;
using MineVik.Utility;
using MineVik.Data.Core.Ocean;

namespace MineVik.Data.Ocean
{
    public class EntityProxy : ProxyBase
    {
        public EntityProxy(OceanBase ocean)
            : base(ocean)
        {
        }

        #region GET

        public List<History> GetEntityHistory(string entityId, enumEntityType entityType, OceanProgressCallback progress)
        {
            // An empty reply yields this empty list, not null.
            List<History> list = new List<History>();         
            try
            {
                string entityPath = "/EntityHistory/GetEntityHistoryInfoList?entityId={entityID}";
                entityPath = ReplaceValue(entityPath, "entityID", entityId);
                Uri path = new Uri(Ocean.BaseURL + entityPath);
                // The progress callback goes to the overload of GetResponseString that accepts
                // one.
                string item = Ocean.GetResponseString(path, progress);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<List<History>>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        /// <summary>
        /// Same request shape as GetEntityHistory, but against the contact list route; the id is
        /// used as the entity id in the query.
        /// </summary>
        public List<Contact> GetDoctorContacts(string entityId, enumEntityType entityType, OceanProgressCallback progress)
        {
            List<Contact> list = new List<Contact>();            
            try
            {
                string entityPath = "/EntityContacts/GetEntityContactInfoList?entityId={entityID}";
                entityPath = ReplaceValue(entityPath, "entityID", entityId);
                Uri path = new Uri(Ocean.BaseURL + entityPath);
                // As above, the callback is handed to the request so the caller can follow the
                // download.
                string item = Ocean.GetResponseString(path, progress);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<List<Contact>>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        public Contact GetEntityContactInfo(string entityContactId, enumEntityType entityType, OceanProgressCallback progress)
        {
            // A fresh Contact, not null, is returned when the reply is empty or when the request
            // fails and the handler returns.
            Contact contact = new Contact();            
            try
            {
                string entityPath = "/EntityContacts/GetEntityContactInfo?entityContactId={entityContactID}";
                // Here the placeholder is entityContactID, so the id names a single contact rather
                // than an entity.
                entityPath = ReplaceValue(entityPath, "entityContactID", entityContactId);
                Uri path = new Uri(Ocean.BaseURL + entityPath);
                string item = Ocean.GetResponseString(path, progress);
                if (!string.IsNullOrEmpty(item))
                {
                    contact = JsonConvert.DeserializeObject<Contact>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return contact;
        }

        #endregion    
    }
}
