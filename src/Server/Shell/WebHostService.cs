/*
 * Runs the web host controller as a Windows service. OnStart passes the blocking Start to a
 * thread-pool task, so OnStart returns at once instead of blocking for the service's lifetime.
 * OnStop cancels the shared token to release that wait and then stops the controller. Errors on
 * either path are logged, not thrown.
 */
using System;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using Oblatix.CyveTor.Server.Host.WindowsService;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.Logging;


namespace Server.Shell
{
    [SupportedOSPlatform("windows")]
    public class WebHostService : ServiceBase
    {
        private readonly WebHostController _webHostController;
        private readonly CancellationTokenSource _cancellationTokenSource = new();

        public WebHostService(WebHostController webHostController)
        {
            _webHostController = webHostController;
            ServiceName = WindowsServiceHelper.ServiceName;
        }

        protected override void OnStart(string[] args)
        {
            Task.Run(() =>
            {
                try
                {
                    _webHostController.Start(_cancellationTokenSource.Token);
                }
                catch (Exception ex)
                {
                    LogError(ex);
                }
            });
        }

        protected override void OnStop()
        {
            try
            {
                // Cancelling first ends the WaitOne in WebHostController.Start, so the background
                // task can finish while Stop tears down.
                _cancellationTokenSource.Cancel();
                _webHostController.Stop("Windows service stop command received");
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        private void LogError(Exception ex)
        {
            try
            {
                // Exceptions from logging itself are swallowed, so this handler cannot throw out
                // of OnStart's task or OnStop.
                ApplicationLog.WriteError(ex);
            }
            catch (Exception)
            {
            }
        }
    }
}
