/*
 * Passes text from a writing thread to a reading thread through one growing char array. Write
 * appends at _writer, and MoveForward advances _reader and publishes Current as the line, column
 * and text of the next window. A compare-and-swap on _criticalSection guards both sides, and a
 * thread that loses waits on _criticalSectionEvent and retries. A reader short of text waits on
 * _eventWrite, which Write, FinalizeWrite and Cancel set, and each successful read sets _eventRead
 * for WaitUntilRead.
 */
using System.Linq;
using System.Threading;

namespace MParserLibrary
{
    public class SharedStream : IReadable<Tuple<long,long,string>>
    {
        private int _bufferSize;
        private int _reader;
        private int _writer;
        private char[] _buffer;
        private Tuple<long,long,string>? _tuple;
        private AutoResetEvent _eventWrite;
        private AutoResetEvent _eventRead;
        private AutoResetEvent _criticalSectionEvent;
        private bool _finishedWrite;
        /// <summary>
        /// Window length that MoveForward uses when no quantity is given.
        /// </summary>
        private int _maxRead;
        private CancellationToken? _cancel;
        /// <summary>
        /// Absolute count of characters moved past; compaction does not reset it.
        /// </summary>
        private long _position;
        private long _linePosition;
        private long _columnPosition;
        /// <summary>
        /// Characters written but not yet moved past: Write adds its length, and Read subtracts the
        /// move.
        /// </summary>
        private long _counter;
        private long _criticalSection;
        private Task? _taskSourceText;

        public SharedStream (int bufferSize, int maxReadInOneTime, long? linePosition = null, long? columnPosition = null)
        {
            _bufferSize = bufferSize;
            _buffer = new char[bufferSize];
            _reader = 0;
            _writer = 0;
            _eventWrite = new AutoResetEvent(false);
            _eventRead = new AutoResetEvent(false);
            _criticalSectionEvent = new AutoResetEvent(false);
            _finishedWrite = false;
            _maxRead = maxReadInOneTime;
            _cancel = null;
            _position = 0;
            _linePosition = (linePosition !=  null) ? linePosition.Value : 0;
            _columnPosition = (columnPosition !=  null) ? columnPosition.Value : 0;
            _counter = 0;
            _criticalSection = 0;
        }

        public long RemainingRead {
            get{
                Interlocked.Read(ref _counter);
                return _counter;
            }
        }
        public AutoResetEvent EventWrite { get => _eventWrite; }
        public AutoResetEvent EventRead { get => _eventRead; }
        public Tuple<long,long,string> Current {
            get{
                return _tuple != null ?  _tuple: throw new NullReferenceException();
            }
        }
        public bool IsCanceled => _cancel != null && _cancel.Value.IsCancellationRequested;

