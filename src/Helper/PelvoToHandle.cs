/*
 * Builds fixed 8-byte command frames for six indexed channels and unpacks six status bits from a
 * reply byte.
 */
namespace Socket测试工具
{
    public class PelvoToHandle
    {
        public static byte[] WriteData(bool flag, int index)
        {

            byte[] openLight = new byte[] { 0x8C, 0xDD, 0x2D, 0x7C, 0xCD, 0x9C };
            byte[] openLightChecksum = new byte[] { 0x3A, 0xFA, 0xFA, 0x3A, 0xFB, 0x3B };


            byte[] closeLight = new byte[] { 0xCD, 0x9C, 0x6C, 0x3D, 0x8C, 0xDD };
            byte[] closeLightChecksum = new byte[] { 0xCA, 0x0A, 0x0A, 0xCA, 0x0B, 0xCB };

            byte[] data = new byte[8];
            if (flag)
            {
                // index selects the entry in each 6-byte table, so it must be 0 to 5 or the lookup
                // throws IndexOutOfRangeException. flag chooses both the table and bytes 4–5.
                data = new byte[] { 0x01, 0x05, 0x00, (byte)index, 0xFF, 0x00, openLight[index], openLightChecksum[index] };
            }
            else
            {
                data = new byte[] { 0x01, 0x05, 0x00, (byte)index, 0x00, 0x00, closeLight[index], closeLightChecksum[index] };
            }

            return data;
        }

        public static bool[] ReadData(byte[] oldData)
        {
             
            bool[] btnLight = new bool[6];//光电状态位
             

            for (int j = 0; j < 6; j++)
            {
                // Bit j of oldData[3] gives entry j, and a 0 bit means true: 0x05 yields false,
                // true, false, true, true, true. oldData needs at least 4 bytes.
                int a = (oldData[3] >> j) & 1;
                btnLight[j] = (a == 0);
            }

            return btnLight;
        }

         
    }

}
