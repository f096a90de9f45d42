/*
 * Runs a request-and-answer dialogue with a device over an ISerialChannel. Sentences wait in a
 * FIFO queue, one is in flight at a time, and each is framed with a checksum and written to the
 * channel. Incoming lines go to LineReceived, which matches them in order against the current
 * sentence's answer patterns and moves on to the next queued sentence once all have matched. A
 * one-second timer resends a sentence left unanswered for over five seconds and drops it on the
 * third timeout. Progress and failures are reported through the two events.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using GnssChipConversation.Exceptions;
using GnssChipConversation.Interfaces;
using GnssChipConversation.Model;
using GnssChipTest.Extensions;

namespace GnssChipConversation
{
    internal class ConversationProvider : IGnssChipConversationSource
    {
        #region Fields
        /// <summary>
        /// Non-generic queue of pending items; ConversationProcess casts each one with as, so an
        /// object that is not a SentenceContext is dequeued and skipped.
        /// </summary>
        protected readonly Queue _sentencesQueue = new();

        protected readonly DispatcherTimer _dispatcherTimer = new();
        /// <summary>
        /// Number of timeouts counted for the current sentence; the third one ends it with a
        /// Timeout error.
        /// </summary>
        protected int _currentStateTrial;
        /// <summary>
        /// Environment.TickCount at the last write of the current sentence; zero means nothing
        /// awaits an answer, and CheckTimeout then stays idle.
        /// </summary>
        protected int _currentStateTickCount;

        /// <summary>
        /// Sentence in flight, null while idle; while it is set, no queued sentence is sent.
        /// </summary>
        protected SentenceContext? _currentSentenceContext;

        protected ISerialChannel? _channel;
        #endregion // Fields

        #region Properties
        public ISerialChannel? Channel
        {
            protected get => _channel;
            set
            {
                if (_channel == value)
                    return;

                if (_channel is not null)
                    _channel.ConnectionChanged -= _channel_OnConnectionChanged;

                _channel = value;
                // Switching channels drops the in-flight sentence and the whole queue, so nothing
                // queued for the old channel is written to the new one.
                Reset(true);

                if (_channel is not null)
                    _channel.ConnectionChanged += _channel_OnConnectionChanged;
            }
        }
        #endregion // Properties

        #region Events
        public event EventHandler<ConversationSourceEventArgs>? ConversationSourceEvent;
        public event EventHandler<ErrorEventArgs>? ErrorCaught;
        #endregion // Events

        #region Methods
        public ConversationProvider(ISerialChannel? channel = null)
        {
            // The timer only drives CheckTimeout; it is started and stopped by the channel's
            // connection notifications, not here.
            _dispatcherTimer.Tick += (_, _) => CheckTimeout();
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);

            Channel = channel;
        }

        private void _channel_OnConnectionChanged(object? sender, bool connected)
        {
            // Any connect or disconnect discards the in-flight sentence and the queue, so a new
            // connection starts with an empty dialogue.
            Reset(true);

            if (connected)
                _dispatcherTimer.Start();
            else
                _dispatcherTimer.Stop();
        }

        public void SendSentence(string sentence, params Regex[] answers)
        {
            _sentencesQueue.Enqueue(new SentenceContext(sentence, answers));
            ConversationSourceEvent?.Invoke(this, new ConversationSourceEventArgs(sentence) { IsNew = true, QueueLength = _sentencesQueue.Count });

            // Sends at once only when no other sentence is in flight; otherwise the sentence waits
            // for the current one to finish.
            ConversationProcess();
        }

        public bool LineReceived(string line)
        {
            // Without a sentence in flight the line cannot be an answer; false lets the caller
            // treat it as unsolicited data.
            if (_currentSentenceContext is null)
                return false;

            try
            {
                if (_currentSentenceContext.Answers.Count == 0)
                    throw new InvalidOperationException("Current answers count must greater then zero");
                // Only the first remaining pattern is tried, so answers must arrive in order, and
                // a line that matches only a later pattern returns false.
                if (_currentSentenceContext.Answers[0] is not Regex regex)
                    throw new InvalidCastException("Answer must be a regex");
                var match = regex.Match(line);
                if (match is null || !match.Success)
                    return false;

                _currentSentenceContext.Answers.RemoveAt(0);
                // This event uses the context itself as sender, and copies the optional named
                // groups token and value from the match; IsCompleted is set when this was the last
                // pattern.
                ConversationSourceEvent?.Invoke(_currentSentenceContext, new ConversationSourceEventArgs(_currentSentenceContext.Sentence)
                {
                    ValueToken = match.Groups.ContainsKey("token") ? match.Groups["token"].Value : null,
                    Value = match.Groups.ContainsKey("value") ? match.Groups["value"].Value : null,
                    IsCompleted = _currentSentenceContext.Answers.Count == 0,
                    QueueLength = _sentencesQueue.Count
                });

                // Clearing the context before Reset keeps Reset from raising a second IsCompleted
                // event, and Reset zeroes the tick count so the timer stops watching.
                if (_currentSentenceContext.Answers.Count == 0)
                {
                    _currentSentenceContext = null;
                    Reset();
                }
                // After a partial match the context stays set and this returns at once; the tick
                // count is not refreshed, so the five-second limit runs from the last write, not
                // from the last answer.
                ConversationProcess();

                return true;
            }
            catch
            {
                // Drops only the current sentence and keeps the queue before rethrowing to the
                // caller.
                Reset();
                throw;
            }
        }

        public void CheckTimeout()
        {
            // While the channel is locked for direct port use, each tick drops the in-flight
            // sentence and the queue.
            if (_channel?.IsLocked ?? false)
            {
                Reset(true);
                return;
            }

            // Example: a sentence written at tick 10000 is still within the limit at 15000 and is
            // handled on the first tick at 15001 or later.
            if (_currentStateTickCount == 0 || (Environment.TickCount - _currentStateTickCount) <= 5000)
                return;

            try
            {
                // The first and second timeouts resend the sentence and restart the clock; the
                // third reports Timeout and starts the next sentence, so a sentence is written
                // three times and waits over 15 seconds before it is abandoned.
                if (++_currentStateTrial == 3)
                {
                    ErrorCaught?.Invoke(this, new ErrorEventArgs
                    {
                        SentenceContext = _currentSentenceContext,
                        ErrorEventType = ErrorEventType.Timeout,
                        Exception = new ConversationTimeoutException()
                    });
                    Reset();
                    ConversationProcess();
                }
                else
                    SendCurrentSentence(true);
            }
            catch (Exception ex)
            {
                // A failed write, such as on a locked or unset port, or a failure while starting
                // the next sentence, is reported as a Violation without a sentence context, and
                // the channel is then disconnected.
                ErrorCaught?.Invoke(this, new ErrorEventArgs
                { 
                    ErrorEventType = ErrorEventType.Violation,
                    Exception = ex.NoStackTrace()
                });

                DisconnectChannel();
            }
        }

        protected void ConversationProcess()
        {
            // Returns while a sentence is in flight, so callers can invoke this after any state
            // change.
            if (_currentSentenceContext is not null)
                return;

            // Loops so that sentences with no answer patterns are sent and completed one after
            // another, stopping at the first that awaits an answer or when the queue is empty.
            while (_currentSentenceContext is null)
            {
                while (_currentSentenceContext is null && _sentencesQueue.Count > 0)
                    _currentSentenceContext = _sentencesQueue.Dequeue() as SentenceContext;

                if (_currentSentenceContext is null)
                    return;

                _currentStateTrial = 0;
                // With no flags set, this event marks the sentence becoming current, before it is
                // written.
                ConversationSourceEvent?.Invoke(this, new ConversationSourceEventArgs(_currentSentenceContext.Sentence) { QueueLength = _sentencesQueue.Count });
                SendCurrentSentence();

                // A sentence with no answer patterns is complete once written; Reset raises its
                // IsCompleted event and the loop takes the next one.
                if (_currentSentenceContext?.Answers.Count == 0)
                    Reset();
            }
        }

        private void SendCurrentSentence(bool resend = false)
        {
            if (_currentSentenceContext is null)
                return;

            SendSentenceToChannel(_currentSentenceContext.Sentence);
            // A resend keeps the trial count so CheckTimeout can reach its limit; the clock
            // restarts in both cases.
            if (!resend)
                _currentStateTrial = 0;
            _currentStateTickCount = Environment.TickCount;
            ConversationSourceEvent?.Invoke(this, new ConversationSourceEventArgs(_currentSentenceContext.Sentence) { IsSent = true, QueueLength = _sentencesQueue.Count });
        }

        private void Reset(bool clear = false)
        {
            // A sentence cut short here, by timeout, lock, channel change or error, is still
            // reported as completed.
            if (_currentSentenceContext is not null)
                ConversationSourceEvent?.Invoke(this, new ConversationSourceEventArgs(_currentSentenceContext.Sentence) { IsCompleted = true, QueueLength = _sentencesQueue.Count });

            _currentSentenceContext = null;
            _currentStateTickCount = 0;
            _currentStateTrial = 0;

            // Without clear, pending sentences stay queued and the next ConversationProcess call
            // continues with them.
            if (clear)
                _sentencesQueue.Clear();
        }

        /// <summary>
        /// Frames the text as $sentence*XX, where XX is the XOR of all character codes in two
        /// uppercase hex digits; for example AB gives 0x41 ^ 0x42 = 0x03 and is written as $AB*03.
        /// An empty sentence makes Aggregate throw, since it has no seed.
        /// </summary>
        protected void SendSentenceToChannel(string sentence) =>
            Channel?.WriteData($"${sentence}*{(sentence.Select(c => (int)c).Aggregate((chk, c) => chk ^ c)):X2}");

        protected void DisconnectChannel() => Channel?.Disconnect();
        #endregion Methods
    }
}
