/*
 * Wraps one observable list of CacheResultInfo items. The constructor creates it empty, so
 * CacheResults starts non-null, though its setter accepts any replacement.
 */
using System.Collections.ObjectModel;

namespace SeltaDex
{
    public class CacheResultCollection
    {
        private ObservableCollection<CacheResultInfo> _results;
        public ObservableCollection<CacheResultInfo> CacheResults { get => _results; set => _results = value; }

        public CacheResultCollection()
        {
            _results = new ObservableCollection<CacheResultInfo>();
        }
    }
}
