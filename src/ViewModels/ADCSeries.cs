/*
 * Holds the data for one chart series: a key, a title, a unit text, a visibility flag, two lists
 * of doubles, a list of integer indexes, tracker text and an OxyPlot colour. Each property reads
 * or writes its field directly with no checks, so null or empty values pass through unchanged.
 */
using OxyPlot;
using System.Collections.Generic;

namespace Manager.ViewModels
{
    class ADCSeries
    {
        private string _key;
        private string _title;
        private string _uom;
        private int _y_axis_upper;
        private int _y_axis_lower;
        private int _min;
        private int _max;
        private bool _visible;
        private List<double> _p_points;
        private List<double> _q_points;
        private List<int> _index;
        private string _tracker;
        private OxyColor _color;

        public string Key { get => _key; set => _key = value; }
        public string Title { get => _title; set => _title = value; }
        public string UoM { get => _uom; set => _uom = value; }
        public bool Visible { get => _visible; set => _visible = value; }
        /// <summary>
        /// The setter keeps the given list itself rather than a copy, so later edits to it are
        /// shared.
        /// </summary>
        public List<double> P_Points
        {
            get => _p_points; set => _p_points = value;
        }
        public List<double> Q_Points
        {
            get => _q_points;
            set => _q_points = value;
        }
        public List<int> Indexes
        {
            get => _index;
            set => _index = value;
        }
        public OxyColor Color { get => _color; set => _color = value; }
        public string Tracker { get => _tracker; set => _tracker = value; }
    }
}
