/*
 * Holds the raw byte sequences written to a receipt printer, grouped into real-time queries,
 * ESC/POS commands, GS commands and single control bytes. Printer code writes these arrays to the
 * device, often followed by argument bytes it supplies itself. Every field is one public static
 * array shared by all callers, so a change to any element is seen everywhere the field is used.
 */
namespace Interfaces.Printers
{
    public static class PrinterCommands
    {
        #region Real-time commands
        /// <summary>
        /// Every array in this group begins with 0x10. DLE_EOT and DLE_EOT_n are identical, and
        /// DLE_EOT_1 and DLE_EOT_14 are that same pair with one more byte appended.
        /// </summary>
        public static byte[] DLE_ENQ_n = { 0x10, 0x05 };
        public static byte[] DLE_DC4 = { 0x10, 0x14, 0x08, 0x01, 0x03, 0x14, 0x01, 0x06, 0x02, 0x08 };
        public static byte[] DLE_EOT = { 0x10, 0x04 };
        public static byte[] DLE_EOT_n = { 0x10, 0x04 };
        public static byte[] DLE_EOT_1 = { 0x10, 0x04, 0x01 };
        public static byte[] DLE_EOT_14 = { 0x10, 0x04, 0x14 };
        #endregion

        #region ESC/POS commands
        /// <summary>
        /// Many arrays below stop after the command bytes. Where an ESC/POS command takes
        /// parameters, the caller writes them after the array.
        /// </summary>
        public static byte[] ESC = { 0x1B };
        public static byte[] ESC_i = { 0x1B, 0x69 };
        /// <summary>
        /// Several names share identical bytes and send the same command: ESC_a and ESC_a_n, ESC_S
        /// and ESC_s, ESC_SP and ESC_SP_n, ESC_t and ESC_t_n, ESC_n and ESC_p_vfd, and ESC_under
        /// and ESC_DASH_n.
        /// </summary>
        public static byte[] ESC_a = { 0x1B, 0x61 };
        public static byte[] ESC_S = { 0x1B, 0x53 };
        public static byte[] ESC_O = { 0x1B, 0x4F, 0x00 };
        public static byte[] ESC_s = { 0x1B, 0x53 };
        public static byte[] ESC_d = { 0x1B, 0x64 };
        public static byte[] ESC_t = { 0x1B, 0x74 };
        public static byte[] ESC_v = { 0x1B, 0x76 };
        public static byte[] ESC_p = { 0x1B, 0x70 };
        public static byte[] ESC_SP = { 0x1B, 0x20 };
        public static byte[] ESC_mode = { 0x1B, 0x21 };
        public static byte[] ESC_pos = { 0x1B, 0x24 };
        public static byte[] ESC_under = { 0x1B, 0x2D };
        public static byte[] ESC_def = { 0x1B, 0x32 };
        public static byte[] ESC_M_n = { 0x1B, 0x4D };
        public static byte[] ESC_RS_E = { 0x1B, 0x1E, 0x46 };
        public static byte[] ESC_E_n = { 0x1B, 0x45 };
        public static byte[] ESC_a_n = { 0x1B, 0x61 };
        public static byte[] ESC_h_p = { 0x1B, 0x44 };
        public static byte[] ESC_SP_n = { 0x1B, 0x20 };
        public static byte[] ESC_4_n = { 0x1B, 0x34 };
        public static byte[] ESC_J_n = { 0x1B, 0x4A };
        public static byte[] ESC_V_n = { 0x1B, 0x56 };
        public static byte[] ESC_n = { 0x1B, 0x3D };
        public static byte[] ESC_G_n = { 0x1B, 0x47 };
        public static byte[] ESC_R_n = { 0x1B, 0x52 };
        public static byte[] ESC_l_sp = { 0x1B, 0x33 };
        public static byte[] ESC_p_vfd = { 0x1B, 0x3D };
        public static byte[] ESC_T_n = { 0x1B, 0x54 };
        public static byte[] ESC_t_n = { 0x1B, 0x74 };
        public static byte[] ESC_E_nEnd = { 0x1B, 0x46 };
        public static byte[] ESC_B_S = { 0x1B, 0x42, 0x53, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x90, 0x06, 0x02, 0x02 };
        public static byte[] ESC_B_W_n = { 0x1B, 0x42, 0x57, 0x00 };
        public static byte[] ESC_AND = { 0x1B, 0x40 };
        public static byte[] ESC_WHAT = { 0x1B, 0x3F };
        public static byte[] ESC_BRACE_n = { 0x1B, 0x7B };
        public static byte[] ESC_DASH_n = { 0x1B, 0x2D };
        public static byte[] ESC_RS = { 0x1B, 0x52, 0x53 };
        public static byte[] ESC_ENQ_c = { 0x1B, 0x05, 0x63 };
        public static byte[] ESC_ENQ_001 = { 0x1B, 0x05, 0x01 };
        public static byte[] ESC_ENQ_002 = { 0x1B, 0x05, 0x02 };
        public static byte[] ESC_ENQ_006 = { 0x1B, 0x05, 0x06 };
        public static byte[] ESC_ENQ_007 = { 0x1B, 0x05, 0x07 };
        public static byte[] ESC_ENQ_009 = { 0x1B, 0x05, 0x09 };

