/*
 * Wraps a value in a shared object so several holders see the same Value, and converts implicitly
 * back to it.
 */
using System.Runtime.CompilerServices;

namespace VehicleControl
{
    public class ReferenceContainer<T>
    {  
        public T Value { get; set; }

        public ReferenceContainer(T item)
        {
            this.Value = item;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static implicit operator T(ReferenceContainer<T> item)
        {
            return item.Value;
        }
    }
}
