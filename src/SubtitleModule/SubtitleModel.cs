/*
 * A bindable subtitle entry whose notifying setters compare the new value with the stored one and,
 * only when they differ, pass the property name to OnPropertyChanged. That method logs the name
 * and posts PropertyChanged to the application's dispatcher at ContextIdle priority. Listeners
 * therefore hear of a change on the dispatcher thread, some time after the setter has returned.
 * AccountId, DateString and FinalFlag are plain auto-properties that raise nothing, so a binding
 * is not told when they change.
 */
using log4net;
using System;
using System.Windows;

namespace lansaTor.SubtitleModule
{
    public class SubtitleModel :System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// One logger shared by every instance; OnPropertyChanged writes each notified property
        /// name to it at debug level.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(SubtitleModel));
        
        public string AccountId { get; set; }
        private string subtitleText;
        public string SubTitleText
        {
            get
            {
                return subtitleText;
            }
            set
            {
                // String != compares by value, so assigning equal text, or null over null, stores
                // nothing and raises no notification.
                if(subtitleText != value)
                {
                    subtitleText = value;
                    OnPropertyChanged("SubTitleText");
                }
            }
        }

        private string contentText;
        public string ContentText
        {
            get
            {
                return contentText;
            }
            set
            {
                if (contentText != value)
                {
                    contentText = value;
                    OnPropertyChanged("ContentText");
                }
            }
        }


        private string fullName;
        public string FullName
        {
            get
            {
                return fullName;
            }
            set
            {
                
                if (fullName != value)
                {
                    fullName = value;
                    OnPropertyChanged("FullName");
                }
            }
        }

        private string firstName;
        public string FirstName
        {
            get
            {
                return firstName;
            }
            set
            {
                if (firstName != value)
                {
                    firstName = value;
                    OnPropertyChanged("FirstName");
                }
            }
        }

        /// <summary>
        /// Raises no notification, unlike the properties with backing fields, so a bound view is
        /// not told when it changes.
        /// </summary>
        public string DateString { get; set; }


        public bool FinalFlag { get; set; }



        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is read inside the queued lambda rather than here, so it reaches whatever
        /// subscribers exist when the dispatcher runs it. Each call queues its own notification, so
        /// two quick writes to one property produce two events. Both events' listeners read the
        /// value current at dispatch time, which is the later one.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            _log.Debug("propertyName" + propertyName);
            Application.Current.Dispatcher.BeginInvoke((Action) (() => {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }

        /// <summary>
        /// A public field: writing it directly, rather than through HeaderColor, changes the value
        /// without any notification.
        /// </summary>
        public string headerColor;
        public string HeaderColor
        {
            get
            {
                return headerColor;
            }
            set
            {
                if (headerColor != value)
                {
                    headerColor = value;
                    OnPropertyChanged("HeaderColor");
                }
            }
        }

        private string translateFinalText;
        public string TranslateFinalText
        {
            get
            {
                return translateFinalText;
            }
            set
            {
                
                if (translateFinalText != value)
                {
                    translateFinalText = value;
                    OnPropertyChanged("TranslateFinalText");
                }
            }
        }

        /// <summary>
        /// Visibility's default value is Visible, so translated text counts as visible until the
        /// setter stores another value.
        /// </summary>
        private Visibility translateVisible;
        /// <summary>
        /// 显示翻译内容
        /// </summary>
        public Visibility TranslateVisible
        {
            get
            {
                return translateVisible;
            }
            set
            {
                if (translateVisible != value)
                {
                    translateVisible = value;
                    OnPropertyChanged("TranslateVisible");
                }
            }
        }

        private Visibility highLightVisibility;
        /// <summary>
        /// 朗读语音高亮标志
        /// </summary>
        public Visibility HighLightVisibility
        {
            get
            {
                return highLightVisibility;
            }
            set
            {
                if (highLightVisibility != value)
                {
                    highLightVisibility = value;
                    OnPropertyChanged("HighLightVisibility");
                }
            }
        }

        /// <summary>
        /// Starts as Visible as well, by the same enum default.
        /// </summary>
        private Visibility subtitileVisible ;         
        /// <summary>
        /// 显示转写内容
        /// </summary>
        public Visibility SubtitileVisible
        {
            get
            {
                return subtitileVisible;
            }
            set
            {
                if (subtitileVisible != value)
                {
                    subtitileVisible = value;
                    OnPropertyChanged("SubtitileVisible");
                }
            }
        }



        /// <summary>
        /// Count and Start begin at 0 and notify only when set to a different number.
        /// </summary>
        private int count;
        public int Count
        {
            get
            {
                
                return count;
            }
            set
            {
                
                if (count != value)
                {
                    count = value;
                    OnPropertyChanged("Count");
                }
            }
        }



        private int start;
        public int Start
        {
            get
            {

                return start;
            }
            set
            {

                if (start != value)
                {
                    start = value;
                    OnPropertyChanged("Start");
                }
            }
        }

        private string foreColor;
        public string ForeColor
        {
            get
            {

                return foreColor;
            }
            set
            {

                if (foreColor != value)
                {
                    foreColor = value;
                    OnPropertyChanged("ForeColor");
                }
            }
        }

        /// <summary>
        /// SubtitleWidget.SeachTextChanged writes the current query here for every entry then in
        /// the list, including an empty query.
        /// </summary>
        private string seachText;
        public string SeachText
        {
            get
            {
                return seachText;
            }
            set
            {
                if (seachText != value)
                {
                    seachText = value;
                    OnPropertyChanged("SeachText");
                }
            }
        }
    }
}
