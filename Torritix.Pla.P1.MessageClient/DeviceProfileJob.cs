/*
 * A Quartz job that refreshes the stored device profile, reading the folder path and API key from
 * its job data map and handing them to MessageHelper.RefreshDeviceProfile.
 */
using Torritix.Pla.P1.Common;
using Torritix.Pla.P1.MessageClient.Exceptions;
using Quartz;
using System;
using System.Threading.Tasks;

namespace Torritix.Pla.P1.MessageClient
{
    [DisallowConcurrentExecution]
    [PersistJobDataAfterExecution]

    internal class DeviceProfileJob : IJob
    {
        public const string Key_Folder_Path = "setting-FolderPath";
        public const string Key_Config_ApiKey = "config-ApiKey";

        Task IJob.Execute(IJobExecutionContext context)
        {
            string step = "Profile Job Setup";
            try
            {
                JobKey key = context.JobDetail.Key;
                JobDataMap dataMap = context.JobDetail.JobDataMap;
                MessageHelper.RefreshDeviceProfile(dataMap.GetString(Key_Folder_Path), dataMap.GetString(Key_Config_ApiKey));

            }
            catch (FolderPathException ex)
            {
                SDKLogger.Error(step, ex);
                // Only folder path failures are rethrown, so Quartz reports them as a job
                // exception; any other error is logged and the run counts as completed.
                throw;
            }
            catch (Exception ex)
            {
                SDKLogger.Error(step, ex);

            }
            return Task.CompletedTask;

        }
    }
}
