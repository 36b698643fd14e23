/*
 * An exception that carries a numeric message code alongside its message and an optional inner
 * cause; d returns the code and i returns the message.
 */
using System;
namespace rxo220k {
    class IXv : Exception {
        private int messageCode;
        public IXv(Exception cause, int msgCode, string msg)
                : base(msg, cause) {
            messageCode = msgCode;
        }
        public IXv(int msgCode, string msg)
                : this(null, msgCode, msg) {
        }
        public virtual int d() {
            return messageCode;
        }
        public virtual string i() {
            return Message;
        }
    }
}
