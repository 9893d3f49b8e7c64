/*
 * Holds one error entry for display: the source, the object involved and the error text, plus a
 * colour and a font weight string that say how the entry is drawn.
 */
using System;

namespace Manager.Models
{
    public class ErrorLog
    {
        private string _colour;
        /// <summary>
        /// Font weight starts as "Normal", while colour has no default and stays null until set.
        /// </summary>
        private string _weight = "Normal";
        private string _source;
        private string _object;
        private string _error;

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

        public string Source
        {
            get { return _source; }
            set { _source = value; }
        }
        public string Object
        {
            get { return _object; }
            set { _object = value; }
        }
        public string Error
        {
            get { return _error; }
            set { _error = value; }
        }
    }
}
