/*
 * Holds settings for Profinet carried over a serial port: a role compare delay, the number of
 * shape bytes, and two editable lookups. One lookup maps program file numbers to names and the
 * other maps role numbers to bytes. Both lookups start empty. The two Create methods build default
 * contents but do not assign them, so a caller has to store the result in the matching property.
 */
using BELNEREN.Core.Models;
using BELNEREN.Core.Windows.Communication.Models.BaseModels;
using System.Collections.Generic;

namespace BELNEREN.Core.Windows.Communication.Models
{
    public class BELNERENProfinetOverSerialPortSettings
    {
        private const int DEFAULT_MAX_ROLES_COUNT = 8;
        private const int DEFAULT_MAX_FILES_COUNT = 8;

        public int DelayBeforeCompareRole { get; set; } = 100;
        public int ShapesBytesCount { get; set; } = 16;
        public List<EditableKeyValuePair<byte, string>> ProgramFilesNamesLookUp { get; set; } = new List<EditableKeyValuePair<byte, string>>();
        public List<EditableKeyValuePair<int, byte>> RolesNumbersLookUp { get; set; } = new List<EditableKeyValuePair<int, byte>>();

        /// <summary>
        /// Returns a new list in which each role number i maps to the byte i, starting at 1. The
        /// default gives 1→1 up to 8→8. A count of zero or less gives an empty list. Above 255 the
        /// byte cast wraps, so role 256 maps to 0.
        /// </summary>
        public List<EditableKeyValuePair<int, byte>> CreateRolesList(int maxRolesCount = DEFAULT_MAX_ROLES_COUNT)
        {
            List<EditableKeyValuePair<int, byte>> rolesLookUp = new List<EditableKeyValuePair<int, byte>>();
            for (int i = 0; i < maxRolesCount; i++)
            {
                rolesLookUp.Add(new EditableKeyValuePair<int, byte>(i + 1, (byte)(i + 1)));
            }

            return rolesLookUp;
        }

        /// <summary>
        /// Returns a new list whose keys are the bytes 1 to maxFilesCount and whose names are all
        /// empty. The byte cast wraps in the same way for counts above 255.
        /// </summary>
        public List<EditableKeyValuePair<byte, string>> CreateFilesList(int maxFilesCount = DEFAULT_MAX_FILES_COUNT)
        {
            List<EditableKeyValuePair<byte, string>> filesNamesLookUp = new List<EditableKeyValuePair<byte, string>>();
            for (int i = 0; i < maxFilesCount; i++)
            {
                filesNamesLookUp.Add(new EditableKeyValuePair<byte, string>((byte)(i +1), ""));
            }

            return filesNamesLookUp;
        }
    }
}
