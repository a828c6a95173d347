namespace MParserLibrary
{
    /// <summary>
    /// Buffers items of T2 written by one thread and hands the reader a window of at most the read
    /// limit items, inflated into one T2 with the reader offset it starts at.
    /// </summary>
    public class SharedStreamInflate<T,T2> : IReadable<Tuple<int,T2>>
        where T:new()
        where T2:
                ILength,IInflate<T,T2>,new()
    {
        private int _bufferSize;
        private int _reader;
        private int _writer;
        private T2[] _buffer;
        private Tuple<int,T2>? _tuple;
        private AutoResetEvent _event;
        private bool _finishedWrite;
        private int _maxRead;
        public SharedStreamInflate (int bufferSize,int maxReadInOneTime)
        {
            _bufferSize = bufferSize;
            _buffer = new T2[bufferSize];
            _event = new AutoResetEvent(false);
            _finishedWrite = false;
            _maxRead = maxReadInOneTime;
        }
        public AutoResetEvent Event { get => _event; }
        public Tuple<int,T2> Current {
            get{
                return _tuple != null ?  _tuple: throw new EndOfStreamException();
            }
        }

        public void MoveForward (int move = 1, int? quantity = null)
        {
            Read(move);
        }
        public void FinalizeWrite(){
            _finishedWrite = true;
            _event.Set();
        }
        public void Read(int move)
        {
            // The wait times out every 400 ms so a reader notices FinalizeWrite even when no Set
            // reaches it; once writing is finished and nothing is unread, this throws.
            while(!(_reader<_writer)){
                _event.WaitOne(400);
                if(_finishedWrite && !(_reader<_writer)) throw new EndOfStreamException();
            }
            Monitor.Enter(this);
            // Compaction: when the array has grown past the initial size beyond the reader, unread
            // items move to the front and both indices shift down by the reader offset.
            if(_buffer.Length-_reader>_bufferSize){    
                T2[] newArray = new T2[Math.Max(_bufferSize,_maxRead+_writer-_reader)];
                _buffer.Skip(_reader).Take(Math.Max(_bufferSize,_maxRead+_writer-_reader)).ToArray().CopyTo(newArray,0);
                _buffer = newArray;
                _writer -=_reader;
                _reader=0;
            }
            // The reader advances after the wait, so a move larger than the unread count can pass
            // the writer.
            _reader+=move;
            var array = _buffer.Skip(_reader).Take(_maxRead).ToArray();
            _tuple = Tuple.Create(_reader,array.Inflate<T,T2>());
            Monitor.Exit(this);
            // An empty inflated window means nothing useful was read yet: unless writing is
            // finished, a window past the writer is read again once written, and the written
            // items of the window, which inflate to nothing, are passed.
            if(_tuple.Item2.MaximumLength == 0){
                if(_finishedWrite) throw new EndOfStreamException();
                Read(_reader<_writer ? Math.Min(_maxRead,_writer-_reader) : 0);
            }
        }
        public void Reset(int quantity=1)
        {
            _reader=0;
            Read(0);
        }

        public void Write(T2[] s)
        {
            if(s.Length > 0){
                // The size is checked under the lock, since a read may compact the buffer meanwhile.
                Monitor.Enter(this);
                if(_writer+s.Length > _buffer.Length){
                    // Growth at least doubles the array, and always leaves room for the whole
                    // incoming chunk.
                    T2[] newArray = new T2[Math.Max(2*_buffer.Length,_buffer.Length+s.Length)];
                    _buffer.CopyTo(newArray,0);
                    _buffer = newArray;
                    s.CopyTo(0,_buffer,_writer,s.Length);
                    _writer+=s.Length;
                    Monitor.Exit(this);
                }else{
                    s.CopyTo(0,_buffer,_writer,s.Length);
                    _writer+=s.Length;
                    Monitor.Exit(this);
                }
                // The reader is woken once the items and the writer index are in place.
                _event.Set();
            }
        }
    }
}
