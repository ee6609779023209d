/*
 * Maps GPIO bits 0–7 to role numbers and names the busy, ok and error output bits, where -1 or
 * anything outside 0–7 means unset. DefaultBitRoleList maps every bit to -1, meaning no role.
 * IsBitInput is true only for a bit that is not a set output bit and maps to a role above 0.
 * GetRoleNumber returns that role or 1, so an unmapped bit reads as role 1. SingleOrDefault throws
 * if a bit appears twice in BitRoleList.
 */
using BELNEREN.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Communication.Models
{
	public class CompareOverGPIOSettings
	{
		public List<EditableKeyValuePair<int, int>> DefaultBitRoleList()
		{
			var result = new List<EditableKeyValuePair<int, int>>();
			for (int i = 0; i < 8; i++)
			{
				result.Add(new EditableKeyValuePair<int, int>(i, -1));
			}
			return result;
		}
		public List<EditableKeyValuePair<int, int>> BitRoleList { get; set; } = new List<EditableKeyValuePair<int, int>>();
		public bool ActiveInputBit { get; set; } = false;
		public bool ActiveBusyBit { get; set; } = true;
		public bool ActiveOkBit { get; set; } = true;
		public bool ActiveErrorBit { get; set; } = true;
		public int BusyBit { get; set; } = -1;
		public int OkBit { get; set; } = -1;
		public int ErrorBit { get; set; } = -1;
		public bool IsBusyBitSet => BusyBit >= 0 && BusyBit < 8;
		public bool IsOkBitSet => OkBit >= 0 && OkBit < 8;
		public bool IsErrorBitSet => ErrorBit >= 0 && ErrorBit < 8;
		public bool IsBitInput(int bit)
		{
			if(IsOkBitSet && OkBit == bit)
			{
				return false;
			}
			if (IsErrorBitSet && ErrorBit == bit)
			{
				return false;
			}
			if (IsBusyBitSet && BusyBit == bit)
			{
				return false;
			}
			var lookUp = BitRoleList?.SingleOrDefault(x => x.Key == bit);
			if (lookUp != null && lookUp.Value > 0)
			{
				return true;
			}
			return false;
		}
		public int GetRoleNumber(int bit)
		{
			var lookUp = BitRoleList?.SingleOrDefault(x => x.Key == bit);
			if (lookUp != null && lookUp.Value > 0)
			{
				return lookUp.Value;
			}
			return 1;
		}

	}
}
