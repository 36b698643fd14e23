/*
 * Wraps a DateTime in an object that can only be built through Create and read back through the
 * virtual GetValue. A single LockObject, an empty sealed class, is held in a static field.
 */
using System;

namespace rxo220k
{
    // Обгортка значення дати/часу
    class DateTimeValue
    {
        static LockObject lockObject = new LockObject();

        private DateTimeValue(DateTime dateTime)
        {
            value = dateTime;
        }
        public static DateTimeValue Create(DateTime dateTime)
        {
            return new DateTimeValue(dateTime);
        }

        // Повертає значення дати/часу
        public virtual DateTime GetValue()
        {
            return value;
        }
        private DateTime value;

    }
    sealed class LockObject
    {
        public LockObject()
        {
        }
    }
}
