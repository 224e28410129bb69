using System;

namespace RenneBex
{
    /// <summary>
    /// ICommonPreviewHandler 接口宿主规范
    /// </summary>
    public interface ICommonPreviewHandlerHost
    {
        /// <summary>
        /// 取得宿主的线程同步上下文
        /// </summary>
        System.Threading.SynchronizationContext GetSynchronizationContext();

        /// <summary>
        /// 取得预览处理程序渲染区域
        /// </summary>
        RECT GetDisplayRect();

        /// <summary>
        /// 取得窗口句柄
        /// </summary>
        IntPtr GetWindowHandle();

        /// <summary>
        /// 预览加载完成通知
        /// </summary>
        void OnCommonPreviewHandlerLoaded(IShellPreviewHandler sender, ItemIdList pItemIdList, bool succeeded, Exception loadException);
    }
}
