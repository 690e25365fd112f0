/*
 * Bridges custom page buttons handled by the native XrtcWrapper library to managed code. The
 * button wrappers pass size, window handle, positions and visibility straight through to native
 * calls. SubCustomPageEvent gives native code a managed callback. When native code invokes it,
 * PageBtnClickEvent re-raises the call as the static OnPageBtnClickEvent event, carrying the
 * native button flag.
 */
using System;
using System.Runtime.InteropServices;

namespace lansaTor.BaseControl
{
    public static class CustomButtonCallback
    {
        public delegate void OnPageBtnClickEventHandler(int btnflag);

        public static event OnPageBtnClickEventHandler OnPageBtnClickEvent;


        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable and is not
        /// garbage-collected while the native side may still call it.
        /// </summary>
        private static OnPageBtnClickEventHandler _onPageBtnClickEventHandler = new OnPageBtnClickEventHandler(PageBtnClickEvent);
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("CustomButtonCallback");
        [DllImport("XrtcWrapper.dll")]
        private static extern void CreateButton(int width, int height, IntPtr Hwnd);

        [DllImport("XrtcWrapper.dll")]
        private static extern void SetCustomButtonPos(Double leftX, Double leftY, Double rightX, Double rightY);

        [DllImport("XrtcWrapper.dll")]
        private static extern void SetOnPageBtnClickEventFunc(OnPageBtnClickEventHandler onPageBtenClickEventHander);

        [DllImport("XrtcWrapper.dll")]
        private static extern void SetCustomButtonVisible(Int32 isLeft, bool isVisible);

        public static void PageBtnClickEvent(int btnflag)
        {
            // With no subscribers the click is dropped.
            OnPageBtnClickEvent?.Invoke(btnflag);
        }

        public static void CreateCustomButton(int width, int height, IntPtr hwnd)
        {
            CreateButton(width,height, hwnd);
        }

        public static void SetButtonPos(Double leftX, Double leftY, Double rightX, Double rightY)
        {
            SetCustomButtonPos(leftX, leftY, rightX, rightY);
        }

        public static void SubCustomPageEvent()
        {
            SetOnPageBtnClickEventFunc(_onPageBtnClickEventHandler);
        }

        public static void SetButtonVisible(Int32 isLeft, bool isVisible)
        {
            SetCustomButtonVisible(isLeft, isVisible);
        }

    }
}
