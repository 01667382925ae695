/*
 * Lets the user step colour, density and contrast offsets by clicking named blocks (left click
 * steps up, right click steps down) or by calling SetColor. All offsets live in one
 * AdjustValuesEventArgs, which is reused for every notification. Each change is clamped, shown
 * through AdjustViewData.SetColors, and then published synchronously through the adjust event
 * while the control is disabled under a wait cursor. Reset zeroes everything and raises the event
 * with Reset set to true, then clears the flag. The checkbox handlers copy Hold into the values
 * and raise the event again without changing any offsets.
 */
using ImageInterfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ColorAdjustment
{
	/// <summary>
	/// The Uc Color Adjust class.
	/// </summary>
	public partial class ucColorAdjust : UserControl
	{
		/// <summary>
		/// Hold Visibility dependancy property
		/// </summary>
		public static readonly DependencyProperty HoldVisibilityProperty = DependencyProperty.Register("HoldVisibility", typeof(Visibility),
			typeof(ucColorAdjust), new FrameworkPropertyMetadata(Visibility.Visible,
				FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// Hold Visibility dependancy property
		/// </summary>
		public Visibility HoldVisibility
		{
			get => (Visibility)GetValue(HoldVisibilityProperty);
			set => SetValue(HoldVisibilityProperty, value);
		}


		/// <summary>
		/// Delegate for handling adjustment events.
		/// </summary>
		/// <param name="sender">Them sender object</param>
		/// <param name="eventArgs">The current adjustment values</param>
		public delegate void Adjust(object sender, AdjustValuesEventArgs eventArgs);
		/// <summary>
		///Color adjust event object
		/// </summary>
		public event Adjust? adjust;
		/// <summary>
		/// The color increment to be used on adjustments
		/// </summary>
		public sbyte Increment = 3;
		/// <summary>
		/// The high adjustment limit valid range of values -128 to 127
		/// </summary>
		public sbyte UpperLimit = 120;
		/// <summary>
		/// The low adjustment limit valid range of values -128 to 127
		/// </summary>
		public sbyte LowerLimit = -120;
		/// <summary>
		/// The contrast adjustment limit valid range of values -128 to 127
		/// </summary>
		public sbyte ContrastLimit = 36;
		/// <summary>
		/// Specifies what color is pressed.
		/// </summary>
		public enum ColorPress
		{
			/// <summary>
			/// Only the first nine values change anything in SetColor. The others fall through but
			/// still clear Reset, refresh the display and raise the event.
			/// </summary>
			Red, Green, Blue, Cyan, Magenta, Yellow, Light, Dark, Reset, Contrast, Brightness, All, Saturation, Grey, Sharpen
		}
		/// <summary>
		/// Color Adjust class constructor
		/// </summary>
		public ucColorAdjust()
		{
			InitializeComponent();

			// The view data comes from the XAML resources, so InitializeComponent must run first.
			// The values field is already initialised, so the display starts from it.
			_adjustViewData = (Resources["AdjustViewData"] as AdjustViewData)!;
			_adjustViewData?.SetColors(adjustEventArgs, Increment);
		}
		/// <summary>
		/// Used to set the color from the tray on the bottom
		/// </summary>
		/// <param name="colorPress">The color that is get</param>
		public void SetColor(ColorPress colorPress)
		{
			// Colour names act on the complementary channel offset: Red, Green and Blue lower the
			// red, green and blue offsets, while Cyan, Magenta and Yellow raise them. Light lowers
			// density and Dark raises it. In ColorAdjust's curve, lower offsets brighten midtones.
			switch (colorPress)
			{
			case ColorPress.Red:
				adjustEventArgs.Red = CheckAndSetByte(adjustEventArgs.Red, (sbyte)-Increment);
				break;
			case ColorPress.Green:
				adjustEventArgs.Green = CheckAndSetByte(adjustEventArgs.Green, (sbyte)-Increment);
				break;
			case ColorPress.Blue:
				adjustEventArgs.Blue = CheckAndSetByte(adjustEventArgs.Blue, (sbyte)-Increment);
				break;
			case ColorPress.Cyan:
				adjustEventArgs.Red = CheckAndSetByte(adjustEventArgs.Red, Increment);
				break;
			case ColorPress.Magenta:
				adjustEventArgs.Green = CheckAndSetByte(adjustEventArgs.Green, Increment);
				break;
			case ColorPress.Yellow:
				adjustEventArgs.Blue = CheckAndSetByte(adjustEventArgs.Blue, Increment);
				break;
			case ColorPress.Light:
				adjustEventArgs.Density = CheckAndSetByte(adjustEventArgs.Density, (sbyte)-Increment);
				break;
			case ColorPress.Dark:
				adjustEventArgs.Density = CheckAndSetByte(adjustEventArgs.Density, Increment);
				break;
			case ColorPress.Reset:
				Reset();
				return;
			}
			// Clearing Reset makes receivers apply the values instead of restoring the original.
			adjustEventArgs.Reset = false;
			_adjustViewData.SetColors(adjustEventArgs, Increment);
			CallAdjust();
		}
		private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The sender's Name picks the setting, so block names must match the cases in
			// StepColor.
			TextBlock rect = (sender as TextBlock)!;
			StepColor(rect, true);
			adjustEventArgs.Reset = false;
			_adjustViewData.SetColors(AdjustValues, Increment);
			CallAdjust();
		}
		private void Rectangle_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			TextBlock rect = (sender as TextBlock)!;
			StepColor(rect, false);
			adjustEventArgs.Reset = false;
			_adjustViewData.SetColors(adjustEventArgs, Increment);
			CallAdjust();
		}
		private void StepColor(TextBlock rect, bool up)
		{
			// Hold is copied on every step, so the event carries the current checkbox state.
			adjustEventArgs.Hold = _adjustViewData.Hold;
			sbyte adjAmount;
			if (up)
			{
				adjAmount = Increment;
			}
			else
			{
				adjAmount = (sbyte)-Increment;
			}
			switch (rect.Name)
			{
			case "Cyan":
				adjustEventArgs.Red = CheckAndSetByte(adjustEventArgs.Red, adjAmount);
				return;
			case "Magenta":
				adjustEventArgs.Green = CheckAndSetByte(adjustEventArgs.Green, adjAmount);
				return;
			case "Yellow":
				adjustEventArgs.Blue = CheckAndSetByte(adjustEventArgs.Blue, adjAmount);
				return;
			case "Gray":
				adjustEventArgs.Density = CheckAndSetByte(adjustEventArgs.Density, adjAmount);
				return;
			case "Contrast":
				adjustEventArgs.Contrast = CheckAndSetByteContrast(adjustEventArgs.Contrast, adjAmount);
				return;
			// Unknown names change nothing, but the caller still refreshes the display and raises
			// the event.
			default:
				return;
			}
		}
		private sbyte CheckAndSetByte(sbyte setting, sbyte step)
		{
			// The sum is computed in int, so an sbyte step cannot wrap here. The result is clamped
			// to LowerLimit..UpperLimit: with a limit of 120 and a step of 3, 117 goes to 120 and
			// 120 stays at 120.
			var newSetting = setting + step;
			if (newSetting > byte.MaxValue || newSetting < -byte.MaxValue)
			{
				return setting;
			}
			var result = setting + step;
			if (result > UpperLimit)
			{
				result = UpperLimit;
			}
			else if (result < LowerLimit)
			{
				result = LowerLimit;
			}
			return (sbyte)result;
		}
		private sbyte CheckAndSetByteContrast(sbyte setting, sbyte step)
		{

			// Clamping here is symmetric around zero at ±ContrastLimit; with 36 and a step of 3,
			// twelve steps reach the limit.
			var newSetting = setting + step;
			if (newSetting > byte.MaxValue || newSetting < -byte.MaxValue)
			{
				return setting;
			}
			var result = setting + step;
			if (result > ContrastLimit)
			{
				result = ContrastLimit;
			}
			else if (result < -ContrastLimit)
			{
				result = -ContrastLimit;
			}
			return (sbyte)result;
		}
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Reset();
		}
		private void Reset()
		{
			adjustEventArgs.Red = 0;
			adjustEventArgs.Green = 0;
			adjustEventArgs.Blue = 0;
			adjustEventArgs.Density = 0;
			adjustEventArgs.Contrast = 0;
			// Reset stays true only while the event runs, so handlers can restore the original
			// image. It is cleared afterwards so the next change adjusts normally.
			adjustEventArgs.Reset = true;
			adjustEventArgs.Hold = _adjustViewData.Hold;

			_adjustViewData.SetColors(adjustEventArgs, Increment);
			CallAdjust();
			adjustEventArgs.Reset = false;
		}
		private void CallAdjust()
		{
			// The handler runs synchronously, so the control stays disabled for exactly as long as
			// the handler takes.
			WaitCursor(this, true);
			adjust?.Invoke(this, adjustEventArgs);
			WaitCursor(this, false);
		}
		private int _blockWidth;
		public int BlockWidth
		{
			get
			{
				return _blockWidth;
			}
			set
			{
				_blockWidth = value;
				// A zero or negative width is stored but not passed on, so the view keeps its
				// current width (34 by default).
				if(BlockWidth > 0)
				{
					_adjustViewData.BlockWidth = BlockWidth;
				}
			}
		}
		private int _blockFontSize;
		public int BlockFontSize
		{
			get
			{
				return _blockFontSize;
			}
			set
			{
				_blockFontSize = value;
				_adjustViewData.BlockFontSize = _blockFontSize;
			}
		}
		private void WaitCursor(Control control, bool isWait)
		{
			if (isWait)
			{
				// The view data's AdjustCursor and the control's own cursor are switched together,
				// and Hand and Arrow are restored afterwards.
				_adjustViewData.AdjustCursor = Cursors.Wait;
				control.Cursor = Cursors.Wait;
				control.IsEnabled = false;
			}
			else
			{
				_adjustViewData.AdjustCursor = Cursors.Hand;
				control.Cursor = Cursors.Arrow;
				control.IsEnabled = true;
			}
		}
		/// <summary>
		/// Allows setting of the adjusting values from outside.
		/// </summary>
		private AdjustValuesEventArgs adjustEventArgs = new AdjustValuesEventArgs(3);
		/// <summary>
		/// Setting replaces the shared values object, forces its Hold to false and refreshes the
		/// display, without raising the event.
		/// </summary>
		public AdjustValuesEventArgs AdjustValues
		{
			get
			{
				return adjustEventArgs;
			}
			set
			{
				adjustEventArgs = value;
				adjustEventArgs.Hold = false;
				_adjustViewData.SetColors(adjustEventArgs, Increment);
			}
		}
		/// <summary>
		/// Forwards to the view data, whose change notification also updates HoldInfo.
		/// </summary>
		public bool Hold { get => _adjustViewData.Hold; set => _adjustViewData.Hold = value; }

		private readonly AdjustViewData _adjustViewData;

		/// <summary>
		/// The offsets do not change here; the event is raised so receivers reapply them with the
		/// new Hold scope.
		/// </summary>
		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			adjustEventArgs.Hold = _adjustViewData.Hold;
			CallAdjust();
		}

		private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			adjustEventArgs.Hold = _adjustViewData.Hold;
			CallAdjust();
		}
	}
}
