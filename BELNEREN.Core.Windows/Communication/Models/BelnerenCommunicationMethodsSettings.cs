/*
 * Holds the selected communication method and one settings object per method, and picks the
 * compare-role delay for the current method. The settings objects are created once and exposed
 * read-only, so callers change their contents rather than replace them. CompareOverGPIOSettings
 * maps eight GPIO bits to role numbers and marks the busy, OK and error bits, with -1 meaning
 * unassigned.
 */
using BELNEREN.Core.Models;
using BELNEREN.Core.Windows.Communication.Enums;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Windows.Communication.Models
{
    public class BELNERENCommunicationMethodsSettings
    {
        public BELNERENCommunicationMethod CommunicationMethod { get; set; }
        public BELNERENSerialPortSettings SerialPortSettings { get; } = new BELNERENSerialPortSettings();

        public BELNERENProfinetOverSerialPortSettings ProfinetOverSerialPortSettings { get; } = new BELNERENProfinetOverSerialPortSettings();

        public BELNERENMoldOverGPIOSettings MoldOverGPIOSettings { get; } = new BELNERENMoldOverGPIOSettings();

        public CompareOverGPIOSettings CompareOverGPIOSettings { get; } = new CompareOverGPIOSettings();

        /// <summary>
        /// The part-role check must come before the switch, whose MoldOverGPIO case returns the
        /// mold delay for every role. An unlisted method gets 100.
        /// </summary>
        public int GetDelayBeforeCompareRole(int roleNumber)
        {
            if (CommunicationMethod == BELNERENCommunicationMethod.MoldOverGPIO && roleNumber == MoldOverGPIOSettings.PartRoleNumber)
                return MoldOverGPIOSettings.DelayBeforeComparePartRole;
            switch (CommunicationMethod)
            {
                case BELNERENCommunicationMethod.SerialPort:
                    return SerialPortSettings.DelayBeforeCompareRole;
                case BELNERENCommunicationMethod.ProfinetOverSerialPort:
                    return ProfinetOverSerialPortSettings.DelayBeforeCompareRole;
                case BELNERENCommunicationMethod.MoldOverGPIO:
                    return MoldOverGPIOSettings.DelayBeforeCompareMoldRole;
                case BELNERENCommunicationMethod.CompareOverGPIO:
                    return CompareOverGPIOSettings.DelayBeforeCompareRole;
                default:
                    return 100;
            }
        }
    }

    public class CompareOverGPIOSettings
    {
        public List<EditableKeyValuePair<int, int>> BitRoleList { get; set; } = new List<EditableKeyValuePair<int, int>>();

        /// <summary>
        /// Builds bits 0 to 7, each with role -1, as a new list; BitRoleList itself is left
        /// unchanged.
        /// </summary>
        public List<EditableKeyValuePair<int, int>> DefaultBitRoleList()
        {
            var output = new List<EditableKeyValuePair<int, int>>();
            for (var bit = 0; bit < 8; bit++)
                output.Add(new EditableKeyValuePair<int, int>(bit, -1));
            return output;
        }

        /// <summary>
        /// Only bits 0 to 7 count as set, so the default -1 reads as unassigned.
        /// </summary>
        public bool IsBusyBitSet => BusyBit >= 0 && BusyBit < 8;

        public bool IsOkBitSet => OkBit >= 0 && OkBit < 8;

        public bool IsErrorBitSet => ErrorBit >= 0 && ErrorBit < 8;
        /// <summary>
        /// A bit used for busy, OK or error is never input, even if it also has a role; any other
        /// bit is input only when its role is above zero. SingleOrDefault throws if BitRoleList
        /// holds the same bit twice.
        /// </summary>
        public bool IsBitInput(int bit)
        {
            if (IsOkBitSet && OkBit == bit)
                return false;
            if (IsErrorBitSet && ErrorBit == bit)
                return false;
            if (IsBusyBitSet && BusyBit == bit)
                return false;
            var roleSensor = BitRoleList?.SingleOrDefault(x => x.Key == bit);
            if (roleSensor != null && roleSensor.Value > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Falls back to role 1 when the bit has no entry, a role of zero or less, or the list is
        /// null; bit 3 mapped to -1 gives 1.
        /// </summary>
        public int GetRoleNumber(int bit)
        {
            var roleSensor = BitRoleList?.SingleOrDefault(x => x.Key == bit);
            if (roleSensor != null && roleSensor.Value > 0)
                return roleSensor.Value;
            return 1;
        }

        public bool ActiveBusyBit { get; set; } = true;

        public bool ActiveOkBit { get; set; } = true;

        public bool ActiveErrorBit { get; set; } = true;

        public int BusyBit { get; set; } = -1;

        public int OkBit { get; set; } = -1;

        public int ErrorBit { get; set; } = -1;

        public int DelayBeforeCompareRole { get; set; } = 100;

        public bool ActiveInputBit { get; set; } = false;
    }
}
