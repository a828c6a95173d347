/*
 * Passes items one at a time from a writing thread to a reading thread through a growing array.
 * MoveForward advances _reader and publishes Current as the absolute position and the items of the
 * next window. Readers and writers share the compare-and-swap flag on _criticalSection and
 * _criticalSectionEvent. Readers short of items wait on _eventWrite, and each successful read sets
 * _eventRead for WaitUntilRead.
 */
using System.Threading;

namespace MParserLibrary
{
    public class SharedStream<T> : IReadable<Tuple<long,T[]>>
    {
        /// <summary>
        /// Each Write raises this count on entry, and each Reset that finds too few items lowers
        /// it. Reset waits for a write only when the result is 0 or less.
        /// </summary>
        private int _countCallsToWrite;
        private int _bufferSize;
        private int _reader;
        private int _writer;
        private T[] _buffer;
        private Tuple<long,T[]>? _tuple;
        private int _maxRead;
        private AutoResetEvent _eventWrite;
        private AutoResetEvent _eventRead;
        private AutoResetEvent _criticalSectionEvent;
        private bool _finishedWrite;
        private CancellationToken? _cancel;
        /// <summary>
        /// Absolute index of the window start, returned as the tuple's first item; compaction and
        /// Reset leave it unchanged.
        /// </summary>
        private long _position;
        /// <summary>
        /// Items written but not yet moved past.
        /// </summary>
        private long _counter;
        private long _criticalSection;

        public SharedStream (int bufferSize, int maxReadInOneTime)
        {
            _countCallsToWrite = 0;
            _bufferSize = bufferSize;
            _buffer = new T[_bufferSize];
            _reader = 0;
            _writer = 0;
            _eventWrite = new AutoResetEvent(false);
            _eventRead = new AutoResetEvent(false);
            _criticalSectionEvent = new AutoResetEvent(false);
            _finishedWrite = false;
            _cancel = null;
            _maxRead = maxReadInOneTime;
            _position = 0;
            _counter = 0;
            _criticalSection = 0;
        }
        public AutoResetEvent EventWrite { get => _eventWrite; }
        public AutoResetEvent EventRead { get => _eventRead; }
        public Tuple<long,T[]> Current {
            get{
                return _tuple != null ?  _tuple: throw new NullReferenceException();
            }
        }

        public long RemainingRead {
            get{
                Interlocked.Read(ref _counter);
                return _counter;
            }
        }

        public bool IsCanceled => _cancel != null && _cancel.Value.IsCancellationRequested;

        /// <summary>
        /// A count still above 0 after lowering means a Write has already begun, so the wait is
        /// skipped. Example: two Writes, 2 items held and quantity 5 give count 1, no wait and
        /// quantity 2.
        /// </summary>
        protected void BlockingReadAtReset(ref int quantity){
            Interlocked.Read(ref _counter);
            if(_counter<quantity && _finishedWrite == false){
                int auxCountCallsToWrite = Interlocked.Add(ref _countCallsToWrite,-1);
                if(auxCountCallsToWrite<=0)
                {
                    _eventWrite.WaitOne();
                }
            }
            Interlocked.Read(ref _counter);
            if(_counter<quantity) quantity = (int)_counter ;    
            if(IsCanceled) throw new OperationCanceledException();
        }
        /// <summary>
        /// True means wait for a write. Otherwise quantity is cut to what lies past the move: 6
        /// unread, move 2 and quantity 8 give 4, and nothing left throws EndOfStreamException. The
        /// callers test cancellation, not this method.
        /// </summary>
        protected bool BlockingRead(int move,ref int quantity){
            Interlocked.Read(ref _counter);
            if(_counter<move+quantity && _finishedWrite == false)
            {
                return true;
            }else{
                Interlocked.Read(ref _counter);
                if(_counter<move+quantity) quantity = (int)_counter - move ;
                if(quantity <= 0) throw new EndOfStreamException();
                return false;
            }
        }
        /// <summary>
        /// Cancellation is tested first, so it takes precedence. After that, an empty window means
        /// end of stream once writing is finished, and OverflowException while more may come.
        /// </summary>
        protected void VerifyIfEmpty(int move,int quantity, Tuple<long,T[]> tuple){
            if(IsCanceled)
            {
                throw new OperationCanceledException();
            }
            if(tuple.Item2.Length == 0){
                if(_finishedWrite == true) throw new EndOfStreamException();
                throw new OverflowException();
            }
        }
        protected Tuple<long,T[]> ConstructCurrentTuple(int quantity = 1){
            if(IsCanceled)
            {
                throw new OperationCanceledException();
            }
            // Only written slots are taken, so unwritten ones never appear in the window, while
            // written items equal to the default value, such as 0, stay.
            var tuple = _buffer.Skip(_reader).Take(Math.Min(quantity,_writer-_reader)).ToArray();
            return Tuple.Create(_position,tuple);
        }

