/*
 * Attendee is one meeting participant. It mixes server fields with UI state such as selection,
 * sharing and header colour, and the JsonIgnore marks keep its render semaphores out of Newtonsoft
 * serialization. It is filled in two ways: UpdateFromRtcAttendee copies server fields from another
 * Attendee onto an existing one, and InitFrom builds a fresh one from an XUserInfo. Equals and
 * GetHashCode give value equality over a fixed set of fields. Two per-attendee semaphores are
 * created lazily under one shared lock.
 */
using System.Collections.Generic;
using lansaTor.Common.Utils;
using System.Threading;
using lansaTor.Controllers;
using Newtonsoft.Json;
using System.Windows.Interop;

namespace lansaTor.Models
{
    public class Attendee
    {
        public string accountId { get; set; }
        public bool app { get; set; }
        public string bizVer { get; set; }
        public bool cameraForbid { get; set; }
        public long deviceId { get; set; }
        public int deviceType { get; set; }
        public string featureId { get; set; }
        public string featureName { get; set; }
        public bool initiator { get; set; }
        public long joinTime { get; set; }

        public string lang { get; set; }
        public long lastActiveTime { get; set; }
        public long meetingId { get; set; }
        public int meetingType { get; set; }
        public string name { get; set; }
        public bool openCamera { get; set; }
        public bool ownCameraForbid { get; set; }
        public bool ownSoundForbid { get; set; }
        public string phone { get; set; }
        public string pmi { get; set; }
        public string realName { get; set; }
        public bool reconnection { get; set; }
        /// <summary>
        /// The initializer runs before deserialization, so a payload without role keeps 8. InitFrom
        /// never sets role, so it also leaves 8.
        /// </summary>
        public int role { get; set; } = 8;
        public bool soundForbid { get; set; }
        public bool subtitle { get; set; }
        public string tjUserId { get; set; }
        public int tmpUserId { get; set; }

        /// <summary>
        /// status, Checked, isSharingPause and focusVideoStatus are left out of Equals and
        /// GetHashCode. Changing them never changes equality.
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// IsChecked is a Visibility and takes part in equality, while the bool Checked does not.
        /// </summary>
        public System.Windows.Visibility IsChecked { get; set; }
        public bool Checked { get; set; }
        public bool isSharing { get; set; }
        public bool isSharingPause { get; set; }
        public bool focusVideoStatus { get; set; }
        public string FirstName
        {
            // A null or empty name gives "". Names of two or more characters go through
            // StringUtil.GetSubStringName, and a one-character name is returned unchanged, so "A"
            // gives "A".
            get
            { if (!string.IsNullOrEmpty(name))
                {   
                    if(name.Length >=2)
                        return StringUtil.GetSubStringName(name);
                    return name;
                }
                else
                {
                    return "";
                }
            }
        }

        public string HeaderColor
        {
            get {
                // A null or empty stored colour falls back to "#3959E2". InitFrom with an empty
                // iconColor therefore still shows this colour.
                if(!string.IsNullOrEmpty(_headColor))
                    return _headColor;
                else
                    return "#3959E2";
            }
            set { _headColor = value; }
        }

        public string roleStr
        {
            // This is computed from role on every read, so it follows any later change to role,
            // including one made by UpdateFromRtcAttendee.
            get {
                return RoleEnumHelper.GetRoleStr(role);
            }
            // The setter ignores the assigned value; the role shown always comes from role.
            set { }
        }

        [JsonIgnore]
        private readonly object _lockObj = new object();
        [JsonIgnore]
        public Semaphore VideoRenderSemaphore
        {
            get
            {
                lock (_lockObj)
                {
                    // The lock makes sure that two threads reading at once share a single instance
                    // instead of each creating one.
                    return _videoRenderSemaphore ??= new(1, 1);
                }
            }
            // The assigned value is never stored, and null works the same as any other value. The
            // current instance is disposed and replaced with a new one at count 1, so this acts as
            // a reset.
            set
            {
                lock (_lockObj)
                {
                    _videoRenderSemaphore?.Dispose();
                    _videoRenderSemaphore = new(1, 1);
                }
            }
        }
        [JsonIgnore]
        public Semaphore SubVideoRenderSemaphore
        {
            get
            {
                lock (_lockObj)
                {
                    return _subVideoRenderSemaphore ??= new(1, 1);
                }
            }
            set
            {
                lock (_lockObj)
                {
                    _subVideoRenderSemaphore?.Dispose();
                    _subVideoRenderSemaphore = new(1, 1);
                }
            }
        }

        /// <summary>
        /// This stays null until HeaderColor is set; until then the getter returns the fallback
        /// colour.
        /// </summary>
        private string _headColor;
        private Semaphore _videoRenderSemaphore;
        private Semaphore _subVideoRenderSemaphore;

