/*
 * A process-wide store of search matches. It maps an entry's position in the subtitle list to the
 * start offsets of that entry's matches, and keeps a zero-based cursor over all matches, counted
 * in the map's enumeration order. SeachResult totals the matches, and GetCurrentItemIndex turns
 * the cursor into an entry key and a position within that entry. The lock guards only the creation
 * of the single instance.
 */
using System.Collections.Generic;

namespace lansaTor.SubtitleModule
{
    public class SubtitleSeachResult
    {
        private static readonly object lockObject = new object();

        private static SubtitleSeachResult instance;
        private int currentWordIndex = 0;
        private int seachResult = 0;
        public int CurrentWordIndex
        {
            get { return currentWordIndex; }
            set
            {
                if (currentWordIndex != value)
                {
                    currentWordIndex = value;
                }
            }
        }
        /// <summary>
        /// Recomputed on every read by summing the lists, so {0:[3,10], 4:[7]} gives 3; reading it
        /// also clears SeachResultChange.
        /// </summary>
        public int SeachResult
        {
            get
            {
                var total = 0;
                foreach (var res in seachResultIndexMap)
                {
                    total += res.Value.Count;
                }

                seachResult = total;
                SeachResultChange = false;
                return total;                
            }
        }

        public bool SeachResultChange = true;
        public bool SeachResultFirst = true;
        private Dictionary<int, List<int>> seachResultIndexMap = new Dictionary<int, List<int>>();
        
        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an entry with no recorded
        /// matches.
        /// </summary>
        public List<int> GetRunsIndex(int itemIndex)
        {
            return seachResultIndexMap[itemIndex];
        }

        public static SubtitleSeachResult GetInstance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new SubtitleSeachResult();
                    }
                }
            }
            return instance;
        }
        public void ResetSeachResult()
        {
            seachResultIndexMap.Clear();
            currentWordIndex = 0;
            SeachResultFirst = true;
            SeachResultChange = true;
        }

        public void InsertSeachResultIndexMap(int itemIndex, List<int> list)
        {
            // Replaces any list already stored under the key and keeps the caller's list object
            // itself.
            seachResultIndexMap[itemIndex] = list;
        }

        public void InsertSeachResultIndexMap(int itemIndex, int itemValue)
        {
            if (seachResultIndexMap.ContainsKey(itemIndex))
            {
                seachResultIndexMap[itemIndex].Add(itemValue);
            }
            else
            {
                List<int> seachList = new List<int>();
                seachList.Add(itemValue);
                seachResultIndexMap.Add(itemIndex, seachList);
            }

        }

        /// <summary>
        /// Walks the entries, adding up their match counts; the first entry whose running total
        /// passes the cursor is returned, with itemIndex set to the cursor minus the matches before
        /// it. With {0:[3,10], 4:[7]} and cursor 2, entry 0 totals 2, which is not above 2, and
        /// entry 4 totals 3, so the result is key 4 with itemIndex 0. A cursor past the end returns
        /// the last key with itemIndex 0, and an empty map returns 0 and leaves itemIndex as
        /// passed.
        /// </summary>
        public int GetCurrentItemIndex(ref int itemIndex)
        {
            //过滤掉选中的关键字的跳转，查找选中关键单词在第几个结果里

            var tmpResultIndex = 0;
            var lastListIndex = 0;

            foreach (var list in seachResultIndexMap)
            {
                if (list.Value.Count + tmpResultIndex > currentWordIndex)
                {
                    itemIndex = currentWordIndex - tmpResultIndex;
                    return list.Key;
                }

                itemIndex = 0;
                tmpResultIndex += list.Value.Count;
                lastListIndex = list.Key;
            }

            return lastListIndex;
        }
     }
}
