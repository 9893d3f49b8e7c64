/*
 * Holds one histogram series as a key, a title, an array of doubles and a list of integer indexes,
 * each read or written directly with no checks.
 */
using System.Collections.Generic;

namespace Manager.ViewModels
{
    class HistoSeries
    {
        private string _key;
        private string _title;
        private double[] _points;
        private List<int> _index;

        public string Key { get => _key; set => _key = value; }
        public string Title { get => _title; set => _title = value; }
        public double[] Points { get => _points; set => _points = value; }
        public List<int> Indexes { get => _index; set => _index = value; }
    }
}
