/*
 * Sends a voice command to the server session, either blocking or on a thread-pool thread that
 * reports the outcome through a callback. Both paths build a new VoiceCommandProxy for each call,
 * which serializes and posts the command.
 */
using System;

using MineVik.Data.Core;
using MineVik.Data.Core.Ocean;
using MineVik.VoiceCommand.DataModel;
using MineVik.VoiceCommand.Data.Ocean;
using MineVik.Utility;
using MineVik.VoiceCommand.DataModel.Core;
using MineVik.Data.Ocean;

namespace MineVik.VoiceCommand.Data
{
    public static class DataFactory
    {
        #region Methods

        public static void SendCommandAsync(OceanServerSession ocean, DataModel.VoiceCommand command, OceanAsyncCallback<bool> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<bool> result = null;

                try
                {
                    // SendCommand catches its own exceptions and returns false, so a failed send
                    // normally arrives here as a result wrapping false.
                    result = new OceanAsyncResult<bool>(SendCommand(ocean, command));
                }
                finally
                {
                    // Because this runs in finally, the callback still fires if building the
                    // result throws, and in that case it receives null.
                    if (callback != null)
                        callback(result);
                }
            });
        }

        public static bool SendCommand(OceanServerSession ocean, DataModel.VoiceCommand command)
        {
            bool result = false;

            try
            {
                VoiceCommandProxy proxy = new VoiceCommandProxy(ocean);
                result = proxy.SendCommand(command);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return result;
        }

        #endregion Methods
    }
}
