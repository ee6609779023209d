using System;
using System.IO;
using System.Media;
using System.Threading.Tasks;

namespace BELNEREN.Core.Helpers
{
    public static class SoundPlayerHelper
    {
        #region Methods

        /// <summary>
        /// Plays on a worker thread; a missing or unreadable file is ignored silently.
        /// </summary>
        public static async void PlaySound(string path)
        {
            await Task.Run(() =>
            {
                try
                {
                    using (SoundPlayer simpleSound = new SoundPlayer(path))
                    {
                        // PlaySync keeps loading and playing on this worker thread, so a missing or
                        // unreadable file ends in the catch below (Mono's Play loads on a pool
                        // thread, where the error would end the process).
                        simpleSound.PlaySync();
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Sound paths are relative to the working directory.
        /// </summary>
        public static void PlayErrorSound()
        {
            PlaySound(Path.Combine("Sounds", "Error.wav"));
        }

        public static void PlayPassSound()
        {
            PlaySound(Path.Combine("Sounds", "Passed.wav"));
        }

        public static void PlayDoneSound()
        {
            PlaySound(Path.Combine("Sounds", "Done.wav"));
        }

        public static void PlayAlarmSound()
        {
            PlaySound(Path.Combine("Sounds", "Alarm.wav"));
        }

        #endregion Methods
    }
}
