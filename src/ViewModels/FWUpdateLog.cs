/*
 * Holds one log line's text together with its colour and font weight as plain strings. The weight
 * defaults to "Normal", text and colour start as null, and no change notification is raised.
 */
namespace Manager.ViewModels
{
    public class FWUpdateLog
    {
        // Private properties
        private string _text;
        private string _colour;
        private string _weight = "Normal";

        // Public properties
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
        public string Colour
        {
            get { return _colour; }
            set { _colour = value; }
        }
        public string FontWeight
        {
            get { return _weight; }
            set { _weight = value; }
        }
    }
}