        /// <summary>
        /// Reached through MoveForward; both the wait decision and the read run inside the critical
        /// section.
        /// </summary>
        protected void Read(int move,int quantity)
        {
            ReadInCriticalSection();

            void ReadUnsafe(){
                // When more than _bufferSize slots lie past the reader, the unread items move to
                // index 0 of a new array with room for _maxRead past the writer; _position is not
                // touched.
                if(_buffer.Length-_reader>_bufferSize){    
                    T[] newArray = new T[Math.Max(_bufferSize,_maxRead+_writer-_reader)];
                    _buffer.Skip(_reader).Take(Math.Max(_bufferSize,_maxRead+_writer-_reader)).ToArray().CopyTo(newArray,0);
                    _buffer = newArray;
                    _writer -=_reader;
                    _reader=0;
                }
                // Example: after FinalizeWrite, reader 4, writer 9, move 3 and quantity 5 give a
                // window of the 2 items from index 7, at _position plus 3.
                _reader+=move;
                _position+=move;
                Interlocked.Add(ref _counter, -move);
                _tuple = ConstructCurrentTuple(quantity);
                VerifyIfEmpty(move,quantity,_tuple);
                // Signals WaitUntilRead that items were consumed.
                _eventRead.Set();
            }

            // Enters by swapping the flag from 0 to 1, or else waits for a release and retries.
            // The finally releases the flag and wakes one waiter even on exceptions, and it waits
            // for a write only after releasing, so that Write can enter.
            void ReadInCriticalSection(){
                bool isBlocking = false;
                long state = Interlocked.CompareExchange(ref _criticalSection,1,0);
                if(state == 0){
                    try{
                        isBlocking = BlockingRead(move,ref quantity);
                        if(isBlocking == false){
                            ReadUnsafe();
                        }
                    }finally{
                        state = Interlocked.CompareExchange(ref _criticalSection,0,1);
                        if(state == 1) _criticalSectionEvent.Set();
                        if(isBlocking == true){
                            _eventWrite.WaitOne();
                            if(IsCanceled) throw new OperationCanceledException();
                            ReadInCriticalSection();
                        }
                    }
                }else{
                    _criticalSectionEvent.WaitOne();
                    ReadInCriticalSection();
                }
            }
        }
        /// <summary>
        /// Wakes a waiting reader so that its retry clamps the last window or ends the stream.
        /// </summary>
        public void FinalizeWrite(){
            _finishedWrite = true;
            _eventWrite.Set();
        }
        public void MoveForward (int move = 1, int? quantity = null) 
        {
            if(quantity != null) Read(move,(int)quantity);
            else Read(move,_maxRead);
        }

        /// <summary>
        /// Rewinds the read index to the array start and rebuilds a window of at most quantity
        /// items there; _position and the unread count stay unchanged.
        /// </summary>
        public void Reset(int quantity=1)
        {
            if(IsCanceled)
            {
                throw new OperationCanceledException();
            }
            _reader=0;
            BlockingReadAtReset(ref quantity);
            _tuple = ConstructCurrentTuple(quantity);
            VerifyIfEmpty(0,quantity,_tuple);
        }

        public void Write(T s)
        {
            // The call is counted before the cancellation check, so a cancelled call still counts
            // for BlockingReadAtReset.
            Interlocked.Add(ref _countCallsToWrite,1);
            if(IsCanceled) throw new OperationCanceledException();
            WriteInCriticalSection();

            void WriteInCriticalSection(){
                long state = Interlocked.CompareExchange(ref _criticalSection,1,0);
                if(state == 0){
                    // A full array doubles, and an empty one grows to 1 slot. The reader is
                    // signalled after the item and the counter are in place.
                    if(_writer+1 > _buffer.Length){
                        T[] newArray = new T[Math.Max(2*_buffer.Length,_buffer.Length+1)];
                        _buffer.CopyTo(newArray,0);
                        _buffer = newArray;
                        _buffer[_writer] = s;
                        _writer++;
                        Interlocked.Add(ref _counter,1);
                        _eventWrite.Set();
                    }else{
                        _buffer[_writer] = s;
                        _writer++;
                        Interlocked.Add(ref _counter,1);
                        _eventWrite.Set();
                    }
                    state = Interlocked.CompareExchange(ref _criticalSection,0,1);
                    if(state == 1) _criticalSectionEvent.Set();
                }else{
                    _criticalSectionEvent.WaitOne();
                    WriteInCriticalSection();
                }
            }
        }

        public bool WaitUntilRead(long countRead , int? timeout = null)
        {
            if(IsCanceled) throw new OperationCanceledException();
            Interlocked.Read(ref _counter);
            var aux = _counter;
            // Only the shortfall beyond the unread items goes to
            // ExtensionSharedStream.WaitUntilPositionMoves: 3 unread and 10 asked give 7, while 12
            // unread keep 10.
            countRead = aux<countRead ? countRead-aux : countRead;
            return ExtensionSharedStream.WaitUntilPositionMoves(ref _position, _eventRead, countRead, timeout);
        }

        /// <summary>
        /// The cancellation is set before the writer event, so a blocked reader that wakes sees it
        /// on its next check.
        /// </summary>
        public void Cancel()
        {
            _cancel = new CancellationToken(true);
            _eventWrite.Set();
        }
    }
}
