/*
 * Envelope pairing a message id and sequence number with a payload; the generic subclass holds a
 * typed BaseProto payload.
 */
using System;

namespace Star.LauncherCore
{
    [Serializable]
    public class MessageConvert
    {
        public int msgId;

        /// <summary>
        /// 序列号
        /// </summary>
        public uint seq = 0;

        public virtual BaseProto GetData()
        {
            return null;
        }
    }

    [Serializable]
    public class MessageConvert<T> : MessageConvert
        where T : BaseProto, new()
    {
        public T data;

        public override BaseProto GetData()
        {
            // A missing payload is replaced by a new T and stored, so this never returns null.
            if (data == null)
            {
                data = new T();
            }

            return data;
        }
    }
}
