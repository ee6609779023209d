/*
 * Keeps an ordered list of settings and a selected index. The index is clamped into the list's
 * range on every read and write, and reads as -1 when the list is null or empty.
 */
using BELNEREN.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Models.Comparison
{
    public class BELNERENSettings : IDisposable
    {
        int sIndex = 0;
        public List<BELNERENSetting> Settings { get; set; } = new List<BELNERENSetting>();
        public int SelectedSettingIndex
        {
            get
            {
                if (Settings == null || Settings.Count == 0) { return -1; }
                else
                {
                    sIndex = Math.Max(0, Math.Min(sIndex, Settings.Count - 1));
                    return sIndex;
                }
            }
            set
            {
                // With no settings, the raw value is stored and clamped only on a later read, once
                // settings exist. Example: with 3 settings, 7 becomes 2 and -4 becomes 0.
                sIndex = value;
                if(Settings != null && Settings.Count > 0)
                {
                    sIndex = Math.Max(0, Math.Min(sIndex, Settings.Count - 1));
                }
            }
        }

        public BELNERENSettings Clone()
        {
            // Settings is assigned before the index in the initializer, so the index is clamped
            // against the cloned list.
            BELNERENSettings settings = new BELNERENSettings()
            {
                Settings = Settings.Select(x => x.Clone()).ToList(),
                SelectedSettingIndex = SelectedSettingIndex
            };
            return settings;
        }

        public BELNERENSetting SelectedSetting()
        {
            if (SelectedSettingIndex < 0) { return null; }
            return Settings.ElementAt(SelectedSettingIndex);
        }

        public BELNERENSetting SettingAt(int settingIndex)
        {
            // Returns null for any index outside the list instead of throwing.
            if (Settings != null && Settings.Count != 0 && settingIndex >= 0 && settingIndex <= Settings.Count - 1)
            {
                return Settings.ElementAt(settingIndex);
            }
            return null;
        }

        public void Dispose()
        {
            Settings = null;
        }
    }
}
