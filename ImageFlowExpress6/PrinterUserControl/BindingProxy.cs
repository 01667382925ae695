/*
 * A Freezable holding a single Data value. Placed in resources, it inherits the data context, so
 * elements outside the visual tree can bind through Data.
 */
using System.Windows;

namespace ImageFlowExpress6.PrinterUserControl;

/// <summary>
///     Creates a proxy so the datacontext can be nested
/// </summary>
public class BindingProxy : Freezable
{
    #region Overrides of Freezable

    /// <summary>
    /// Freezable needs this factory to create the instance used when cloning.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
        return new BindingProxy();
    }

    #endregion

    #region Properties

    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

    public object Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    #endregion
}
