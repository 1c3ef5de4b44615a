/*
 * A Quartz job listener that logs each job's start, veto and completion, and relays outcomes
 * through two events: Exception_Reached when a job ended with an exception, and Reload_Profile
 * with the folder path after a successful run of the job named refreshProfile. With no subscriber,
 * the null-conditional calls skip the event.
 */
using Torritix.Pla.P1.Common;
using Torritix.Pla.P1.MessageClient.Exceptions;
using Quartz;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Pla.P1.MessageClient
{
    internal class JobListener : IJobListener
    {
        public string Name
        {
            get { return "JobListener"; }
        }

        public delegate void ExceptionReachedEventHandler(object sender, ExceptionReachedEventArgs e);
        public event ExceptionReachedEventHandler Exception_Reached;
        public delegate void ReloadInMemoryProfiles(string path);
        public event ReloadInMemoryProfiles Reload_Profile;

        public Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken ct)
        {
            SDKLogger.Info(string.Format("Job Vetoed: {0}", context.JobDetail.Key));
            return Task.CompletedTask;
        }

        public Task JobToBeExecuted(IJobExecutionContext context, CancellationToken ct)
        {
            SDKLogger.Info(string.Format("Job To Be Executed: {0}", context.JobDetail.Key));
            return Task.CompletedTask;
        }

        public Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken ct)
        {
            var dataMap = context.JobDetail.JobDataMap;
            if (jobException != null)
            {
                SDKLogger.Info(string.Format("Job Exception: {0} -> {1}", context.JobDetail.Key, jobException.Message));
                // An exception thrown out of a job's Execute, as DeviceProfileJob does for
                // FolderPathException, is passed to listeners wrapped in a JobExecutionException.
                Exception_Reached?.Invoke(this, new ExceptionReachedEventArgs(jobException));
            }
            else
            {
                SDKLogger.Info(string.Format("Job Was Executed: {0}", context.JobDetail.Key));
               
                // Matches the key name only, not its group, so the name given when scheduling must
                // equal this literal.
                if (context.JobDetail.Key.Name == "refreshProfile")
                {
                    
                    // Same key text as DeviceProfileJob.Key_Folder_Path; changing one without the
                    // other breaks this lookup.
                    Reload_Profile?.Invoke(dataMap.GetString("setting-FolderPath"));
                    SDKLogger.Info("In Memory device profile job Was Executed");

                }
            }
                return Task.CompletedTask;
        }
    }
}
