using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models;
using System;
using System.Collections.Generic;

namespace BELNEREN.Core.Session
{
    /// <summary>
    /// What is open in the running program: the content of the project file (cameras with their
    /// scenes, comparison roles) and the capture opened for each camera.
    /// </summary>
    public static class Session
    {
        #region Properties

        /// <summary>
        /// The open project's content. It is the same object for the whole run and never null:
        /// loading a file replaces its lists, so whoever holds it sees the new content.
        /// </summary>
        public static SessionContent Content { get; } = new SessionContent();

        /// <summary>
        /// The capture opened for each camera of Content, read by the live views.
        /// </summary>
        public static Dictionary<Models.Camera.Camera, ICameraCapture> CamerasVideoCaptures { get; } = new Dictionary<Models.Camera.Camera, ICameraCapture>();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Takes the cameras and roles of content into Content; null empties Content.
        /// </summary>
        public static void Load(SessionContent content)
        {
            Content.Cameras = content?.Cameras;
            Content.ComparisonRoles = content?.ComparisonRoles;
        }

        /// <summary>
        /// Reads the working copy of the opened file (WorkingFileHelper) into Content. The callback
        /// gets false when the working file holds no readable content, and Content is left as it was.
        /// </summary>
        public static void LoadWorkingFile(Action<bool> callback)
        {
            WorkingFileHelper.ReadFileContentAsync<SessionContent>(content =>
            {
                if (content != null)
                {
                    Load(content);
                }
                callback?.Invoke(content != null);
            });
        }

        #endregion Methods
    }
}
