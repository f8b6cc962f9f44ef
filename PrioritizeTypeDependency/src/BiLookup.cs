using System.Collections.Generic;
using System.Linq;

namespace DepTypeIdentifier
{
    /// <summary>
    /// Many-to-many lookup that answers in both directions: the seconds of a first, and the firsts
    /// of a second in the order they were added. A pair added twice is kept once.
    /// </summary>
    public class BiLookup<TFirst, TSecond>
    {
        private readonly Dictionary<TFirst, HashSet<TSecond>> _firstToSeconds = new Dictionary<TFirst, HashSet<TSecond>>();
        private readonly Dictionary<TSecond, List<TFirst>> _secondToFirsts = new Dictionary<TSecond, List<TFirst>>();

        /// <summary>
        /// The seconds of a first; an unknown first gives an empty set.
        /// </summary>
        public HashSet<TSecond> this[TFirst first] =>
            _firstToSeconds.TryGetValue(first, out var seconds) ? seconds : new HashSet<TSecond>();

        public void Add(TFirst first, TSecond second)
        {
            if (!_firstToSeconds.TryGetValue(first, out var seconds))
            {
                seconds = new HashSet<TSecond>();
                _firstToSeconds.Add(first, seconds);
            }

            if (!seconds.Add(second))
            {
                return;
            }

            if (!_secondToFirsts.TryGetValue(second, out var firsts))
            {
                firsts = new List<TFirst>();
                _secondToFirsts.Add(second, firsts);
            }

            firsts.Add(first);
        }

        public void AddMany(TFirst first, IEnumerable<TSecond> seconds)
        {
            foreach (var second in seconds)
            {
                Add(first, second);
            }
        }

        /// <summary>
        /// The firsts of a second in the order they were added; an unknown second gives none.
        /// </summary>
        public IEnumerable<TFirst> GetBySecond(TSecond second)
        {
            return _secondToFirsts.TryGetValue(second, out var firsts) ? firsts : Enumerable.Empty<TFirst>();
        }

        /// <summary>
        /// Each second with its distinct firsts, in the order they were added.
        /// </summary>
        public Dictionary<TSecond, List<TFirst>> GetAllSecondToFirst()
        {
            return _secondToFirsts;
        }
    }
}
