/*
 * Builds on the 16-bit parse of a position/speed response. When the caller passes true, Position
 * is widened to 32 bits, with PositionMsb's low byte as bits 16–23 and a sign extension from its
 * bit 7. PositionMsb is then removed, so callers see only Speed and Position.
 */
using System;
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class PosSpeedParser : KcInt16Parser
    {
        #region Overriden Methods
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            base.Fill(oResponse, cFieldValue, aParameters);

            // The caller must pass exactly one parameter, cast to bool. Anything else throws, even
            // though the base fill has already run.
            if (aParameters == null || aParameters.Length != 1)
                throw new Exception("Missing parameters to parse Position/Speed response");

            // If direction of displacement, fill Msb of position with ffh
            if ((bool)aParameters[0])
            {
                // Masking drops any sign that the 16-bit value carried, so that the upper bits
                // come only from PositionMsb.
                int nPosition = Convert.ToInt32(cFieldValue[g_asField[2]]) & 0xffff; // the low word, without its sign
                int nPosMsb = (Convert.ToInt32(cFieldValue[g_asField[0]]) & 0xff);
                // For example, a low word of 0xFFFE with PositionMsb 0x81 gives 0x0081FFFE. Bit 7
                // of 0x81 is set, so 0xFF000000 is added, giving 0xFF81FFFE.
                cFieldValue[g_asField[2]] = nPosition | (nPosMsb << 16) | ((nPosMsb & 0x80) != 0 ? unchecked((int)0xff000000) : 0x00);
            }

            // The key is removed whether or not the position was widened.
            cFieldValue.Remove(g_asField[0]);
        }
        #endregion

        #region Overriden Properties
        protected override string[] Fields
        {
            get { return g_asField; }
        }
        #endregion

        #region Data member(s)
        /// <summary>
        /// List of fields.
        /// </summary>
        private static readonly string[] g_asField = new string[]
            {
                "PositionMsb", "Speed", "Position"
            };

        #endregion
    }
}
