/*
 * Sends a text to another window with WM_COPYDATA. The text is packed into a fixed-size
 * DATACONTENT block in unmanaged memory, a COPYDATASTRUCT pointing at that block is also copied to
 * unmanaged memory, and its address is sent as lParam. SendMessage returns only after the target
 * window has handled the message, so both blocks are freed only after the receiver has had its
 * chance to read them.
 */
using System;
using System.Runtime.InteropServices;

namespace telneno
{
    public static class MMessageHelper
    {
        public const int WM_COPYDATA = 0x4a;

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		static extern IntPtr SendMessage(IntPtr hWnd, uint nMsg, IntPtr wParam, IntPtr lParam);
		
		public enum EMessageType
		{
			SELECTDEVICE = 0,
		}
        
		public struct DATACONTENT
		{
			/// <summary>
			/// RedirectMessage never sets this field, so it stays 0, which is SELECTDEVICE.
			/// </summary>
			public Int32 eType;
			/// <summary>
			/// ByValTStr copies the text into an inline buffer of 256 characters including the
			/// terminator, so longer strings are truncated.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string sText;
		}
        
		public struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public Int32 cbData;
			public IntPtr lpData;
		}

		public static void RedirectMessage(string sMessage, IntPtr hWnd)
		{
			// Fill
			DATACONTENT oDataMessage = new DATACONTENT();
			oDataMessage.sText = sMessage;
			
			// Blit structure to allocated space
			
			IntPtr oSmallBlock_Data = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DATACONTENT)));
			// The false argument skips freeing old contents, which is right for freshly allocated,
			// uninitialized memory.
			Marshal.StructureToPtr(oDataMessage, oSmallBlock_Data, false);
			
			// Fill data into winapi data
			
			COPYDATASTRUCT oMessageContent;
			oMessageContent.dwData = IntPtr.Zero;
			oMessageContent.lpData = oSmallBlock_Data;
			// cbData covers the whole fixed-size DATACONTENT, not just the text, so the receiver
			// gets the type field and the full buffer.
			oMessageContent.cbData = Marshal.SizeOf(typeof(DATACONTENT));
			
			// Blit structure to allocated space
			
			IntPtr oSmallBlock_Information = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(COPYDATASTRUCT)));
			// WM_COPYDATA expects lParam to point to a COPYDATASTRUCT, so the struct itself is
			// placed in unmanaged memory as well.
			Marshal.StructureToPtr(oMessageContent, oSmallBlock_Information, false);
			
			// Send
			
			SendMessage(hWnd, WM_COPYDATA, IntPtr.Zero, oSmallBlock_Information);
			
			// Free the allocated memories
			
			Marshal.FreeHGlobal(oSmallBlock_Data);
			Marshal.FreeHGlobal(oSmallBlock_Information);
		}
	}
}
