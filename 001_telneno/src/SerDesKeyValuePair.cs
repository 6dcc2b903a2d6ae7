/*
 * A mutable, serializable key/value struct whose ToString renders "[key, value]" and writes
 * nothing in place of a null key or value. For example, key 3 with a null value gives "[3, ]".
 */
using System;
using System.Text;

namespace telneno
{
    [Serializable]
    public struct SerDesKeyValuePair<TKey, TValue>
    {
        TKey tKey; TValue tValue;

        public SerDesKeyValuePair(TKey key, TValue value)
        {
            this.tKey = key;
            this.tValue = value;
        }

        public TKey Key { get => tKey; set => tKey = value; }

        public TValue Value { get => tValue; set => tValue = value; }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append('[');
            if (tKey != null)
            {
                s.Append(tKey.ToString());
            }
            s.Append(", ");
            if (tValue != null)
            {
                s.Append(tValue.ToString());
            }
            s.Append(']');
            return s.ToString();
        }
    }
}
