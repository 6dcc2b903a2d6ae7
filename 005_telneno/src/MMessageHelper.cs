/*
 * Sends a text string to another window with WM_COPYDATA. The string is copied into a DATACONTENT
 * block in unmanaged memory, a COPYDATASTRUCT pointing at that block goes into a second unmanaged
 * allocation, and SendMessage hands its address to the target window. Both allocations are freed
 * right after SendMessage returns, which it does only once the target window has handled the
 * message.
 */
using System;
using System.Runtime.InteropServices;  //DllImport

namespace telneno
{
    public static class MMessageHelper
    {
        //获取winform消息  
        public const int WM_COPYDATA = 0x4A;

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint nMsg, IntPtr wParam, IntPtr lParam);

        public enum EMessageType
        {
            SELECTDEVICE = 0
        }

        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        public struct DATACONTENT
        {
            /// <summary>
            /// RedirectMessage never assigns this, so every message carries 0, the value of
            /// SELECTDEVICE.
            /// </summary>
            public int eType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string sText;

        };

        public static void RedirectMessage(string sMessage, IntPtr hWnd)
        {
            //发送消息
            DATACONTENT data = default(DATACONTENT);

            data.sText = sMessage;

            //第二步  
            IntPtr ptrCopyData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DATACONTENT)));

            Marshal.StructureToPtr(data, ptrCopyData, false);

            //第三步  

            COPYDATASTRUCT cpData;

            cpData.dwData = IntPtr.Zero;   //用户定义数据  

            cpData.lpData = ptrCopyData;   //指向数据的指针  

            // The receiver reads this many bytes from lpData: the int plus the fixed-size text
            // field.
            cpData.cbData = Marshal.SizeOf(typeof(DATACONTENT)); //数据大小  

            IntPtr ptrCPData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(COPYDATASTRUCT)));
            Marshal.StructureToPtr(cpData, ptrCPData, false);

            //第四步：SendMessage    

            SendMessage(hWnd, WM_COPYDATA, IntPtr.Zero, ptrCPData);

            Marshal.FreeHGlobal(ptrCopyData);
            Marshal.FreeHGlobal(ptrCPData);
        }
    }
}
