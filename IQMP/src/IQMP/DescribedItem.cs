/*
 * An immutable pair of a value and its description, with value-based equality, hashing and
 * formatting; both fields are set once in the constructor and hidden from the debugger.
 */
using System;

namespace IQMP
{
    internal sealed class DescribedItem<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 data;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 description;

        [System.Diagnostics.DebuggerHidden]
        public DescribedItem(T0 data, T1 description)
        {
            this.data = data;
            this.description = description;
        }

        public T0 Data
        {
            get
            {
                return data;
            }
        }

        public T1 Description
        {
            get
            {
                return description;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            DescribedItem<T0, T1> other = value as DescribedItem<T0, T1>;
            if ((object)this != (object)other)
            {
                if (other != null)
                {
                    if (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(data, other.data))
                    {
                        return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(description, other.description);
                    }
                }
                return false;
            }
            return true;
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(-1322230588 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(data)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(description);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string format = FormLoader.ReplacePath(1);
            object[] values = new object[2];
            values[0] = (object)data != null ? data.ToString() : null;
            values[1] = (object)description != null ? description.ToString() : null;
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
