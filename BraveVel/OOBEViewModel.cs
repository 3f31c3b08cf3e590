/*
 * Holds the area and language choices for a first-run screen and keeps them consistent through
 * chained property setters. Setting CurrentArea rebuilds Langs from the area code and sets IsCN;
 * setting Langs then re-picks CurrentLang, keeping the previous code when it is still offered.
 * Each setter raises a change notification through PropertyChangedBase, so bound views follow. The
 * constructor offers only the cn area, which yields Chinese as the sole language.
 */
using BraveVel.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using BraveVel.Properties;
using BraveVel.Resource;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Application = System.Windows.Application;

namespace BraveVel
{
    public class OOBEViewModel : PropertyChangedBase
    {
        private List<Tuple<string, string>> _areas;
        public List<Tuple<string, string>> Areas
        {
            get => _areas;
            set
            {
                _areas = value;
                NotifyPropertyChanged("Areas");
            }
        }

        private List<Tuple<string, string>> _langs;
        public List<Tuple<string, string>> Langs
        {
            get => _langs;
            set
            {
                _langs = value;
                // Runs before the Langs notification, so listeners never see a CurrentLang that is
                // absent from the new list.
                UpdateCurrentLangWhenLangsChange();
                NotifyPropertyChanged("Langs");
            }
        }

        private Tuple<string, string> _currentArea;
        public Tuple<string,string> CurrentArea
        {
            get => _currentArea;
            set
            {
                _currentArea = value;
                // Both branches assign false, so selecting any area clears IsChecked.
                if ("eu".Equals(value?.Item1))
                {
                    IsChecked = false;
                }
                else
                {
                    IsChecked = false;
                }
                // Langs and CurrentLang are already updated when CurrentArea is announced, so
                // handlers of that notification see the matching language list.
                UpdateLangsWhenCurrentAreaChange();
                NotifyPropertyChanged("CurrentArea");
            }
        }

        private Tuple<string, string> _currentLang;
        public Tuple<string,string> CurrentLang
        {
            get => _currentLang;
            set
            {
                _currentLang = value;
                NotifyPropertyChanged("CurrentLang");
            }
        }

        public bool IsAMMEnable { get; set; }

        public OOBEViewModel()
        {
            // Trace: Areas becomes [cn], and setting CurrentArea to cn sets Langs to [zh-CN] and
            // IsCN to true. With no prior CurrentLang, the Langs setter falls back to zh-CN, and
            // the next line assigns the same entry again.
            LoadDataPRC();
        }

        private void LoadDataPRC()
        {
            Areas = new List<Tuple<string, string>>
            {
                new Tuple<string, string>("cn", StringResources.OOBE_Area_CN),
            };

            CurrentArea = Areas.FirstOrDefault();
            CurrentLang = Langs?.FirstOrDefault();
        }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }

        private bool _isCN;
        public bool IsCN
        {
            get { return _isCN; }
            set
            {
                _isCN = value;
                NotifyPropertyChanged("IsCN");
            }
        }

        private void UpdateLangsWhenCurrentAreaChange()
        {
            // Requires CurrentArea and its code to be non-null. Codes are matched
            // case-insensitively, and any code other than cn, na or eu leaves Langs and IsCN as
            // they were.
            if (CurrentArea.Item1.Equals("cn", StringComparison.OrdinalIgnoreCase))
            {
                Langs = new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("zh-CN", StringResources.Language_Chinese),
                };
                IsCN = true;

            }
            else if (CurrentArea.Item1.Equals("na", StringComparison.OrdinalIgnoreCase)
                || CurrentArea.Item1.Equals("eu", StringComparison.OrdinalIgnoreCase))
            {
                Langs = new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("en-US", StringResources.Language_English)
                };
                IsCN = false;

            }
        }

        /// <summary>
        /// Keeps the current language when its code is in the new list (case-insensitive).
        /// Otherwise it takes the first entry, or null when Langs is null or empty. For example,
        /// current en-US with new list [zh-CN] finds no match and picks zh-CN.
        /// </summary>
        private void UpdateCurrentLangWhenLangsChange()
        {
            var curLang = Langs?.FirstOrDefault(s =>
                !string.IsNullOrEmpty(s?.Item1) &&
                s.Item1.Equals(CurrentLang?.Item1, StringComparison.OrdinalIgnoreCase));
            if (curLang != null)
            {
                CurrentLang = curLang;
            }
            else
            {
                CurrentLang = Langs?.FirstOrDefault();
            }
        }
    }
}