        /// <summary>
        /// Copies the server fields from attendee onto this instance. It leaves joinTime,
        /// openCamera, soundForbid, status, the sharing and focus flags, Checked, IsChecked, the
        /// header colour and both semaphores as they were. A null argument throws
        /// NullReferenceException.
        /// </summary>
        public void UpdateFromRtcAttendee(Attendee attendee)
        {
            name             = attendee.name;
            accountId        = attendee.accountId;
            app              = attendee.app;
            bizVer           = attendee.bizVer;
            cameraForbid     = attendee.cameraForbid;
            deviceId         = attendee.deviceId;
            deviceType       = attendee.deviceType;
            featureId        = attendee.featureId;
            featureName      = attendee.featureName;
            initiator        = attendee.initiator;
            lang             = attendee.lang;
            lastActiveTime   = attendee.lastActiveTime;
            meetingId        = attendee.meetingId;
            meetingType      = attendee.meetingType;
            name             = attendee.name;
            ownCameraForbid  = attendee.ownCameraForbid;
            ownSoundForbid   = attendee.ownSoundForbid;
            phone            = attendee.phone;
            pmi              = attendee.pmi;
            realName         = attendee.realName;
            reconnection     = attendee.reconnection;
            role             = attendee.role;
            subtitle         = attendee.subtitle;
            tjUserId         = attendee.tjUserId;
            tmpUserId        = attendee.tmpUserId;
        }

        /// <summary>
        /// Only the six fields below are set. Everything else keeps its default: role stays 8, and
        /// strings such as bizVer stay null.
        /// </summary>
        public static Attendee InitFrom(XrtcWrapper.XUserInfo xUserInfo)
        {
            var attendee    = new Attendee();
            attendee.accountId   = xUserInfo.userId;
            attendee.name        = xUserInfo.userName;
            // joinTime receives the source's Ticks count.
            attendee.joinTime    = xUserInfo.joinTime.Ticks;
            attendee.openCamera  = xUserInfo.videoAvailable;
            // The flag is inverted: audioAvailable true gives soundForbid false.
            attendee.soundForbid = !xUserInfo.audioAvailable;
            attendee.HeaderColor = xUserInfo.iconColor;
            
            return attendee;
        }

        /// <summary>
        /// Strings are compared with ==, which compares their contents, and two null strings count
        /// as equal. The fields left out are noted on the UI properties above, plus HeaderColor.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Null, or any object that is not an Attendee, is never equal.
            if (obj is not Attendee attendee) return false;
            return accountId      == attendee.accountId      &&
                   app            == attendee.app            &&
                   bizVer         == attendee.bizVer         &&
                   cameraForbid   == attendee.cameraForbid   &&
                   deviceId       == attendee.deviceId       &&
                   deviceType     == attendee.deviceType     &&
                   featureId      == attendee.featureId      &&
                   featureName    == attendee.featureName    &&
                   initiator      == attendee.initiator      &&
                   joinTime       == attendee.joinTime       &&
                   lang           == attendee.lang           &&
                   lastActiveTime == attendee.lastActiveTime &&
                   meetingId      == attendee.meetingId      &&
                   meetingType    == attendee.meetingType    &&
                   name           == attendee.name           &&
                   openCamera     == attendee.openCamera     &&
                   ownCameraForbid == attendee.ownCameraForbid &&
                   ownSoundForbid == attendee.ownSoundForbid &&
                   phone          == attendee.phone          &&
                   pmi            == attendee.pmi            &&
                   realName       == attendee.realName       &&
                   reconnection   == attendee.reconnection   &&
                   role           == attendee.role           &&
                   soundForbid    == attendee.soundForbid    &&
                   subtitle       == attendee.subtitle       &&
                   tjUserId       == attendee.tjUserId       &&
                   tmpUserId      == attendee.tmpUserId      &&
                   IsChecked      == attendee.IsChecked      &&
                   isSharing      == attendee.isSharing;   
        }

        /// <summary>
        /// The hash mixes exactly the fields that Equals compares, so two equal attendees always
        /// hash alike. EqualityComparer&lt;string&gt;.Default hashes a null string without
        /// throwing. Every field used is mutable, so changing one after the object is placed in a
        /// hash set or dictionary leaves it under its old hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -1564514570;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(accountId);
            hashCode = hashCode * -1521134295 + app.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(bizVer);
            hashCode = hashCode * -1521134295 + cameraForbid.GetHashCode();
            hashCode = hashCode * -1521134295 + deviceId.GetHashCode();
            hashCode = hashCode * -1521134295 + deviceType.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(featureId);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(featureName);
            hashCode = hashCode * -1521134295 + initiator.GetHashCode();
            hashCode = hashCode * -1521134295 + joinTime.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(lang);
            hashCode = hashCode * -1521134295 + lastActiveTime.GetHashCode();
            hashCode = hashCode * -1521134295 + meetingId.GetHashCode();
            hashCode = hashCode * -1521134295 + meetingType.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(name);
            hashCode = hashCode * -1521134295 + openCamera.GetHashCode();
            hashCode = hashCode * -1521134295 + ownCameraForbid.GetHashCode();
            hashCode = hashCode * -1521134295 + ownSoundForbid.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(phone);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(pmi);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(realName);
            hashCode = hashCode * -1521134295 + reconnection.GetHashCode();
            hashCode = hashCode * -1521134295 + role.GetHashCode();
            hashCode = hashCode * -1521134295 + soundForbid.GetHashCode();
            hashCode = hashCode * -1521134295 + subtitle.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(tjUserId);
            hashCode = hashCode * -1521134295 + tmpUserId.GetHashCode();
            hashCode = hashCode * -1521134295 + IsChecked.GetHashCode();
            hashCode = hashCode * -1521134295 + isSharing.GetHashCode();
            return hashCode;
        }
    }
}
