/*
 * Decides whether the account has the caption feature enabled, using a third-party flag and two
 * allocation lists.
 */
using System.Collections.Generic;
using System.Windows.Interop;
using Newtonsoft.Json;
using lansaTor.Controllers;

namespace lansaTor.Models
{
    public class Account
    {
        public List<int> enterpriseAllocate;
        public List<int> effectiveMeetingRooms;

        /// <summary>
        /// 是否开通字幕功能
        /// </summary>
        public bool UserCaptionEquity
        {
            get
            {
                if (GlobalMeetingInfo.IsThirdParty)
                {
                    return true;
                }

                // A null list and an empty list count the same, and one entry in either list is
                // enough. With both null or empty, this returns false.
                return (enterpriseAllocate != null && enterpriseAllocate.Count > 0) || (effectiveMeetingRooms != null && effectiveMeetingRooms.Count > 0);
            }

        }



    }
}
