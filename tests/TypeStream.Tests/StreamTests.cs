/*
 * Exercises the library's shared streams from the caller's side: one thread writes items,
 * characters or words while the other reads them in windows through IReadable, calling Reset first
 * and then MoveForward until EndOfStreamException. The tests check order beyond the buffer size,
 * the line and column given for character windows, and that Cancel wakes a reader blocked in Reset
 * or MoveForward with OperationCanceledException. They also check that WaitUntilRead counts moves
 * by the reader, not writes.
 */
using MParserLibrary;
using Xunit;

namespace TypeStream.Tests;

public class StreamTests
{
    /// <summary>
    /// Un mot, du côté de l'appelant de la bibliothèque : ses caractères sont écrits dans le flux,
    /// et chaque caractère relu redevient un mot.
    /// </summary>
    class Word : ILength, ICopyTo<char>, IDeflate<char, Word>, IInflate<char, Word>
    {
        public string Text = "";
        public int MaximumLength => Text.Length;
        public void CopyTo(int index, char[] elements, int offset, int length) => Text.CopyTo(index, elements, offset, length);
        /// <summary>
        /// A null character deflates to no items, so a word made only of it adds nothing for the
        /// reader.
        /// </summary>
        public Word[] Deflate(char element) => element == '\0' ? new Word[0] : new[] { new Word { Text = element.ToString() } };
        public Word Inflate(Word element) => new Word { Text = Text + element?.Text };
    }

    /// <summary>Lit jusqu'à EndOfStreamException, en avançant de move après chaque lecture.</summary>
    static List<T> ReadToEnd<T>(IReadable<T> stream, int move = 1)
    {
        var read = new List<T>();
        try
        {
            // Reset(1) asks for a window of one item before the first Current, and reading ends
            // only through the exception.
            stream.Reset(1);
            while (true)
            {
                read.Add(stream.Current);
                stream.MoveForward(move);
            }
        }
        catch (EndOfStreamException)
        {
        }
        return read;
    }

    [Fact]
    public void SharedStreamOfItemsGivesThemBackInOrderPastItsBufferAndWakesWaitUntilRead()
    {
        // With room for 4 items and 50 written, the reads go well past the buffer size, and
        // getting all 50 back in order shows that nothing is lost or reordered.
        var stream = new SharedStream<int>(4, 1);
        var producer = Task.Run(() =>
        {
            for (int i = 0; i < 50; i++) stream.Write(i);
            stream.FinalizeWrite();
            // The writer then waits for one counted read, so producer.Wait succeeding shows that
            // the reader's moves wake it.
            stream.WaitUntilRead(1);
        });
        var read = ReadToEnd(stream).Select(t => t.Item2.Single()).ToList();
        Assert.Equal(Enumerable.Range(0, 50), read);
        Assert.True(producer.Wait(5000));
    }

    [Fact]
    public void SharedStreamOfItemsThrowsOnTheReadAfterCancel()
    {
        var stream = new SharedStream<int>(4, 1);
        stream.Write(1);
        stream.Reset(1);
        stream.Cancel();
        // Cancel after a write still makes the next MoveForward throw instead of giving the
        // written item.
        Assert.Throws<OperationCanceledException>(() => stream.MoveForward());
    }

    [Fact]
    public void SharedStreamOfItemsCancelStopsAReaderWaitingInReset()
    {
        // Repeated so that Cancel lands both before and after the reader has entered Reset, and
        // both cases are expected to throw.
        for (int i = 0; i < 20; i++)
        {
            var stream = new SharedStream<int>(4, 1);
            var reader = Task.Run(() => stream.Reset(1));
            Thread.Sleep(20);
            stream.Cancel();
            Assert.IsType<OperationCanceledException>(Assert.Throws<AggregateException>(() => reader.Wait(5000)).InnerException);
        }
    }

    [Fact]
    public void SharedStreamOfItemsWaitUntilReadWaitsForTheCountItIsGiven()
    {
        var stream = new SharedStream<int>(4, 1);
        for (int i = 1; i <= 10; i++) stream.Write(i);
        stream.Reset(1);
        // Reset alone does not reach two reads, so the timed wait gives false.
        Assert.False(stream.WaitUntilRead(2, 200));
        var waiter = Task.Run(() => stream.WaitUntilRead(2));
        Thread.Sleep(150);
        stream.MoveForward(1, 1);
        // A write during the wait is not a read.
        stream.Write(11);
        Thread.Sleep(150);
        Assert.False(waiter.IsCompleted);
        stream.MoveForward(1, 1);
        // The waiter finishes only after the second MoveForward, so each move counts as one read.
        Assert.True(waiter.Wait(5000));
        Assert.True(waiter.Result);
    }

