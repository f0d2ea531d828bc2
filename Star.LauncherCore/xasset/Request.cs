/*
 * Base for asynchronous operations that are driven by polling. Start sets the status to
 * Progressing and runs OnStart. The owner then calls Update repeatedly, which runs OnUpdate until
 * a subclass sets the status to Completed, and then calls Complete. Complete takes the result from
 * whether error is empty, fires the completed callback once and drops it. Because it implements
 * IEnumerator, a request can be yielded on: MoveNext stays true until it is done.
 */
using System;
using System.Collections;

namespace xasset
{
    /// <summary>
    /// 定义异步操作状态
    /// </summary>
    public enum RequestStatus
    {
        Wait = 0,
        Progressing,
        Completed
    }

    public enum RequestResult
    {
        None = 0,
        Success = 1,
        Failed = 2
    }

    /// <summary>
    /// 异步操作抽象类。
    /// </summary>
    public abstract class Request : IEnumerator
    {
        /// <summary>
        /// 异步操作的状态
        /// </summary>
        public RequestStatus status { get; protected set; } = RequestStatus.Wait;

        public RequestResult result { get; protected set; } = RequestResult.None;

        /// <summary>
        /// 异步操作是否完成
        /// </summary>
        public bool isDone => status == RequestStatus.Completed;

        /// <summary>
        /// 异步操作的进度
        /// </summary>
        public float progress { get; protected set; }

        /// <summary>
        /// 异步操作的错误信息
        /// </summary>
        public string error { get; protected set; }

        /// <summary>
        /// 异步操作完成的回调函数
        /// </summary>
        public Action<Request> completed;

        protected abstract void OnStart();

        protected abstract void OnUpdate();

        protected abstract void OnComplete();

        /// <summary>
        /// 是否是多线程操作
        /// </summary>
        protected bool multiThreadEnabled { get; set; } = true;

        public bool success => result == RequestResult.Success;

        /// <summary>
        /// 是否继续执行
        /// </summary>
        public bool MoveNext()
        {
            return !isDone;
        }

        public void Reset()
        {
        }

        public object Current => null;

        public void Start()
        {
            status = RequestStatus.Progressing;
            OnStart();
        }

        public void Update()
        {
            // Once a request is done, further Update calls do nothing, so Complete runs at most
            // once through this path.
            if (isDone) return;
            OnUpdate();
            if (isDone) Complete();
        }

        internal void Complete()
        {
            // The result depends on error alone: any non-empty message gives Failed, even when all
            // the work finished.
            result = string.IsNullOrEmpty(error) ? RequestResult.Success : RequestResult.Failed;
            //触发回调
            completed?.Invoke(this);
            // Cleared after invoking, so the callback cannot fire a second time.
            completed = null;
            status = RequestStatus.Completed;
            OnComplete();
        }
    }
}
