/*
 * Settings for Profinet-over-serial: the size of the shapes area, a table from byte codes to
 * program file names, and a table from role numbers to byte codes. Both tables start empty.
 * CreateRolesList and CreateFilesList build default tables that callers can assign.
 */
using BELNEREN.Core.Models;
using System.Collections.Generic;

namespace BELNEREN.Communication.Models
{
    public class BELNERENProfinetOverSerialPortSettings
    {
        private const int DEFAULT_MAX_ROLES_COUNT = 8;
        private const int DEFAULT_MAX_FILES_COUNT = 8;

        public int ShapesBytesCount { get; set; } = 16;
        public List<EditableKeyValuePair<byte, string>> ProgramFilesNamesLookUp { get; set; } = new List<EditableKeyValuePair<byte, string>>();
        public List<EditableKeyValuePair<int, byte>> RolesNumbersLookUp { get; set; } = new List<EditableKeyValuePair<int, byte>>();

        /// <summary>
        /// For maxRolesCount 3 this yields 1→1, 2→2 and 3→3. Values above 255 wrap in the byte
        /// cast, so role 256 maps to 0. A count of zero or less gives an empty list.
        /// </summary>
        public List<EditableKeyValuePair<int, byte>> CreateRolesList(int maxRolesCount = DEFAULT_MAX_ROLES_COUNT) {
            var list = new List<EditableKeyValuePair<int, byte>>();
            for(int i = 0; i < maxRolesCount; i++) {
                list.Add(new EditableKeyValuePair<int, byte>(i + 1, (byte)(i + 1)));
            }
            return list;
        }
        /// <summary>
        /// Keys run from 1 to maxFilesCount, each with an empty name. The byte cast wraps keys
        /// above 255.
        /// </summary>
        public List<EditableKeyValuePair<byte, string>> CreateFilesList(int maxFilesCount = DEFAULT_MAX_FILES_COUNT) {
            var list = new List<EditableKeyValuePair<byte, string>>();
            for (int i = 0; i < maxFilesCount; i++) {
                list.Add(new EditableKeyValuePair<byte, string>((byte)(i + 1), ""));
            }
            return list;
        }
    }
}
