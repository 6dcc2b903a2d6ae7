/*
 * Collects the numeric constants of the chain message protocol: sizes, keys, flag bits, field
 * masks and value ranges that the command classes put into data words.
 */
using System;

namespace telneno.KineChain
{
    public static class MessageConsts
    {
        public const int TxSize = 23;
        public const int RxMinSize = 7;

        public const int RequestingResponseMask = 0x8000;
        public const UInt16 KC_CLR_FLTCNT_KEY = (0xB44B);
        public const UInt16 KC_CLR_FAULT_KEY = (0x4BB4);
        public const UInt16 KC_CLR_KCA_FLTCNT_KEY = 0xB44B;
        public const UInt16 KC_TIME_ENERGIZED_DAT = 0x1;
        public const UInt16 KC_TIME_MOTOR_POWERED_ORRUNNING_DAT = 0x2;
        public const UInt16 KC_SETGET_LABELSYMBOLS_CLRBL = 0x8000;
        public const UInt16 KC_SETGET_LABELSYMBOLS_WNRLBL = 0x4000;
        /// <summary>
        /// Label symbol words combine flags in bits 15 and 14 with a position in bits 8 to 10 and a
        /// character in the low byte.
        /// </summary>
        public const UInt16 KC_SETGET_LABELSYMBOLS_POSITION_MASK = 0x700;
        public const UInt16 KC_SETGET_LABELSYMBOLS_CHARACTER_MASK = 0xFF;
        public const UInt16 KC_SETGET_CHAINPOWER_PULSEALL = 0x8000;
        public const UInt16 KC_SETGET_CHAINPOWER_PULSEONE = 0x4000;
        public const UInt16 KC_SETGET_CHAINPOWER_CHAIN_MASK = 0xf;
        public const UInt16 KC_ERA_PUSH_SEATNB_KEY = 0x5aa5;
        public const UInt16 KC_ERA_SEATNB_KEY = 0xa55a;
        public const UInt16 KC_ENUM_SELECTOR_DISABLE = 0;
        public const UInt16 KC_ENUM_SELECTOR_ENABLE = 1;
        public const UInt16 KC_ENUM_SELECTOR_ENABLE_GATEWAY = 2;
        public const UInt16 KC_RESET_KINETONE_DECODING_STATS = 0x8000;
        /// <summary>
        /// The set flag sits in bit 15, clear of the 6 bits that KC_DEFAULTVOLUME_MASK keeps, so 63
        /// is the largest volume a word can carry, matching MaxSeatVolume.
        /// </summary>
        public const UInt16 KC_SET_DEFAULTVOLUME = (0x8000);
        public const UInt16 KC_DEFAULTVOLUME_MASK = 63;

        public const UInt16 MaxSeatVolume = 63;
        public const UInt16 MaxSeatSpectrum = 63;
        public const UInt16 MinSeatDelay = 0;
        public const UInt16 MinCommDelay = 1;
        public const UInt16 MaxCommDelay = 99;
        public const UInt16 MaxSeatDelay = 49;
        public const UInt16 MaxRemoteLedAttenuation = 15;

        public const UInt16 DisabledStreamVolumeReset = 0;
        public const UInt16 MinStreamVolumeReset = 5;
        public const UInt16 MaxStreamVolumeReset = 7;

        public const Char TxSoF = '$';
        public const Char RxSoF = '#';
        
        /// <summary>
        /// Seat numbers split into hub (bits 11 to 15), chain (bits 6 to 10) and seat (bits 0 to 5)
        /// fields. For example, 0x0843 masks and shifts by 11 and 6 to hub 1, chain 1, seat 3. The
        /// broadcast value sets every field.
        /// </summary>
        public const UInt16 SeatNumberBroadcast = 0xFFFF;
        public const int SeatNumber_HubMask = 0xF800;
        public const int SeatNumber_ChainMask = 0x7C0;
        public const int SeatNumber_SeatMask = 0x3F;

        public const UInt16 MISCINFO_REMOTE_LED_ATTN_MASK = 0xF0;
        /// <summary>
        /// Motion state words hold commanded, effective and local states in three 4-bit fields at
        /// bits 8 to 11, 4 to 7 and 0 to 3.
        /// </summary>
        public const UInt16 MOTIONSTATE_COMMANDED_MASK = 0xF00;
        public const UInt16 MOTIONSTATE_EFFECTIVE_MASK = 0xF0;

        public const UInt16 MOTIONSTATE_LOCAL_MASK = 0xF;

        // Used for ERA set propagate
        public const UInt16 DISABLE_PROPAGATE_ENUMSELECTOR = 0;
        public const UInt16 ENABLE_PROPAGATE_ENUMSELECTOR = 1;
    }

    public enum ERifParam
    {
        RifDisabled = 0,  
        ButtonDisabled = 1,
        RifAbsence = 13,
    }
}
