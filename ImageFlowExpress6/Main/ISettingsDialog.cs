/*
 * Contract for showing the settings dialog, given a job-presence flag and a logger.
 */
using Serilog;

namespace ImageFlowExpress6.Main;

public interface ISettingsDialog
{
    void ShowDialog(bool anyJobs, ILogger logger);
}
