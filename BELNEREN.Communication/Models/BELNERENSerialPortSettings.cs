/*
 * Holds the serial reply and command texts, whose defaults match the fallbacks
 * CommunicationManager uses when a text is empty. It also holds the role-to-command table.
 * CreateRolsList builds the default table: 3 gives 1→T1, 2→T2, 3→T3, and zero or a negative count
 * gives an empty list.
 */
using BELNEREN.Core.Models;
using System.Collections.Generic;

namespace BELNEREN.Communication.Models
{
	public class BELNERENSerialPortSettings
	{
		private const int DEFAULT_MAX_ROLES_COUNT = 8;
		public List<EditableKeyValuePair<int, string>> CreateRolsList(int maxRoles = DEFAULT_MAX_ROLES_COUNT)
		{
			var result = new List<EditableKeyValuePair<int, string>>();
			for (int i = 1; i <= maxRoles; i++)
			{
				result.Add(new EditableKeyValuePair<int, string>(i, "T" + i));
			}
			return result;
		}

		#region Commands
		public string BusyCommand { get; set; } = "Busy";
		public string ErrorCommand { get; set; } = "Error";
		public string OpenCommand { get; set; } = "Open";
		public string PassingCommand { get; set; } = "Ok";
		#endregion

		public List<EditableKeyValuePair<int, string>> RolesCommands { get; set; } = new List<EditableKeyValuePair<int, string>>();
	}
}
