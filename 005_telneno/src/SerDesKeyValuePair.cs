/*
 * Holds a key and a value that stay settable after construction, marked [Serializable] so that
 * both fields go with the struct when it is serialized. ToString prints the pair in brackets.
 */
using System;
using System.Text;
using System.Linq;

namespace telneno
{
    [Serializable]
    public struct SerDesKeyValuePair<TKey, TValue>
    {
        private TKey tKey;
        private TValue tValue;

        // c'tor
        public SerDesKeyValuePair(TKey key, TValue value)
        {
            this.tKey = key;
            this.tValue = value;
        }

        // key accessor
        public TKey Key
        {
            get { return tKey; }
            set { this.tKey = value;  }
        }

        // value accessor
        public TValue Value
        {
            get { return tValue; }
            set { this.tValue = value; }
        }

        // to-string
        public override string ToString() 
        {
            StringBuilder oStringBuilder = new StringBuilder();
            oStringBuilder.Append( '[' );
            // A null key or value is left out rather than printed, so a pair with both null prints
            // as "[, ]".
            if( this.tKey != null ) oStringBuilder.Append( this.tKey.ToString() );
            oStringBuilder.Append( ", " );
            if( this.tValue != null ) oStringBuilder.Append( this.tValue.ToString() );
            oStringBuilder.Append( ']' );
            return oStringBuilder.ToString();
        }

    }
}
