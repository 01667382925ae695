/*
 * Holds what the colour adjustment view shows: a text offset per channel, block size and font,
 * cursor, and the Hold flag with its caption. The control calls SetColors after each change. The
 * offset strings raise no change notification of their own, so SetColors refreshes every binding
 * with a single all-properties notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ImageInterfaces;
using System.Windows.Input;

namespace ColorAdjustment
{
	internal partial class AdjustViewData : ObservableObject
	{
		/// <summary>
		/// Changing Hold also raises a notification for HoldInfo, so the caption follows the
		/// checkbox.
		/// </summary>
		[ObservableProperty, NotifyPropertyChangedFor(nameof(HoldInfo))]
		private bool _hold;
		[ObservableProperty]
		private int _blockWidth = 34;
		public string? OffsetRed { get; set; }
		public string? OffsetGreen { get; set; }
		public string? OffsetBlue { get; set; }
		public string? OffsetDen { get; set; }
		public string? OffsetContrast { get; set; }
		public string HoldInfo
		{
			get
			{
				if (Hold)
				{
					return "Applied to all images.";
				}
				return "Applied to this image, all sizes.";
			}
		}
		[ObservableProperty]
		private int _blockFontSize = 12;
		[ObservableProperty]
		private Cursor _adjustCursor = Cursors.Hand;
		/// <summary>
		/// Offsets are shown in steps rather than raw values: Blue 9 with increment 3 displays
		/// "+3", and integer division truncates, so 7 displays "+2". The format gives "+n", "-n" or
		/// "0".
		/// </summary>
		public void SetColors(AdjustValuesEventArgs? eventArgs, sbyte increment)
		{
			if (eventArgs == null)
			{
				OffsetBlue = string.Format("{0:+##;-##;0}", 0);
				OffsetGreen = string.Format("{0:+##;-##;0}", 0);
				OffsetRed = string.Format("{0:+##;-##;0}", 0);
				OffsetDen = string.Format("{0:+##;-##;0}", 0);
				OffsetContrast = string.Format("{0:+##;-##;0}", 0);
			}
			else
			{
				OffsetBlue = string.Format("{0:+##;-##;0}", eventArgs.Blue / increment);
				OffsetGreen = string.Format("{0:+##;-##;0}", eventArgs.Green / increment);
				OffsetRed = string.Format("{0:+##;-##;0}", eventArgs.Red / increment);
				OffsetDen = string.Format("{0:+##;-##;0}", eventArgs.Density / increment);
				OffsetContrast = string.Format("{0:+##;-##;0}", eventArgs.Contrast / increment);
			}
			// An empty property name tells bindings that every property changed, which is how the
			// plain Offset properties reach the view.
			OnPropertyChanged(string.Empty);
		}
	}
}
