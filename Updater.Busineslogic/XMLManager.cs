/*
 * Reads an update manifest, from a file path or an XML string, exposing the new version, the
 * download location of the updated files and the rule that decides which installs apply the
 * update. Each getter searches the root's direct children on every access and returns an empty
 * string when the key is absent.
 */
namespace Updater.Busineslogic
{
    public class XMLManager
    {
        #region Degiskenler
        private const string updated_version = "updated_version";
        private const string updated_files_path = "updated_files_path";
        private const string apply_update_role = "apply_update_role";
        private XMLHelper _helper;
        #endregion

        #region Constructor

        public XMLManager(string filePatheOrContent,bool isContent)
        {
            _helper = new XMLHelper(filePatheOrContent, isContent);
        }
        #endregion

        #region Public Methods

        public string UpdatedVersion
        {
            get { return _helper.GetValue(updated_version); }
        }

        public string UpdatedFilesHttpPath
        {
            get { return _helper.GetValue(updated_files_path); }
        }

        public string UpdateRole
        {
            get { return _helper.GetValue(apply_update_role); }
        }

        #endregion
    }
}
