/*
 * Implements ISettingsDialog by opening the MinilabSetup window modally, passing on whether jobs
 * exist and the logger.
 */
namespace ImageFlowExpress6.Main
{
    using IfCommonData.Minilabs;
    using Serilog;

    internal class DialogService : ISettingsDialog
    {
        public void ShowDialog(bool anyJobs, ILogger logger)
        {
            var dialog = new ImageFlowExpress6.Setup.MinilabSetup(anyJobs, logger);
            dialog.ShowDialog();
        }
    }
}
