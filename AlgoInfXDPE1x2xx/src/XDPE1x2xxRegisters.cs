/*
 * Holds XDPE1x2xx register addresses as uint and firmware command codes as byte, as static
 * constant properties with no state. IC_DEVICE_ID is the register the empty socket test reads.
 */
namespace AlgoInfXDPE1x2xx {
    public class XDPE1x2xxRegisters {
        public static uint IC_DEVICE_ID => 0x0AD;

        public static uint MFR_FW_CMD_DATA => 0xFD;
        public static uint MFR_FW_CMD => 0xFE;

        public static uint STATUS_CML_REG => 0x7E;


        public static byte CMD_FW_VERSION => 0x01;
        public static byte CMD_STORE_CONFIG => 0x04;
        public static byte CMD_FW_RESET => 0x0E;
        public static byte CMD_OTP_PARTITION_SIZE_REMAINING => 0x10;
        public static byte CMD_OTP_CONFIG_STORE => 0x11;
        public static byte CMD_OTP_SECTION_INVALIDATE => 0x12;
        public static byte CMD_STORE_PARTIAL_CONFIG => 0x14;
        public static byte CMD_FW_UPDATE_HSIF => 0x1D;
        public static byte CMD_STORE_HSIF_CODE => 0x1E;
        public static byte CMD_STORE_HSIF_ALL => 0x1F;
        public static byte CMD_WRITE_HSIF_CODE => 0x20;
        public static byte CMD_READ_HSIF_CODE => 0x21;
        public static byte CMD_GET_CRC => 0x2D;
        public static byte CMD_GET_FW_ADDRESS => 0x2E;

        public static byte RPTR => 0xCE;
        public static byte MFR_REG_WRITE => 0xDE;
        public static byte MFR_REG_READ => 0xDF;
    }
}
