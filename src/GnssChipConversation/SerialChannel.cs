/*
 * Wraps one SerialPort for text exchange: Connect opens it with eight data bits, no parity and one
 * stop bit, WriteData encodes text as windows-1251 with a newline appended, and each chunk read is
 * decoded the same way and raised through DataReceived. Lock hands the raw port to a caller and
 * detaches the read handler, Unlock reattaches it, and WriteData refuses to send while locked.
 * Closing the port disposes it, and the Disposed handler clears the port and raises
 * ConnectionChanged with false, so every close is reported from that one place.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;
using GnssChipConversation.Exceptions;
using GnssChipConversation.Interfaces;
using GnssChipConversation.Properties;
using GnssChipTest.Extensions;

namespace GnssChipConversation
{
    internal class SerialChannel : ISerialChannel
    {
        #region Fields
        protected SerialPort? _port;
        /// <summary>
        /// Sized to the port's read buffer, so one Read takes up to 20480 bytes.
        /// </summary>
        protected byte[]? _buffer;

        /// <summary>
        /// Volatile so a read from another thread, such as the provider's timer check, sees the
        /// latest value.
        /// </summary>
        protected volatile bool _isLocked;
        #endregion // Fields

        #region Properties
        public bool IsLocked => _isLocked;

        public bool IsConnected => _port?.IsOpen ?? false;
        #endregion // Properties

        #region Events
        public event EventHandler<bool>? ConnectionChanged;
        public event EventHandler<string>? DataReceived;
        public event EventHandler<string>? DataSent;
        #endregion // Events

        #region Methods

        public void Connect(string serialName, string serialSpeed)
        {
            // Closes any previous port first; a failure there escapes as Disconnect's own
            // SerialChannelException, outside the try below.
            Disconnect();

            try
            {
                // A non-numeric speed makes Convert.ToInt32 throw, which is wrapped as a
                // ConnectError below.
                _port = new SerialPort(serialName, Convert.ToInt32(serialSpeed), Parity.None, 8, StopBits.One);
                _port.DataReceived += _port_DataReceived;
                _port.ErrorReceived += _port_ErrorReceived;
                _port.Disposed += _port_Disposed;
                _port.ReadBufferSize = 20480;
                _port.WriteBufferSize = 20480;
                _buffer = new byte[_port.ReadBufferSize];

                _port.Open();

                // Polls up to four times, 100 ms apart, for the port to report open; _port is
                // rechecked because the Disposed handler can null it meanwhile.
                for (int i = 4; i-- > 0;)
                {
                    Task.Delay(100).Wait();
                    if (_port?.IsOpen == true)
                        break;
                }

                // Reports the state reached, so listeners may receive false here when the port did
                // not open.
                ConnectionChanged?.Invoke(this, _port?.IsOpen ?? false);
            }
            catch (UnauthorizedAccessException)
            {
                // Raised when access to the port is denied, as when another process already holds
                // it.
                throw new SerialChannelException(Resources.ConnectError + ": " + Resources.UnauthorizedCause);
            }
            catch (Exception ex)
            {
                throw new SerialChannelException(Resources.ConnectError, ex);
            }
        }

        public void Disconnect()
        {
            // Clears the lock even when there is no port, so a later Connect does not start out
            // refusing writes.
            Unlock();

            if(_port is null)
                return;

            try
            {
                // Close disposes the port, which raises Disposed; _port_Disposed then clears the
                // fields and reports the disconnect.
                _port.Close();
            }
            catch (Exception ex)
            {
                throw new SerialChannelException(Resources.DisconnectError, ex);
            }
        }

        public void WriteData(string text)
        {
            if (IsLocked)
                throw new SerialChannelException(Resources.SendError + ": " + Resources.PortLockedCause);
            if (_port is null)
                throw new SerialChannelException(Resources.SendError + ": " + Resources.PortNotInitializedCause);

            // The appended newline is not part of the text passed to DataSent.
            var bytes = Encoding.GetEncoding("windows-1251").GetBytes(text + Environment.NewLine);

            if (bytes == null || bytes.Length == 0)
                throw new SerialChannelException(Resources.SendError);

            try
            {
                _port.Write(bytes, 0, bytes.Length);
                DataSent?.Invoke(this, text);
            }
            catch (Exception ex)
            {
                throw new SerialChannelException(Resources.SendError, ex);
            }
        }

        public SerialPort Lock()
        {
            if (_port is null)
                throw new SerialChannelException(Resources.SendError + ": " + Resources.PortNotInitializedCause);

            // The check keeps a second Lock call from unsubscribing twice; the caller reads the
            // returned port directly until Unlock.
            if (!_isLocked)
                _port.DataReceived -= _port_DataReceived;
            _isLocked = true;
            return _port;
        }

        public void Unlock()
        {
            // Subscribes only when locked, so repeated Unlock calls do not attach the handler
            // twice.
            if (_isLocked && _port is not null)
                _port.DataReceived += _port_DataReceived;
            _isLocked = false;
        }

        /// <summary>
        /// Runs on the port's event thread, where an exception would end the process: a port
        /// closed meanwhile is left alone, and a failed read, as of an unplugged device, closes the
        /// port as a serial error does.
        /// </summary>
        private void _port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (_port is null || _buffer is null)
                return;

            try
            {
                // Read returns the bytes available, up to the buffer size, so a chunk may hold
                // part of a line or several lines; splitting is left to DataReceived subscribers.
                int count = _port.Read(_buffer, 0, _buffer.Length);
                DataReceived?.Invoke(this, Encoding.GetEncoding("windows-1251").GetString(_buffer, 0, count));
            }
            catch (Exception)
            {
                try
                {
                    Disconnect();
                }
                catch (SerialChannelException)
                {
                    // The device is gone and the port cannot be closed.
                }
            }
        }

        private void _port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // An overrun means characters were lost while the port keeps working, so it is
            // ignored; any other serial error closes the port.
            if (e.EventType == SerialError.Overrun)
                return;

            Disconnect();
        }

        private void _port_Disposed(object? sender, EventArgs e)
        {
            // Nulling the fields makes WriteData, Lock and the read handler see no port after a
            // close.
            _port = null;
            _buffer = null;

            ConnectionChanged?.Invoke(this, false);
        }
        #endregion // Methods
    }
}
