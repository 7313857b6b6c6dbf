/*
 * Loads a person by ID from an ocean data source, either directly or by queuing the load and
 * passing the result to a callback. GetPerson sends a one-parameter select command through a
 * command executor proxy and fills a person object from the returned recordset.
 */
namespace MineVik.Data.Persons
{
    using System;

    using MineVik.Data.Core.Ocean;
    using MineVik.Data.Ocean;
    using MineVik.DataModel;
    using MineVik.DataModel.Core;
    using MineVik.DataModel.Core.Persons;
    using MineVik.DataModel.Persons;
    using MineVik.Utility;

    public class DataFactory
    {
        public static void GetPersonAsync(OceanBase ocean, string personID, OceanAsyncCallback<IPerson> callback)
        {
            ThreadPool.QueueUserWorkItem(new Action(() => 
            {
                OceanAsyncResult<IPerson> asyncResult = null;
                try
                {
                    asyncResult = new OceanAsyncResult<IPerson>(DataFactory.GetPerson(ocean, personID));
                }
                finally
                {
                    // This runs in finally, so the callback is invoked even if building the result
                    // throws; in that case it receives null.
                    callback(asyncResult);
                }
            }));
        }
        
        public static IPerson GetPerson(OceanBase ocean, string personID)
        {
            // The person is created before the query, so a person object is returned even when
            // loading fails.
            IPerson person = DataModelFactory.GetPerson();
            try
            {
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                CmdParams parms = new CmdParams();
                parms.Add(new CmdParam { Name = "PersonID", Value = personID });
                Recordset dr = proxy.ExecuteSelectCommand(enumSelectCommandType.PersonByPersonId, parms);
                
                Entities.DataFactory.LoadEntityInfo(person, dr);
                dr.Close();
                dr.Dispose();
                dr=null;
            }
            catch (Exception ex)
            {
                // The exception is handed to the shared handler instead of being rethrown, so
                // callers get the person as it stood when the error occurred.
                ExceptionHandler.HandleException(ex, true);
            }
            return person;
        }  // GetPerson(string personId)

    } // class DataFactory
}
