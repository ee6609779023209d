/*
 * Settings for the mold-over-GPIO mode: display labels for bits 0–7, which default to their own
 * digits, a compare delay and role number for the mold and part steps, the IR LED bit and a few
 * mode options.
 */
namespace BELNEREN.Communication.Models
{
    public class BELNERENMoldOverGPIOSettings
    {
        public string BitText0 { get; set; } = "0";
        public string BitText1 { get; set; } = "1";
        public string BitText2 { get; set; } = "2";
        public string BitText3 { get; set; } = "3";
        public string BitText4 { get; set; } = "4";
        public string BitText5 { get; set; } = "5";
        public string BitText6 { get; set; } = "6";
        public string BitText7 { get; set; } = "7";
        public string StandbyModePsw { get; set; } = "";

        public int DelayBeforeCompareMoldRole { get; set; } = 500;
        public int DelayBeforeComparePartRole { get; set; } = 500;

        /// <summary>
        /// Defaults give the mold role 1 and the part role 2. Nothing here stops both from being
        /// set to the same value.
        /// </summary>
        public int MoldRoleNumber { get; set; } = 1;
        public int PartRoleNumber { get; set; } = 2;

        public int IRLedGPIOBit { get; set; } = 7;
        public Enums.MoldModel Model { get; set; }
        public bool EnableMaintenanceMode { get; set; }
    }
}
