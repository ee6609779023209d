/*
 * Holds settings for a plain serial text protocol: a role compare delay, four fixed command
 * strings, and a list that pairs each role number with its command text. RolesCommands starts
 * empty. CreateRolsList builds its default contents, and a caller has to assign the result.
 */
using BELNEREN.Core.Models;
using BELNEREN.Core.Windows.Communication.Models.BaseModels;
using System.Collections.Generic;

namespace BELNEREN.Core.Windows.Communication.Models
{
    public class BELNERENSerialPortSettings
    {
        private const int DEFAULT_MAX_ROLES_COUNT = 8;

        public int DelayBeforeCompareRole { get; set; } = 100;
        public string BusyCommand { get; set; } = "Busy";
        public string ErrorCommand { get; set; } = "Error";
        public string OpenCommand { get; set; } = "Open";
        public string PassingCommand { get; set; } = "Ok";
        public List<EditableKeyValuePair<int, string>> RolesCommands { get; set; } = new List<EditableKeyValuePair<int, string>>();

        /// <summary>
        /// Counts from 1 to maxRoles inclusive and pairs each role number with "T" plus that
        /// number. The default gives 1→"T1" up to 8→"T8". Zero or a negative count gives an empty
        /// list.
        /// </summary>
        public List<EditableKeyValuePair<int, string>> CreateRolsList(int maxRoles = DEFAULT_MAX_ROLES_COUNT)
        {
            List<EditableKeyValuePair<int, string>> rolesCommandsList = new List<EditableKeyValuePair<int, string>>();
            for (int i = 1; i <= maxRoles; i++)
            {
                rolesCommandsList.Add(new EditableKeyValuePair<int, string>(i, $"T{i}"));
            }

            return rolesCommandsList;
        }
    }
}
