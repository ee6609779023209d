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
        GPIO_8,
        // Names the callers use for port 8.
        P8 = GPIO_8,
        Bank8 = GPIO_8
    }
    
    /// <summary>
    /// Bit_0 to Bit_7 map to values 0 to 7, one per bit of a port's 8-bit register.
    /// </summary>
    public enum GPIOBit
    {
        Bit_0,
        Bit_1,
        Bit_2,
        Bit_3,
        Bit_4,
        Bit_5,
        Bit_6,
        Bit_7,
        // Names the callers use: _0 to _7 and Bit0 to Bit4.
        _0 = Bit_0, _1 = Bit_1, _2 = Bit_2, _3 = Bit_3, _4 = Bit_4, _5 = Bit_5, _6 = Bit_6, _7 = Bit_7,
        Bit0 = Bit_0, Bit1 = Bit_1, Bit2 = Bit_2, Bit3 = Bit_3, Bit4 = Bit_4
    }
    
    /// <summary>
    /// Numeric values 0 and 1 match the direction flag stored for each bit.
    /// </summary>
    public enum GPIOBitState
    {
        Input = 0,
        Output = 1
    }
    
    public enum GPIOBitValue
    {
        LOW = 0,
        HIGH = 1,
        // Names the callers use: On and Set are the high level, Off and Reset the low level.
        On = HIGH,
        Set = HIGH,
        Off = LOW,
        Reset = LOW
    }
}