    [Fact]
    public void SharedStreamOfCharactersCancelStopsAReaderWaitingInMoveForward()
    {
        var stream = new SharedStream(4, 1);
        stream.Write("ab");
        stream.Reset(1);
        // Two characters are written but a window of 3 is asked for, so the reader waits until
        // Cancel wakes it.
        var reader = Task.Run(() => stream.MoveForward(1, 3));
        Thread.Sleep(100);
        stream.Cancel();
        Assert.IsType<OperationCanceledException>(Assert.Throws<AggregateException>(() => reader.Wait(3000)).InnerException);
    }

    [Fact]
    public void SharedStreamOfCharactersWaitUntilReadWaitsForTheCountItIsGiven()
    {
        var stream = new SharedStream(4, 1);
        stream.Write("abcdefghij");
        stream.Reset(1);
        var timed = Task.Run(() => stream.WaitUntilRead(2, 200));
        Assert.True(timed.Wait(5000));
        Assert.False(timed.Result);
        var waiter = Task.Run(() => stream.WaitUntilRead(6));
        for (int i = 0; i < 6; i++)
        {
            Thread.Sleep(100);
            Assert.False(waiter.IsCompleted);
            // A write during the wait is not a read.
            if (i == 3) stream.Write("klmnop");
            // The waiter stays unfinished through the first five moves and completes after the
            // sixth.
            stream.MoveForward(1, 1);
        }
        Assert.True(waiter.Wait(5000));
    }

    [Fact]
    public void SharedStreamOfCharactersGivesTheLineAndColumnOfEachWindow()
    {
        // In a window of 2 characters, Current gives the line, the column and the text from that
        // position, which is shorter at the stream's end.
        var stream = new SharedStream(4, 2);
        var producer = Task.Run(() =>
        {
            stream.Write("ab\ncd");
            stream.Write("\nef");
            stream.FinalizeWrite();
        });
        stream.Reset(2);
        var read = new List<Tuple<long, long, string>> { stream.Current };
        foreach (var move in new[] { 1, 1, 1, 3, 1 })
        {
            stream.MoveForward(move);
            read.Add(stream.Current);
        }
        Assert.Throws<EndOfStreamException>(() => stream.MoveForward());
        Assert.Equal(new[] { (0L, 0L, "ab"), (0, 1, "b\n"), (0, 2, "\nc"), (1, 0, "cd"), (2, 0, "ef"), (2, 1, "f") },
            read.Select(t => (t.Item1, t.Item2, t.Item3)));
        Assert.True(producer.Wait(5000));
    }

    [Fact]
    public void SharedStreamDeflateGivesBackTheWrittenItemsWhenTheReaderWaitsForTheWriter()
    {
        var stream = new SharedStreamDeflate<char, Word>(4, 1);
        var producer = Task.Run(() =>
        {
            // A first element that deflates to nothing is passed.
            stream.Write(new Word { Text = "\0" });
            stream.Write(new Word { Text = "abc" });
            Thread.Sleep(200);
            stream.Write(new Word { Text = "de" });
            Thread.Sleep(200);
            stream.Close();
        });
        var reader = Task.Run(() => ReadToEnd(stream));
        Assert.True(reader.Wait(5000));
        // Each window holds the words one character deflated to, so joining them in order gives
        // back abcde without the null word.
        Assert.Equal("abcde", string.Concat(reader.Result.SelectMany(t => t.Item2).Select(w => w.Text)));

        // A reader waiting for the first element wakes on its write.
        for (int i = 0; i < 50; i++)
        {
            var one = new SharedStreamDeflate<char, Word>(4, 1);
            // Started before the write so that Reset can be waiting on an empty stream, and the 50
            // rounds vary that timing.
            var waiting = Task.Run(() => one.Reset(1));
            one.Write(new Word { Text = "a" });
            Assert.True(waiting.Wait(1000));
        }
    }

    [Fact]
    public void SharedStreamInflateGivesBackTheWrittenChunksWhenTheReaderWaitsForTheWriter()
    {
        // With a window of 2 words, each Current inflates two written words into one, so five
        // one-letter words read as ab, cd and e across the two writes.
        var stream = new SharedStreamInflate<char, Word>(4, 2);
        var producer = Task.Run(() =>
        {
            stream.Write(new[] { new Word { Text = "a" }, new Word { Text = "b" } });
            Thread.Sleep(200);
            stream.Write("cde".Select(c => new Word { Text = c.ToString() }).ToArray());
            stream.FinalizeWrite();
        });
        var read = ReadToEnd(stream, 2).Select(t => t.Item2.Text);
        Assert.Equal(new[] { "ab", "cd", "e" }, read);

        // A first item that inflates to nothing is passed, and the reader waits for the next one.
        var second = new SharedStreamInflate<char, Word>(4, 2);
        second.Write(new[] { new Word() });
        Task.Run(() =>
        {
            Thread.Sleep(200);
            second.Write(new[] { new Word { Text = "f" } });
            second.FinalizeWrite();
        });
        Assert.Equal(new[] { "f" }, ReadToEnd(second, 2).Select(t => t.Item2.Text));
    }
}
