/*
 * A selectable job option. The toolkit generates IsSelected with change notifications from
 * _isSelected.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace OMInterfaces;

public partial class JobOption : ObservableObject
{
	public string Source;
	public KeyValuePair<string, string> Option { get; set; }
	public string Alias { get; set; }
	[ObservableProperty]
	private bool _isSelected;
}