        /// <summary>
        /// Waits for at most one write when fewer than quantity characters are unread and writing
        /// is open, then cuts quantity to what is unread: 5 with 3 unread becomes 3.
        /// </summary>
        protected void BlockingReadAtReset(ref int quantity){
            Interlocked.Read(ref _counter);
            if(_counter<quantity && _finishedWrite == false){
                _eventWrite.WaitOne();
            }
            Interlocked.Read(ref _counter);
            if(_counter<quantity) quantity = (int)_counter ;    
            if(IsCanceled) throw new OperationCanceledException();
        }
        /// <summary>
        /// True means the caller must wait, because fewer than move+quantity characters are unread
        /// and writing is open. Otherwise quantity is cut to what lies past the move: 10 unread,
        /// move 4 and quantity 8 give 6, while 4 unread give 0 and EndOfStreamException.
        /// </summary>
        protected bool BlockingRead(int move,ref int quantity){
            Interlocked.Read(ref _counter);
            if(_counter<move+quantity && _finishedWrite == false)
            {
                return true;
            }else{
                Interlocked.Read(ref _counter);
                if(_counter<move+quantity) quantity = (int)_counter - move;
                if(quantity <= 0) throw new EndOfStreamException();
                if(IsCanceled) throw new OperationCanceledException();
                return false;
            }
        }
        /// <summary>
        /// Unwritten slots hold '\0' and are trimmed away, so an empty window means no text lies
        /// past the reader. That is the end of stream once writing is finished, and
        /// OverflowException while more may come.
        /// </summary>
        protected void VerifyIfEmpty(int move,int quantity, Tuple<long,long,string> tuple){
            if(tuple.Item3.Length == 0){
                if(_finishedWrite == true) throw new EndOfStreamException();
                throw new OverflowException();
            }
        }
        protected void CountLinesAndColumn(int move = 1, int quantity = 1)
        {
            if(move == 1){
                if(_buffer[_reader] == '\n'){
                        _linePosition++;
                        _columnPosition = 0;
                }else{
                    _columnPosition++;
                }
            }else{
                var auxStr = new string(_buffer.Skip(_reader).Take(move).ToArray()).Split('\n');

                if(auxStr.Length - 1 > 0){
                    _linePosition += (auxStr.Length - 1);
                    _columnPosition = 0;
                }
                _columnPosition += (auxStr[auxStr.Length - 1].Length);
            }
        }
        protected Tuple<long,long,string> ConstructCurrentTuple(int quantity = 1){
            var tuple = _buffer.Skip(_reader).Take(quantity).ToArray();
            return Tuple.Create(_linePosition,_columnPosition,new string(tuple).Trim('\0'));
        }
        public void Read(int move,int quantity)
        {
            // Outside the critical section this call only clamps quantity or throws; whether to
            // wait is decided again inside.
            BlockingRead(move,ref quantity);
            ReadInCriticalSection();

            void ReadUnsafe(){
                // When more than _bufferSize slots lie past the reader, the unread text moves to
                // index 0 of a new array with room for _maxRead past the writer. Example: size 8,
                // length 16, reader 3, writer 12 and _maxRead 4 give 13 slots and writer 9.
                if(_buffer.Length-_reader>_bufferSize){    
                    char[] newArray = new char[Math.Max(_bufferSize,_maxRead+_writer-_reader)];
                    _buffer.Skip(_reader).Take(Math.Max(_bufferSize,_maxRead+_writer-_reader)).ToArray().CopyTo(newArray,0);
                    _buffer = newArray;
                    _writer -=_reader;
                    _reader=0;
                }
                CountLinesAndColumn(move,quantity);
                _reader+=move;
                _position+=move;
                Interlocked.Add(ref _counter, -move);
                _tuple = ConstructCurrentTuple(quantity);
                VerifyIfEmpty(move,quantity,_tuple);
                _eventRead.Set();
            }

            void ReadInCriticalSection(){
                bool isBlocking = false;
                // Enters by swapping the flag from 0 to 1; a thread that finds it taken waits for
                // a release and retries.
                long state = Interlocked.CompareExchange(ref _criticalSection,1,0);
                if(state == 0){
                    try{
                        isBlocking = BlockingRead(move,ref quantity);
                        if(isBlocking == false){
                            ReadUnsafe();
                        }
                    }finally{
                        // The finally releases the flag and wakes one waiter even when ReadUnsafe
                        // throws. A needed wait for a write comes only after the release, so that
                        // Write can enter.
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
        /// Rewinds the read index to the array start and rebuilds the window there, leaving
        /// _position, the unread count, and the line and column unchanged.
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

        public void Write(string s)
        {
            if(IsCanceled)
            {
                throw new OperationCanceledException();
            }
            WriteInCriticalSection();

            void WriteInCriticalSection(){
                long state = Interlocked.CompareExchange(ref _criticalSection,1,0);
                if(state == 0){
                    // The array grows to double its length or to its length plus the string,
                    // whichever is larger, so the string always fits. Example: length 8, writer 6
                    // and 5 characters give 16 slots.
                    if(_writer+s.Length > _buffer.Length){
                        char[] newArray = new char[Math.Max(2*_buffer.Length,_buffer.Length+s.Length)];
                        _buffer.CopyTo(newArray,0);
                        _buffer = newArray;
                        s.CopyTo(0,_buffer,_writer,s.Length); 
                        _writer+=s.Length;
                        Interlocked.Add(ref _counter, s.Length);
                    }else{
                        s.CopyTo(0,_buffer,_writer,s.Length); 
                        _writer+=s.Length;
                        Interlocked.Add(ref _counter, s.Length);
                    }
                    _eventWrite.Set();
                    state = Interlocked.CompareExchange(ref _criticalSection,0,1);
                    if(state == 1) _criticalSectionEvent.Set();
                }else{
                    _criticalSectionEvent.WaitOne();
                    WriteInCriticalSection();
                }
            }
        }

        /// <summary>
        /// Only the shortfall beyond the unread text is passed on: 3 unread and 10 asked give 7,
        /// while 12 unread keep 10.
        /// </summary>
        public bool WaitUntilRead(long countRead , int? timeout = null)
        {
            if(IsCanceled) throw new OperationCanceledException();
            Interlocked.Read(ref _counter);
            var aux = _counter;
            countRead = aux<countRead ? countRead-aux : countRead;
            return ExtensionSharedStream.WaitUntilPositionMoves(ref _position, _eventRead, countRead, timeout);
        }

        public void MoveForward (int move = 1, int? quantity = null)
        {
            if(quantity != null) Read(move,(int)quantity);
            else Read(move,_maxRead);
        }

        /// <summary>
        /// Wakes a waiting reader so that it clamps the last window or throws EndOfStreamException.
        /// </summary>
        public void FinalizeWrite(){
            _finishedWrite = true;
            _eventWrite.Set();
        }

        /// <summary>
        /// The token is created already cancelled, and the write event wakes a blocked reader so it
        /// sees the cancellation.
        /// </summary>
        public void Cancel()
        {
            _cancel = new CancellationToken(true);
            _eventWrite.Set();
        }
    }
    
}
