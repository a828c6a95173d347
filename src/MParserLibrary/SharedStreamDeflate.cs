using System.Threading;

namespace MParserLibrary
{
    /// <summary>
    /// Counterpart of the inflating stream: each written T2 is copied out as MaximumLength elements
    /// of T, and reads deflate a window of T back into T2 items.
    /// </summary>
    public class SharedStreamDeflate<T,T2> : IReadable<Tuple<int,T2[]>>
        where T:new()
        where T2:ILength,ICopyTo<T>,IDeflate<T,T2>,new()
    {
        private int _bufferSize;
        private int _reader;
        private int _writer;
        private T[] _buffer;
        private Tuple<int,T2[]>? _tuple;
        private AutoResetEvent _event;
        private bool _isClosed;
        private int _maxRead;
        public SharedStreamDeflate (int bufferSize,int maxReadInOneTime)
        {
            _bufferSize = bufferSize;
            _buffer = new T[bufferSize];
            _event = new AutoResetEvent(false);
            _isClosed = false;
            _maxRead = maxReadInOneTime;
        }
        public AutoResetEvent Event { get=> _event;  }
        public Tuple<int,T2[]> Current {
            get{
                return _tuple != null ?  _tuple: throw new EndOfStreamException();
            }
        }

        public void MoveForward (int move = 1, int? quantity = null)
        {
            Read(move);
        }

        public void Close(){
            _isClosed = true;
            _event.Set();
        }

        public void Read(int move)
        {
            // Unlike the inflating stream, this waits with no timeout, so a reader blocked here
            // returns only after a Write or Close sets the event.
            while(!(_reader<_writer) && !_isClosed){
                _event.WaitOne();
            }
            Monitor.Enter(this);
            // Compaction: unread elements move to the front once the array exceeds the initial
            // size past the reader, keeping offsets small.
            if(_buffer.Length-_reader>_bufferSize){    
                T[] newArray = new T[Math.Max(_bufferSize,_maxRead+_writer-_reader)];
                _buffer.Skip(_reader).Take(Math.Max(_bufferSize,_maxRead+_writer-_reader)).ToArray().CopyTo(newArray,0);
                _buffer = newArray;
                _writer -=_reader;
                _reader=0;
            }
            _reader+=move;
            var array = _buffer.Skip(_reader).Take(_maxRead).ToArray();
            _tuple = Tuple.Create(_reader,array.Deflate<T,T2>());
            Monitor.Exit(this);
            // An empty deflated result retries unless the stream is closed, which ends reading
            // with EndOfStreamException: a window past the writer is read again once written, and
            // the written elements of the window, which deflate to nothing, are passed.
            if(_tuple.Item2.Length == 0){
                if(_isClosed) throw new EndOfStreamException();
                Read(_reader<_writer ? Math.Min(_maxRead,_writer-_reader) : 0);
            }
        }
        public void Reset(int quantity=1)
        {
            _reader=0;
            Read(0);
        }

        public void Write(T2 s)
        {
            // Items whose MaximumLength is zero are ignored and do not wake the reader.
            if(s.MaximumLength > 0) {
                // The size is checked under the lock, since a read may compact the buffer meanwhile.
                Monitor.Enter(this);
                if(_writer+s.MaximumLength > _buffer.Length){
                    // Example: a 16 slot buffer receiving 40 elements grows to 56, while 4
                    // elements would grow it to 32.
                    T[] newArray = new T[Math.Max(2*_buffer.Length,_buffer.Length+s.MaximumLength)];
                    _buffer.CopyTo(newArray,0);
                    _buffer = newArray;
                    s.CopyTo(0,_buffer,_writer,s.MaximumLength);
                    _writer+=s.MaximumLength;
                    Monitor.Exit(this);
                }else{
                    s.CopyTo(0,_buffer,_writer,s.MaximumLength);
                    _writer+=s.MaximumLength;
                    Monitor.Exit(this);
                }
                // The reader is woken once the elements and the writer index are in place.
                _event.Set();
            }
        }
        
    }
}
