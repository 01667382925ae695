/*
 * WPF user control that holds a size limit, a minilab output object and a flag for a second paper
 * source as bindable dependency properties; the constructor only loads its markup.
 */
using IfCommonData.Minilabs;
using System.Windows;
using System.Windows.Controls;


namespace ImageFlowExpress6.PrinterUserControl
{
	/// <summary>
	/// Interaction logic for UCPrinter.xaml
	/// </summary>
	public partial class UCPrinter : UserControl
	{
		/// <summary>
		/// The default must be written as 0L, because WPF rejects a default value whose type
		/// differs from the registered long.
		/// </summary>
		public static readonly DependencyProperty MaxControllerSizeProperty = DependencyProperty.Register(
			"MaxControllerSize", typeof(long), typeof(UCPrinter), new PropertyMetadata(0L));

		public long MaxControllerSize
		{
			get => (long)GetValue(MaxControllerSizeProperty);
			set => SetValue(MaxControllerSizeProperty, value);
		}

		/// <summary>
		/// The default is null, so anything reading MinilabOutput must handle it being unset.
		/// </summary>
		public static readonly DependencyProperty MinilabOutputProperty = DependencyProperty.Register(
			"MinilabOutput", typeof(MinilabOutput), typeof(UCPrinter), new PropertyMetadata(null));

		public MinilabOutput MinilabOutput
		{
			get => (MinilabOutput)GetValue(MinilabOutputProperty);
			set => SetValue(MinilabOutputProperty, value);
		}

		/// <summary>
		/// No metadata options are passed, so this behaves like plain PropertyMetadata with a
		/// default of false.
		/// </summary>
		public static readonly DependencyProperty PaperSource2VisibleProperty = DependencyProperty.Register(
			"PaperSource2Visible", typeof(bool), typeof(UCPrinter),
			new FrameworkPropertyMetadata(false));

		public bool PaperSource2Visible
		{
			get => (bool)GetValue(PaperSource2VisibleProperty);
			set => SetValue(PaperSource2VisibleProperty, value);
		}

		public UCPrinter()
		{
			InitializeComponent();
		}
	}
}
