/*
 * Array helpers for MapMagic generators. Add, RemoveAt, Append, Resize, Truncated and Convert
 * build a new array, and their ref overloads only reassign the caller's variable to that result.
 * Switch and the QSort family reorder arrays in place, and the co-sorting QSorts mirror every swap
 * of a float key array into a companion array or list. Order is a counting sort that returns the
 * element indices in ascending key order.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

using System.Linq;

/// <summary>
/// Various tools for working with arrays
/// </summary>
/// 
namespace MapMagic
{
    public static class ArrayTools
    {
        /// <summary>
        /// Finds index of the object in the array by comparing it with Equals (so boxed values match)
        /// </summary>
        public static int Find(this Array array, object obj)
        {
            // The static object.Equals compares by value, so a boxed 3 matches 3, and a null entry
            // matches a null obj.
            for (int i = 0; i < array.Length; i++)
            {
                var test = array.GetValue(i);
                if (Equals(test, obj)) return i;
            }
            return -1;
        }

        /// <summary>
        /// Finds index of the object in the array by comparing it with ==
        /// </summary>
        public static int Find<T>(T[] array, T obj) where T : class
        {
            // With the class constraint, == here is always reference equality, even if T overloads
            // the operator.
            for (int i = 0; i < array.Length; i++)
                if (array[i] == obj) return i;
            return -1;
        }


        /// <summary>
        /// Removes an element from the array and returns new array without it.
        /// </summary>
        public static void RemoveAt<T>(ref T[] array, int num)
        {
            array = RemoveAt(array, num);
        }
        public static T[] RemoveAt<T>(T[] array, int num)
        {
            // Elements before num are kept and the rest shift down by one: [a, b, c, d] with num 1
            // gives [a, c, d].
            T[] newArray = new T[array.Length - 1];

            for (int i = 0; i < newArray.Length; i++)
            {
                if (i < num) newArray[i] = array[i];
                else newArray[i] = array[i + 1];
            }
            return newArray;
        }

        /// <summary>
        /// Searches an object in array and removes it (by reference)
        /// </summary>
        public static void Remove<T>(ref T[] array, T obj) where T : class
        {
            array = Remove(array, obj);
        }

        /// <summary>
        /// Searches an object in array and removes it
        /// </summary>
        public static T[] Remove<T>(T[] array, T obj) where T : class
        {
            int num = Find<T>(array, obj);
            // When obj is absent, the same array instance comes back unchanged.
            return num < 0 ? array : RemoveAt(array, num);
        }


        public static void Add<T>(ref T[] array, int after, T element = default(T))
        {
            array = Add(array, after, element);
        }
        /// <summary>
        /// Adds an element after element with specific index. Causes index shift.
        /// </summary>
        public static T[] Add<T>(T[] array, int after, T element = default(T))
        {
            // A null or empty array yields a one-element array holding element, and after is
            // ignored.
            if (array == null || array.Length == 0) return new T[] { element };

            // after is clamped to the last index, and -1 inserts at the front. For [a, b, c] with
            // after 0 and element x, the loop gives [a, x, b, c].
            if (after > array.Length - 1) after = array.Length - 1;
            T[] newArray = new T[array.Length + 1];
            for (int i = 0; i < newArray.Length; i++)
            {
                if (i <= after) newArray[i] = array[i];
                else if (i == after + 1) newArray[i] = element;
                else newArray[i] = array[i - 1];
            }
            return newArray;
        }

        public static T[] Add<T>(T[] array, T element = default(T))
        {
            // after is the last index, so the element is appended at the end.
            return Add(array, array.Length - 1, element);
        }
        public static void Add<T>(ref T[] array, T element = default(T))
        {
            array = Add(array, array.Length - 1, element);
        }

        public static void Resize<T>(ref T[] array, int newSize, T element = default(T))
        {
            array = Resize(array, newSize, element);
        }

        public static T[] Resize<T>(T[] array, int newSize, T element = default(T))
        {
            // Each recursive step adds or removes one element and allocates a new array; growing 3
            // to 5 makes two Add calls, and shrinking drops elements from the end.
            if (array.Length == newSize)
                return array;

            if (newSize > array.Length)
            {
                array = ArrayTools.Add(array, element);
                array = Resize(array, newSize, element);
                return array;
            }
            else
            {
                array = ArrayTools.RemoveAt(array, array.Length - 1);
                array = Resize(array, newSize);
                return array;
            }

        }

        public static void Append<T>(ref T[] array, T[] additional)
        {
            array = Append(array, additional);
        }

        public static T[] Append<T>(T[] array, T[] additional)
        {
            T[] newArray = new T[array.Length + additional.Length];
            for (int i = 0; i < array.Length; i++) newArray[i] = array[i];
            for (int i = 0; i < additional.Length; i++) newArray[i + array.Length] = additional[i];
            return newArray;
        }

        public static void Switch<T>(T[] array, int num1, int num2)
        {
            // Out-of-range indices make this a silent no-op, so the object overload below does
            // nothing if either object is missing, because Find then returns -1.
            if (num1 < 0 || num1 >= array.Length || num2 < 0 || num2 >= array.Length) return;
            T tmp = array[num1];
            array[num1] = array[num2];
            array[num2] = tmp;
        }

        public static void Switch<T>(T[] array, T obj1, T obj2) where T : class
        {
            int num1 = Find(array, obj1);
            int num2 = Find(array, obj2);
            Switch(array, num1, num2);
        }

        public static T[] Truncated<T>(this T[] src, int length)
        {
            // A length greater than src.Length throws IndexOutOfRangeException.
            T[] trncated = new T[length];
            for (int i = 0; i < length; i++) trncated[i] = src[i];
            return trncated;
        }

        public static void QSort(float[] array)
        {
            QSort(array, 0, array.Length - 1);
        }

        public static void QSort(float[] array, int l, int r)
        {
            // Hoare-style partition around the middle value, sorting ascending. Both scans stop on
            // the pivot value, which keeps i and j inside [l, r].
            float v = array[l + (r - l) / 2];
            int i, j;
            for (i = l, j = r; i <= j;)
            {
                while (array[i] < v) i++;
                while (array[j] > v) j--;
                if (i <= j)
                {
                    float tmp = array[i];
                    array[i] = array[j];
                    array[j] = tmp;
                    i++; j--;
                }
            };
            // Each side is recursed into only when it still holds more than one element.
            if (i < r)
                QSort(array, i, r);
            if (l < j)
                QSort(array, l, j);
        }

        public static void QSort<T>(T[] array, float[] reference)
        {
            QSort(array, reference, 0, reference.Length - 1);
        }

        public static void QSort<T>(T[] array, float[] reference, int l, int r)
        {
            // The reference keys are sorted ascending and each swap is repeated on array, so array
            // ends up ordered by its keys. The range comes from reference.Length, so array must be
            // at least that long, and reference itself is left reordered.
            float v = reference[l + (r - l) / 2];
            int i, j;
            for (i = l, j = r; i <= j;)
            {
                while (reference[i] < v) i++;
                while (reference[j] > v) j--;
                if (i <= j)
                {
                    float tmp = reference[i];
                    reference[i] = reference[j];
                    reference[j] = tmp;

                    T tmpT = array[i];
                    array[i] = array[j];
                    array[j] = tmpT;

                    i++; j--;
                }
            };
            if (i < r)
                QSort(array, reference, i, r);
            if (l < j)
                QSort(array, reference, l, j);
        }

        public static void QSort<T>(List<T> list, float[] reference)
        {
            QSort(list, reference, 0, reference.Length - 1);
        }

        public static void QSort<T>(List<T> list, float[] reference, int l, int r)
        {
            // Same co-sort as the array version, with a List as the companion.
            float v = reference[l + (r - l) / 2];
            int i, j;
            for (i = l, j = r; i <= j;)
            {
                while (reference[i] < v) i++;
                while (reference[j] > v) j--;
                if (i <= j)
                {
                    float tmp = reference[i];
                    reference[i] = reference[j];
                    reference[j] = tmp;

                    T tmpT = list[i];
                    list[i] = list[j];
                    list[j] = tmpT;

                    i++; j--;
                }
            };
            if (i < r)
                QSort(list, reference, i, r);
            if (l < j)
                QSort(list, reference, l, j);
        }


        /// <summary>
        /// Returns a list of ints sorted in ascending order
        /// </summary>
        public static int[] Order(int[] array, int[] order = null, int max = 0, int steps = 1000000, int[] stepsArray = null)
        {
            // Only the first max elements are ordered. Every key must lie in 0..steps, and steps
            // becomes stepsArray.Length - 1 when stepsArray is given. By default this allocates a
            // counts array of a million entries.
            if (max == 0) max = array.Length;
            if (stepsArray == null) stepsArray = new int[steps + 1];
            else steps = stepsArray.Length - 1;  //should be one element bigger

            int[] addresses = new int[steps + 1];

            // 1 - count num of each step
            for (int i = 0; i < max; i++)
                addresses[array[i]]++;

            //2 - summarize them in line
            int prev = 0;
            for (int i = 0; i < addresses.Length; i++)
            {
                addresses[i] += prev;
                prev = addresses[i];
            }

            // 3 - shift all one element down
            for (int i = addresses.Length - 1; i > 0; i--) addresses[i] = addresses[i - 1];
            addresses[0] = 0;

            // 4 - now, get the result array
            if (order == null) order = new int[max];
            // The placement is stable. For array [2, 0, 2, 1] the shifted starts are 0, 1, 2 for
            // keys 0, 1, 2, and the result is order [1, 3, 0, 2].
            for (int i = 0; i < max; i++)
            {
                int key = array[i];
                int address = addresses[key];
                order[address] = i;
                addresses[key]++;
            }

            return order;

        }


        public static T[] Convert<T, Y>(Y[] src)
        {
            T[] trg = new T[src.Length];
            // The cast goes through object, so it is an unboxing or reference cast, not a
            // conversion; Convert<float, int> throws InvalidCastException.
            for (int i = 0; i < src.Length; i++) trg[i] = (T)(object)(src[i]);
            return trg;
        }



    }
}
