// Stands in for the entry-mask package's XamarinFastEntryBehaviour: while the user types, the
// entry's text is fitted into Mask ('#' a digit, other characters put in as they are) and cut at
// MaxLength.
using Xamarin.Forms;
using XamarinFastEntry;

namespace XamarinFastEntrySample.FastEntry
{
    public class XamarinFastEntryBehaviour : Behavior<Entry>
    {
        public string Mask { get; set; }

        public int MaxLength { get; set; } = int.MaxValue;

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            var text = MaskFormatter.Format(e.NewTextValue, Mask);
            if (text != null && text.Length > MaxLength)
                text = text.Substring(0, MaxLength);
            if (text != e.NewTextValue)
                entry.Text = text;
        }
    }
}
