/*
 * Enumerations naming nine GPIO ports, eight bits per port, and each bit's direction and level.
 */
namespace GPIOWrapper
{
    public enum GPIOPort
    {
        GPIO_0,
        GPIO_1,
        GPIO_2,
        GPIO_3,
        GPIO_4,
        GPIO_5,
        GPIO_6,
        GPIO_7,
        GPIO_8
    }
    
    public enum GPIOBit
    {
        Bit_0,
        Bit_1,
        Bit_2,
        Bit_3,
        Bit_4,
        Bit_5,
        Bit_6,
        Bit_7
    }
    
    public enum GPIOBitState
    {
        /// <summary>
        /// Direction and level values are pinned explicitly to 0 and 1.
        /// </summary>
        Input = 0,
        Output = 1
    }
    
    public enum GPIOBitValue
    {
        LOW = 0,
        HIGH = 1
    }
}
