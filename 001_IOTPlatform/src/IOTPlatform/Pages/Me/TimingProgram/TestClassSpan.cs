/*
 * Stores a boolean flag and an integer span as two get/set properties, each backed by its own
 * private field, with no checks.
 */
namespace IOTPlatform.Pages.Me.TimingProgram
{
    public class TestClassSpan
    {
        private bool _value;
        public bool value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }
        private int _openSpan;
        /// <summary>
        /// The setter keeps any int as given, including zero or negatives, because nothing here
        /// limits its range.
        /// </summary>
        public int openSpan
        {
            get
            {
                return this._openSpan;
            }
            set
            {
                this._openSpan = value;
            }
        }
    }
}