        /// <summary>
        /// Same bytes as ESC_mode followed by one parameter byte, so it can be written without
        /// anything appended.
        /// </summary>
        public static byte[] ESC_Font1 = { 0x1B, 0x21, 0x05 };
        #endregion

        #region GS commands
        /// <summary>
        /// GS_c_s and GS_WOW_n hold identical bytes. GS_V_m_n is GS_V_0 with two more bytes
        /// appended.
        /// </summary>
        public static byte[] GS_h = { 0x1D, 0x68 };
        public static byte[] GS_k = { 0x1D, 0x6B, 0x45 };
        public static byte[] GS_w = { 0x1D, 0x77 };
        public static byte[] GS_c_s = { 0x1D, 0x21 };
        public static byte[] GS_H = { 0x1D, 0x48 };
        public static byte[] GS_V_0 = { 0x1D, 0x56 };
        public static byte[] GS_L = { 0x1D, 0x4C };
        public static byte[] GS_WOW_n = { 0x1D, 0x21 };
        public static byte[] GS_V_m_n = { 0x1D, 0x56, 0x42, 0x00 };
        /// <summary>
        /// GS_k above is this same two-byte prefix with one byte appended. GS_a_n_E and GS_a_n_1
        /// likewise share a prefix and differ only in their last byte.
        /// </summary>
        public static byte[] GS_k_m_n = { 0x1D, 0x6B };
        public static byte[] GS_ASB_F = { 0x1D, 0xE0, 0x0F };
        public static byte[] GS_I_n = { 0x1D, 0x49 };
        public static byte[] GS_e_n = { 0x1D, 0x65 };
        public static byte[] GS_P_x_y = { 0x1D, 0x50 };
        public static byte[] GS_R_0 = { 0x1D, 0x52, 0x30 };
        public static byte[] GS_a_n_E = { 0x1D, 0x61, 0x0E };
        public static byte[] GS_a_n_1 = { 0x1D, 0x61, 0x01 };
        public static byte[] GS_B_n = { 0x1D, 0x62 };
        public static byte[] GS_r_n = { 0x1D, 0x72 };
        public static byte[] GS_t = { 0x1B, 0x1d, 0x74 }; // Select Code Page
        public static byte[] GS_t_A = { 0x1B, 0x1d, 0x74, 0x0A }; // Select Code Page 1251
        #endregion

        #region regular commands
        /// <summary>
        /// None is one zero byte, not an empty array, so writing it still sends a byte to the
        /// printer.
        /// </summary>
        public static byte[] None = new byte[] { 0x00 };
        /// <summary>
        /// Each regular command is a one-byte array, so it can be written with the same call used
        /// for the longer sequences.
        /// </summary>
        public static byte[] LF = new byte[] { 0x0A };
        public static byte[] FF = new byte[] { 0x0C };
        public static byte[] CR = new byte[] { 0x0D };
        public static byte[] RS = new byte[] { 0x1E };
        public static byte[] ENQ = new byte[] { 0x05 };
        #endregion
    }
}
