/*
 * Holds a list of codes treated like a set, with duplicate-free adds, subset checks, and
 * order-independent equality and hashing. ToString joins the codes with single spaces and
 * FromString parses such text back, turning each token into T by enum parsing or
 * Convert.ChangeType and skipping tokens that fail. Dispose clears the list and sets it to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace VehicleControl
{
	public class MultiComplex<T> : IDisposable
	{
        private List<T> codes = new List<T>();
        public bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                // Clean up managed resources here
                codes.Clear();
                codes = null;
            }

            disposed = true;
        }

        /// <summary>
        /// Unlike AddComplex, this constructor keeps duplicates; e.g. new
        /// MultiComplex&lt;int&gt;(1, 1) has Count 2.
        /// </summary>
        public MultiComplex(params T[] codes)
        {
            foreach (T code in codes)
            {
                this.codes.Add(code);
            }
        }

        public MultiComplex()
        {
        }

        public bool IsEmpty()
        {
            return this.codes.Count <= 0;
        }

        public List<T> GetAll()
        {
            // Returns the internal list itself, not a copy, so changes through it affect this
            // instance.
            return this.codes;
        }

        public int Count()
        {
            return this.codes.Count;
        }

        public void AddComplex(params T[] codes)
        {
            foreach (T code in codes)
            {
                if(!this.codes.Contains(code))
                    this.codes.Add(code);
            }
        }

        /// <summary>
        /// True when every code of complex is present here, i.e. complex is a subset; an empty
        /// complex gives true.
        /// </summary>
        public bool Contains(MultiComplex<T> complex)
        {
            foreach (T code in complex.GetAll())
            {
                if (!this.codes.Contains(code))
                    return false;
            }
            return true;
        }

        public bool Contains(T code)
        {
            return this.codes.Contains(code);
        }

        public bool Contains(params T[] codes)
        {
            foreach(T code in codes)
            {
                if (!this.codes.Contains(code))
                    return false;
            }
            return true;
        }

        public void RemoveComplex(params T[] codes)
        {
            foreach (T code in codes)
            {
                if (this.codes.Contains(code))
                    this.codes.Remove(code);
            }
        }

        /// <summary>
        /// The reverse direction of Contains: true only when every stored code appears in keys, and
        /// false if either side is empty. E.g. codes {A,B} with keys (A,B,C) gives true, with keys
        /// (A) gives false.
        /// </summary>
        public bool Check(params T[] keys)
        {
            if (keys.Length <= 0 || this.codes.Count <= 0)
                return false;

            foreach (T code in this.codes)
            {
                
                if (!keys.Contains(code))
                    return false;
            }

            return true;
        }

        public void Clear()
        {
            this.codes.Clear();
        }

        public override int GetHashCode()
        {
            // XOR over the distinct codes' hashes, so order and repeated codes don't change the
            // hash; null codes count as 0.
            return this.codes.Distinct().Aggregate(0, (hash, code) => hash ^ (code?.GetHashCode() ?? 0));
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is MultiComplex<T>)
            {
                MultiComplex<T> complex = obj as MultiComplex<T>;
                if (complex == null)
                    return false;

                List<T> list = new List<T>();
                list.AddRange(complex.GetAll());

                // Equal counts plus every code of obj found here; order is ignored, e.g. [1,2]
                // equals [2,1].
                if (list.Count != this.codes.Count)
                    return false;

                foreach (T code in list)
                {
                    if (!this.codes.Contains(code))
                        return false;
                }

                return true;
            }
            else
                return false;
        }

        public override string ToString()
        {
            string send = "";
            foreach (T code in this.codes)
            {
                send = send + code?.ToString() + " ";
            }
            // Drops the trailing space; an empty set yields a single space, which FromString reads
            // back as empty.
            return send.Length > 0 ? send.Remove(send.Length - 1) : " ";
        }

        public static MultiComplex<T> FromString(string data)
        {
            List<T> items = new List<T>();

            if (data.Equals(string.Empty) || data.Equals(" "))
                return new MultiComplex<T>();

            string[] keys = data.Split(' ');
            foreach (string key in keys)
            {
                // When a token already is a T, as when T is string, it is added as is; other types
                // go through the enum or Convert parsing below.
                if (key is T)
                {
                    items.Add((T)((object)key));
                    continue;
                }
                try
                {
                    items.Add((T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), key) : Convert.ChangeType(key, typeof(T))));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }

            }

            return new MultiComplex<T>(items.ToArray());
        }
    }
}
