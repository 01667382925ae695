/*
 * Holds the thumbnail controls shown in a view, and SaveAdjusts copies each control's adjustment
 * values back onto its print job, skipping controls without a PrintJob.
 */
using System.Collections.ObjectModel;
using ImageAdjust.Thumbnails;
using IfCommonData.PrintOrders;

namespace ImageAdjust.ViewDatas;

public class ThumbnailViewData
{
    public ObservableCollection<UserControlThumbnail> PrintThumbnails { get; set; } = [];

    public void SaveAdjusts()
    {
        foreach (UserControlThumbnail userControlThumbnail in PrintThumbnails)
        {
            if (userControlThumbnail.PrintJob is PrintJob printJob)
                printJob.AdjustValues = userControlThumbnail.AdjustValues;
        }
    }
}
