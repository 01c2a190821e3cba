using System;

namespace ServerHelper
{
    /// <summary>
    /// 引发事件基类
    /// </summary>
    public abstract class EventRaiserBase
    {
        #region 引发事件

        /// <summary>
        /// 触发事件（其他类只需要类名调用.事件名+=事件响应方法|=匿名委托，事件响应方法名|=匿名委托不需要其他类的任何变量参与）
        /// </summary>
        /// <typeparam name="T">继承EventArgs的任意事件参数类</typeparam>
        /// <param name="handler"></param>
        /// <param name="args"></param>
        protected void FireEvent<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            // Copying to a local means the null check and the call both use the same delegate.
            EventHandler<T> temp = handler;//复制全局变量，避免多线程访问出现问题

            // With no subscribers this does nothing, so raising an event never throws on null.
            if (temp != null)  temp(this, args);
        }
        #endregion
    }
}
