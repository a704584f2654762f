// Stand-in for Plugin.Segmented (SegmentedControl): the segments are shown and picked like a Picker's items
// (`pick <x:Name> <n>` on the phone); a change of the selected segment raises OnSegmentSelected.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Plugin.Segmented.Event
{
    public class SegmentSelectEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }
}

namespace Plugin.Segmented.Control
{
    public class SegmentedControlOption : Element
    {
        public string Text { get; set; }
        public object Item { get; set; }
    }

    [ContentProperty(nameof(Children))]
    public class SegmentedControl : Picker
    {
        readonly ObservableCollection<SegmentedControlOption> _children = new ObservableCollection<SegmentedControlOption>();
        int _selected = 0;

        public SegmentedControl()
        {
            _children.CollectionChanged += (s, e) =>
            {
                Items.Clear();
                foreach (var option in _children) Items.Add(option.Text);
                if (_selected >= 0 && _selected < Items.Count && SelectedIndex != _selected) SelectedIndex = _selected;
            };
            SelectedIndexChanged += (s, e) =>
            {
                if (SelectedIndex < 0 || SelectedIndex == _selected) return;
                _selected = SelectedIndex;
                OnSegmentSelected?.Invoke(this, new Plugin.Segmented.Event.SegmentSelectEventArgs { NewValue = _selected });
            };
        }

        public IList<SegmentedControlOption> Children => _children;

        /// <summary>The segments made from a list; the selected segment stays chosen.</summary>
        public new System.Collections.IList ItemsSource
        {
            get => base.ItemsSource;
            set
            {
                base.ItemsSource = value;
                SelectedSegment = _selected;
            }
        }

        public int SelectedSegment
        {
            get => _selected;
            set
            {
                if (value >= 0 && value < Items.Count) SelectedIndex = value;
                else _selected = value;
            }
        }

        /// <summary>
        /// These colors and the border width are plain properties here, so a binding or a style
        /// setter cannot target them, unlike the plugin, where they are bindable properties that
        /// color and outline the drawn segments.
        /// </summary>
        public Color TintColor { get; set; }
        public Color SelectedTextColor { get; set; }
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public Color DisabledColor { get; set; }

        public event EventHandler<Plugin.Segmented.Event.SegmentSelectEventArgs> OnSegmentSelected;
    }
}
