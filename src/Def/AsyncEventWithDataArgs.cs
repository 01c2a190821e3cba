/*
 * Event arguments that carry a typed result in Data, alongside the error, cancellation flag and
 * user state of AsyncCompletedEventArgs, plus two untyped payload slots and a Handle flag.
 */
using System.ComponentModel;

namespace ServerHelper.Def
{
    public class AsyncEventWithDataArgs<T> : AsyncCompletedEventArgs
    {
        public AsyncEventWithDataArgs(T data, System.Exception err = null, bool cancelled = false, object userState = null, object appData = null, object[] param=null)
            : base(err, cancelled, userState)
        {
            Data = data;
            AppData = appData;
            Param = param;
        }

        public T Data { get; private set; }

        public object AppData { get; set; }

        /// <summary>
        /// Handle starts false; its setter is public, so any handler in the chain can change it
        /// after the event is raised.
        /// </summary>
        public bool Handle { get; set; }
        /// <summary>
        /// 自定义的参数
        /// </summary>
        public object[] Param { get; set; }
    }
}
