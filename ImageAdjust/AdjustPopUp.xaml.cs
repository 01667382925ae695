using System.Windows;
using System.Windows.Controls;
using ImageAdjust;
using System.Windows.Threading;

namespace ImageAdjust
{
    /// <summary>
    /// Interaction logic for AdjustPopUp.xaml
    /// </summary>
    public partial class AdjustPopUp : Window
    {

    }
}
