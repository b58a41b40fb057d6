using System;
using System.Linq;

namespace LaserSensorCore.Sensor
{
    /// <summary>
    /// The sensor communication protocol commands
    /// </summary>
    public enum CommandProtocol : byte
    {
        // Sensor Data Collect Commands
        /// <summary>
        /// Single Shot Read: 1 Profile Frame
        /// </summary>
        Get_1Data = 0x10,
        /// <summary>
        /// Single Shot Read: 2 Profiles Accumulated
        /// </summary>
        Get_2Data = 0x11,
        /// <summary>
        /// Single Shot Read: 4 Profiles Accumulated
        /// </summary>
        Get_4Data = 0x12,
        /// <summary>
        /// Single Shot Read: 8 Profiles Accumulated
        /// </summary>
        Get_8Data = 0x13,
        /// <summary>
        /// Single Shot Read: 16 Profiles Accumulated
        /// </summary>
        Get_16Data = 0x14,
        /// <summary>
        /// Single Shot Read: 32 Profiles Accumulated
        /// </summary>
        Get_32Data = 0x15,
        /// <summary>
        /// Single Shot Read: 64 Profiles Accumulated
        /// </summary>
        Get_64Data = 0x16,
        /// <summary>
        /// Single Shot Read: 128 Profiles Accumulated
        /// </summary>
        Get_128Data = 0x17,
        /// <summary>
        /// Single Shot Read: 256 Profiles Accumulated
        /// </summary>
        Get_256Data = 0x18,
        /// <summary>
        /// Single Shot Read: 512 Profiles Accumulated
        /// </summary>
        Get_512Data = 0x19,
        /// <summary>
        /// Single Shot Read: 1024 Profiles Accumulated
        /// </summary>
        Get_1024Data = 0x1A,
        /// <summary>
        /// Single Shot Read: 2048 Profiles Accumulated
        /// </summary>
        Get_2048Data = 0x1B,
        /// <summary>
        /// Single Shot Read: 4096 Profiles Accumulated
        /// </summary>
        Get_4069Data = 0x1C,
        /// <summary>
        /// Single Shot Read: 8192 Profiles Accumulated
        /// </summary>
        Get_8192Data = 0x1D,
        /// <summary>
        /// Single Shot Read: 16384 Profiles Accumulated
        /// </summary>
        Get_16384Data = 0x1E,
        /// <summary>
        /// Single Shot Read: 32768 Profiles Accumulated
        /// </summary>
        Get_32768Data = 0x1F,
        /// <summary>
        /// Turn streaming off
        /// </summary>
        Stream_Stop = 0x20,
        /// <summary>
        /// Turn streaming on
        /// </summary>
        Stream_Start = 0x21,
        // Mode Related Commands
        /// <summary>
        /// Set the Current Mode as Mode 0
        /// </summary>
        Set_Mode0 = 0x30,
        /// <summary>
        /// Set the Current Mode as Mode 1
        /// </summary>
        Set_Mode1 = 0x31,
        /// <summary>
        /// Set the Current Mode as Mode 2
        /// </summary>
        Set_Mode2 = 0x32,
        /// <summary>
        /// Set the Current Mode as Mode 3
        /// </summary>
        Set_Mode3 = 0x33,
        /// <summary>
        /// Set the Current Mode as Mode 4
        /// </summary>
        Set_Mode4 = 0x34,
        /// <summary>
        /// Set the Current Mode as Mode 5
        /// </summary>
        Set_Mode5 = 0x35,
        /// <summary>
        /// Set the Current Mode as Mode 6
        /// </summary>
        Set_Mode6 = 0x36,
        /// <summary>
        /// Set the Current Mode as Mode 7
        /// </summary>
        Set_Mode7 = 0x37,
        /// <summary>
        /// Set the Current Mode as Mode 8
        /// </summary>
        Set_Mode8 = 0x38,
        /// <summary>
        /// Set the Current Mode as Mode 9
        /// </summary>
        Set_Mode9 = 0x39,
        /// <summary>
        /// Set the Current Mode as Mode 10
        /// </summary>
        Set_Mode10 = 0x3A,
        /// <summary>
        /// Set the Current Mode as Mode 11
        /// </summary>
        Set_Mode11 = 0x3B,
        /// <summary>
        /// Set the Current Mode as Mode 12
        /// </summary>
        Set_Mode12 = 0x3C,
        /// <summary>
        /// Set the Current Mode as Mode 13
        /// </summary>
        Set_Mode13 = 0x3D,
        /// <summary>
        /// Set the Current Mode as Mode 14
        /// </summary>
        Set_Mode14 = 0x3E,
        /// <summary>
        /// Set the CUrrent Mode as Mode 15
        /// </summary>
        Set_Mode15 = 0x3F,
        // EEPROM Commands
        /// <summary>
        /// Read the EEPROM data from the sensors memory
        /// </summary>
        Get_EEPROMData = 0xA0,
        /// <summary>
        /// Set the EEPROM data on the sensor
        /// </summary>
        Set_EEPROMData = 0xB0,
        // In-mode command
        /// <summary>
        /// Get the CCD profile along the X-Axis
        /// </summary>
        Get_CCDProfileX = 0xD0,
        /// <summary>
        /// Get the thresholded profile along the X-Axis
        /// </summary>
        Get_THRProfileX = 0xD1,
        /// <summary>
        /// Get the CCD profile along the Y-Axis
        /// </summary>
        Get_CCDProfileY = 0xD2,
        /// <summary>
        /// Get the thresholded profile along the Y-Axis
        /// </summary>
        Get_THRProfileY = 0xD3,
        // Unlock Commands
        /// <summary>
        /// Unlock the protected mode of the EEPROM data
        /// </summary>
        Set_Unlock = 0xE0,
        /// <summary>
        /// Get the firmware version of the sensor
        /// </summary>
        Get_FWVersion = 0xF0
    }
}
