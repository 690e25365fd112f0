/*
 * Orders waiting members by EnterMeetingTime, earliest first; if either argument is not a
 * MembersModel, the pair compares as equal.
 */
using System;
using System.Collections;
using lansaTor.Controllers;
using log4net;

namespace lansaTor.Members
{
    public class WaitComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x is MembersModel mmx)
            {
                if (y is MembersModel mmy)
                {
                    return mmx.EnterMeetingTime.CompareTo(mmy.EnterMeetingTime);
                }
            }

            return 0;
        }
    }
}
