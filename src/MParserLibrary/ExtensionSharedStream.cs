using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MParserLibrary;

public static class ExtensionSharedStream
{
    /// <summary>
    /// Each element expands to zero or more outputs, and these are concatenated in order. The array
    /// is rebuilt on every step, so the cost grows quadratically with the element count.
    /// </summary>
    public static T2[] Deflate<T, T2>(this T[] elements)
        where T2 : IDeflate<T, T2>, new()
    {
        T2 t2 = new();

        T2[] buffer = Array.Empty<T2>();

        foreach (var e in elements)
        {
            buffer = buffer.Concat(t2.Deflate(e)).ToArray();
        }
        return buffer;
    }

    /// <summary>
    /// Counterpart of Deflate: the elements are folded, in order, into one T2 that starts from a
    /// new T2.
    /// </summary>
    public static T2 Inflate<T, T2>(this T2[] elements)
        where T2 : IInflate<T, T2>, new()
    {
        T2 t2 = new();

        foreach (var e in elements)
        {
            t2 = t2.Inflate(e);
        }
        return t2;
    }
    /// <summary>
    /// Copies length items, or fewer at the end of the source, into buffer from offset: with
    /// offset 2 and length 5, buffer[2] to buffer[6] are written.
    /// </summary>
    public static void CopyTo<T2>(this T2[] elements, int index, T2[] buffer, int offset, int length)
    {
        for (int i = index, j = offset; i < elements.Length && j < offset + length; i++, j++)
        {
            buffer[j] = elements[i];
        }
    }

    /// <summary>
    /// WaitUntilRead of both shared streams: waits until position has moved on by countRead.
    /// Reads move the position on and writes leave it, so only what is consumed counts; with a
    /// timeout it returns false once the time runs out first.
    /// </summary>
    internal static bool WaitUntilPositionMoves(ref long position, AutoResetEvent eventRead, long countRead, int? timeout)
    {
        var start = Environment.TickCount;
        var aux = Interlocked.Read(ref position);

        while (countRead > 0)
        {
            var current = Interlocked.Read(ref position);
            countRead -= (current - aux);
            aux = current;

            if (countRead > 0)
            {
                if (timeout == null) eventRead.WaitOne();
                else if (!eventRead.WaitOne(Math.Max(0, timeout.Value - (Environment.TickCount - start)))) return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Gives a new array without any element equal to suppress. An empty input gives an empty
    /// array.
    /// </summary>
    public static T[] Trim<T>(this T[] elements, T suppress)
    {
        T[] buffer = Array.Empty<T>();
        foreach (var element in elements)
        {
            if (EqualityComparer<T>.Default.Equals(element, suppress))
            {
                continue;
            }

            buffer = buffer.Append(element).ToArray();
        }
        return buffer;
    }
}
