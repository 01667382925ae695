/*
 * Progress view state whose generated properties notify bindings; any change to Progress also
 * notifies ProgressString.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace OMInterfaces.Progress
{
    internal partial class ProgressViewData: ObservableObject
    {
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ProgressString))]
        private int _progress;

        /// <summary>
        /// For a Progress of 45 this reads "45%"; the value is not clamped.
        /// </summary>
        public string ProgressString => $"{Progress}%";

        [ObservableProperty]
        private string? _message;

        [ObservableProperty]
        private string? _description;
    }
}
