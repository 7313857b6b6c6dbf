/*
 * Runs a server-side select command chosen by an enum value and returns the first table of its
 * result as a Recordset. The parameters go in the request body, as XML in server sessions and as
 * JSON otherwise. The reply is rebuilt into a DataSet by the platform's IDataSetSerialization
 * service, which is resolved through DependencyService.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Pcl;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.Data.Core.Ocean;
using MineVik.Utility;
using Xamarin.Forms;

namespace MineVik.Data.Ocean
{
    public class CommandExecutorProxy : ProxyBase
    {
        public CommandExecutorProxy(OceanBase ocean)
            : base(ocean)
        {
        }

        /// <summary>
        /// This overload runs the same command without a progress callback.
        /// </summary>
        public Recordset ExecuteSelectCommand(enumSelectCommandType commandType, List<CmdParam> parameters)
        {
            return ExecuteSelectCommand(commandType, parameters, null);
        }

        public Recordset ExecuteSelectCommand(enumSelectCommandType commandType, List<CmdParam> parameters, OceanProgressCallback progressCallback)
        {
            Recordset result = null;

            try
            {
                string URISuffixString = @"/CommandExecutor/ExecuteSelectCommand?commandType={commandType}";

                // The command type travels as its integer value in the query string.
                URISuffixString = ReplaceValue(URISuffixString, "commandType", ((int)commandType).ToString());


                // The body format follows the session type, just as the reply parsing below does.
                string cmdParams = Ocean.IsOceanServerSession() ?
                        SerializationHelpers.SerializeObjectToXmlString(parameters, false)
                            :
                        JsonConvert.SerializeObject(parameters);


                Uri iri = new Uri(Ocean.BaseURL + URISuffixString);

                string data = Ocean.GetResponseString(iri, cmdParams, progressCallback);

                if (!string.IsNullOrEmpty(data))
                {
                    DataSet ds = null;

                    if (Ocean.IsOceanServerSession())
                    {
                        OceanCrypto crypto = new OceanCrypto(Ocean);

                        // Server replies are decrypted while they are read, using the session's
                        // symmetric key and the initialization vector that OceanCrypto returns for
                        // the client ID.
                        ds = DependencyService.Get<IDataSetSerialization>()
                            .FromXml(data, Ocean.SymmetricKey, crypto.GetInitializationVector(Ocean.ClientID));
                    }
                    else
                    {
                        ds = DependencyService.Get<IDataSetSerialization>()
                            .FromJson(data);
                    }

                    // Only the first table is kept. An empty reply, a DataSet with no tables or a
                    // handled failure each return null. After the table is wrapped, the DataSet's
                    // tables are cleared and the DataSet is disposed.
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        result = new Recordset(ds.Tables[0]);

                        ds.Tables.Clear();

                        ds.Dispose();

                        ds = null;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }

            return result;
        }
    }
}
